using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Diagnostics;

namespace ALBELOR.Sys.DiskInfo {

	/// <summary>
	/// Generic plist class for converting plist files into Dictionary objects.
	/// </summary>
	/// <remarks>
	/// Generic plist class for converting plist files into Dictionary objects. Uses LINQ to XML to
	/// parse plist into a dictionary.
	/// </remarks>
	public class PList : Dictionary<string, object> {

		private static bool DebugOutput = false;

		/// <summary>
		/// Creates a .NET dictionary object from an XDocument.
		/// </summary>
		/// <param name="doc">Parsed XML document from Plist File. </param>
		public PList (System.Xml.Linq.XDocument doc) {
			Parse (doc);
		}

		/// <summary>
		/// Creates a .NET dictionary object from an XML string.
		/// </summary>
		/// <param name="xml">Raw XML from Plist File. </param>
		public PList (string xml) {
			LoadXml (xml);
		}

		public PList (IEnumerable<XElement> elements) {
			Parse (elements);
		}

		private void LoadXml (string xml) {
			XDocument doc = XDocument.Parse (xml);
			Parse (doc);
		}

		// Gets the value for the given key if it exists
		internal T Get<T> (string key) {
			// A present key holding a different type yields default, the same as a missing key.
			if (TryGetValue (key, out object value) && value is T) {
				return (T)value;
			} else {
				return default;
			}
		}

		private void Parse (XDocument doc) {

			// Expects a root plist element holding one dict; a missing element makes the chain
			// throw a null reference.
			IEnumerable<XElement> elements = doc.Element ("plist")
				.Element ("dict")
				.Elements ();

			// Turn each pair of elements into a dictionary entry
			Parse (elements);
		}

		private void Parse (IEnumerable<XElement> elements) {

			// Elements alternate key then value, so the index advances by two; an odd count makes
			// ElementAt(i + 1) throw on the last key. Count and ElementAt re-walk the sequence
			// each pass, so cost grows quadratically with entries.
			for (int i = 0; i < elements.Count (); i += 2) {
				XElement key = elements.ElementAt (i);
				XElement val = elements.ElementAt (i + 1);

				// The indexer overwrites, so a repeated key keeps the last value rather than
				// throwing.
				this [key.Value] = ParseValue (val);
			}
		}

		private IEnumerable<object> ParseArray (IEnumerable<XElement> elements) {

			foreach (XElement val in elements) {
				yield return ParseValue (val);
			}
		}

		private object ParseValue (XElement val) {
			if (DebugOutput) {
				Trace.WriteLine ($"parse {val.Name} = {val.Value}");
			}
			switch (val.Name.ToString ()) {
				case "string":
					return val.Value;

				case "integer":
					// Invariant culture keeps parsing independent of the machine locale; integers
					// outside the long range throw.
					return long.Parse (val.Value, System.Globalization.CultureInfo.InvariantCulture);

				case "real":
					// Reals are narrowed to float, so values beyond float precision lose digits.
					return float.Parse (val.Value, System.Globalization.CultureInfo.InvariantCulture);

				case "true":
					return true;

				case "false":
					return false;

				case "dict":
					// Nested dictionaries become PList instances, which is what DumpObject tests
					// for when recursing.
					return new PList (val.Elements ());

				case "array":
					// ToArray forces the lazy iterator now, so the stored value is a materialized
					// object array.
					return ParseArray (val.Elements ()).ToArray ();

				default:
					// Any other element name, such as date or data, aborts the whole parse.
					throw new ArgumentException ("Unsupported");
			}
		}

		internal void Dump () {
			foreach (var keyValue in this) {
				Trace.WriteLine (keyValue.Key);
				DumpObject (keyValue.Value);
			}
		}

		private static void DumpObject (object obj) {

			if (obj is PList dict)
				dict.Dump ();
			else if (obj is IEnumerable<object> arr) {
				foreach (var item in arr)
					DumpObject (item);
			} else
				Trace.WriteLine (obj.ToString ());
		}

		internal static PList Load (string path) {
			return new PList (System.IO.File.ReadAllText (path));
		}
	}
}
