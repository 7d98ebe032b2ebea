/*
 * Holds one translation result read from XML: the translated text plus details and status, linked
 * to the Response that created it. LoadXml hands each child element to LoadXmlElements, which
 * matches names case-insensitively and returns false for unknown ones, so those are only traced.
 */
using System;
using System.Xml;

namespace ALBELOR.Net.GoogleAPI.Translate
{
	/// <summary>
	/// Summary description for Data.
	/// </summary>
	public class Data
	{
		private Response _Response = null;
		private string _TranslatedText = null;
		private string _Details = null;
		private string _Status = null;

		public Response Response 
		{
			get 
			{
				return _Response;
			}
			set 
			{
				_Response = value;
			}
		}

		public string TranslatedText 
		{
			get 
			{
				return _TranslatedText;
			}
			set 
			{
				_TranslatedText = value;
			}
		}

		public string Details
		{
			get 
			{
				return _Details;
			}
			set 
			{
				_Details = value;
			}
		}

		public string Status
		{
			get 
			{
				return _Status;
			}
			set 
			{
				_Status = value;
			}
		}

		public Data(Response response)
		{
			_Response = response;
		}

		public void LoadXml(XmlNode xmlData)
		{
			if (xmlData == null)
				return;

			foreach(XmlNode node in xmlData.ChildNodes) 
			{
				// Comment nodes count as handled and are not traced, and a repeated element
				// overwrites the earlier value.
				if (! LoadXmlElements(node.Name, node)) 
				{
					string txt = this.GetType().FullName + " unknown Element '" + node.Name + "'";
					System.Diagnostics.Trace.WriteLine(txt);
				}
			}
		}

		/// <summary>
		/// Loads all XML Elements contained in Data class
		/// </summary>
		/// <param name="name">XML-Name of the Element</param>
		/// <param name="element">XML node of the element</param>
		/// <returns></returns>
		private bool LoadXmlElements(string name, XmlNode element)
		{
			switch(name.ToLower())
			{
				case "translatedtext":
					_TranslatedText = element.InnerText;
					return true;
				case "responsedetails":
				// The full response field names and the short forms fill the same property.
				case "details":
					_Details = element.InnerText;
					return true;
				case "responsestatus":
				case "status":
					_Status = element.InnerText;
					return true;
				case "#comment":
					return true;
			}
			return false;
		}
	}
}
