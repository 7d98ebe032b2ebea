/*
 * Parses a translation reply, given as XML text or as a node, into Data entries plus overall
 * details and status. The root element must be named json, which is the wrapper
 * Request.CallResponse adds before converting the JSON to XML. Each responseData child becomes a
 * Data linked back to this Response.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ALBELOR.Sys;

namespace ALBELOR.Net.GoogleAPI.Translate
{
	/// <summary>
	/// Summary description for Response.
	/// </summary>
	public class Response
	{
		/// <summary>
		/// LoadXml adds to this list without clearing it, so loading twice into one instance
		/// accumulates entries.
		/// </summary>
		private List<Data> _DataList = new List<Data>();
		private string _Details      = null;
		private string _Status       = null;

		public List<Data> DataList
		{
			get 
			{
				return _DataList;
			}
			set 
			{
				_DataList = value;
			}
		}

		public bool HasData
		{
			get 
			{
				return DataList != null && DataList.Count > 0;
			}
		}

		public Data FirstData
		{
			get 
			{
				if (DataList != null && DataList.Count == 0)
					return null;
				else
					return DataList[0];
			}
		}

		public Data LastData
		{
			get 
			{
				if (DataList != null && DataList.Count == 0)
					return null;
				else
					return DataList[DataList.Count-1];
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

		public bool LoadXml(string xmltext)
		{
			XmlPosDocument xd = new XmlPosDocument();
			try
			{
				xd.LoadXml(xmltext);
			}
			catch(Exception exception)
			{
				System.Diagnostics.Trace.WriteLine(exception.ToString());
				return false;
			}
			return LoadXml(xd.DocumentElement);
		}

		public bool LoadXml(XmlNode xmlResponse)
		{
			if (xmlResponse == null)
				return false;
			
			if (string.Compare(xmlResponse.Name, "json", true) != 0) 
			{
				System.Diagnostics.Trace.WriteLine("wrong root element '" + xmlResponse.Name + "' != 'json'");
				return false;
			}

			foreach(XmlNode n in xmlResponse.ChildNodes) 
			{
				switch(n.Name.ToLower()) 
				{
					case "responsedata":
						Data data = new Data(this);
						data.LoadXml(n);
						_DataList.Add(data);
						break;
					case "responsedetails":
					case "details":
						_Details = n.InnerText;
						// Details and status are copied to the data only when exactly one entry
						// exists at this point, so they reach it only if responseData comes before
						// them in the document.
						if (DataList != null && DataList.Count == 1) 
						{
							FirstData.Details = _Details;
						}
						break;
					case "responsestatus":
					case "status":
						_Status = n.InnerText;
						if (DataList != null && DataList.Count == 1) 
						{
							FirstData.Status = _Status;
						}
						break;
				}
			
			}
			return true;
		}
	}
}
