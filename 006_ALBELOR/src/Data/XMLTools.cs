/*
 * Reads and writes a small XML-like text format for data objects. XMLReader walks the string with
 * one cursor, _Pos: a token is the text between the next '<' and '>', PeekToken looks ahead
 * without moving, and the typed readers take an element's inner text up to the next '<'. Objects
 * are created through the workspace from their element name and fill themselves through
 * DataObject.ReadXML. XMLWriter appends tab-indented elements to a StringBuilder, escapes special
 * characters, skips default values and hands objects to DataObject.WriteXML.
 */
using System;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

using ALBELOR.Sys;
using ALBELOR.Data;



namespace ALBELOR.Data
{
	/// <summary>
	/// liest xml tags ein
	/// </summary>
	public class XMLReader
	{
        //------------------- static Read - Member -------------
        private Workspace _Workspace;
        private string _XML;
        /// <summary>
        /// Cursor into _XML; only ReadToken and ReadContent move it, and always forward.
        /// </summary>
        private int _Pos;

        /// <summary>
        /// Reads the one object element found first in xml, or returns null when the next token is
        /// no opening element.
        /// </summary>
        public static object ReadObject(Workspace workspace, string xml)
        {
            XMLReader reader = new XMLReader(xml, workspace);
            return reader.ReadObject();

        }

        //---------------- Membervariablen ----------------------------
        private char OpenToken = '<';
        private char CloseToken = '>';
        
        public XMLReader(string xml, Workspace workspace)
        {
            _XML = xml;
            _Workspace = workspace;
        }

        public string PeekToken()
        {
            // Searches from _Pos, so any text before the next '<' is passed over.
            int startpos = _XML.IndexOf(OpenToken, _Pos);
            if (startpos < 0) return null;

            int endpos = _XML.IndexOf(CloseToken, startpos);
            // A '<' without a later '>' is an error when peeking, while ReadToken returns null in
            // the same case.
            if (endpos < 0) ErrorException("missing " + CloseToken);
            if (endpos <= startpos) return null;

            startpos++;
            return _XML.Substring(startpos, endpos - startpos);
        }
        private string ReadToken()
        {
            int startpos = _XML.IndexOf(OpenToken, _Pos);
            if (startpos < 0) return null;

            int endpos = _XML.IndexOf(CloseToken, startpos);
            if (endpos < 0) return null;

            // The cursor moves just past '>': for "<a>5</a>" at position 0 the token is "a" and
            // _Pos becomes 3.
            _Pos = endpos + 1;
            
            startpos++;
            return _XML.Substring(startpos, endpos - startpos);
        }
        public string ElementName
        {
            get
            {
                string token = PeekToken();
                if (token == null) return null;
                // A closing tag reads as no element, which is how ReadList and SkipElement detect
                // the end of their children.
                if (token[0] == '/') return null;

                return token;
            }
        }
        public void ReadElementStart(string name)
        {
            // The whole text between the brackets must equal name, so a start tag with attributes
            // or extra spaces does not match.
            string token = ReadToken();
            if (token != name) ErrorException("missing element start for " + name);
        }

        public void ReadElementEnd(string name)
        {
	        string token = ReadToken();
	        if (token != "/" + name) ErrorException("missing element end for " + name);
        }
        /// <summary>
        /// Skips the next element with all nested elements and text; does nothing when the next
        /// token is a closing tag or the input ends.
        /// </summary>
        public void SkipElement()
        {
	        string name = ElementName;
	        if (name == null) return;

	        // opening element token
	        ReadToken();
	        while (true)
		    {
		        // check element term
		        string token = PeekToken();
		        if (token == null) throw new Exception("unexpected end looking for end of " + name);

		        if (token[0] == '/')
		        {
			        // check term is end of this element
			        if( token.Substring(1) != name) throw new Exception("end of " + name + " expected, but got " + token);

			        // this element is done
			        ReadToken();
			        break;
		        }
		        else
		        {
			        // we find a sub element
			        SkipElement();
		        }
		    }
        }
        private int Line
        {
            get
            {
                // Counts Environment.NewLine sequences that start before _Pos, the number of line
                // breaks already passed, for error messages.
                int pos = 0;
                int line = 0;
                while (line < _Pos)
                {
                    pos = _XML.IndexOf(Environment.NewLine, pos);
                    if (pos >= _Pos || pos < 0) break;
                    pos += Environment.NewLine.Length;
                    line++;
                }
                return line;
            }
        }
        private void ErrorException(string msg)
        {
            throw new Exception("error at line " + Line + ": " + msg);
        }
        private string ReadContent()
        {
            // Reads the opening tag, takes the raw text up to the next '<' as content and consumes
            // the tag found there without checking its name. For "<n>12</n>" the content is "12";
            // an element holding child elements yields only the text before the first child.
            string token = this.ReadToken(); // read open element - e.g. BOOST

            int pos = _Pos;
            int closepos = _XML.IndexOf(OpenToken, _Pos);
            if(closepos < 0) ErrorException("cannot find " + OpenToken + " after content");

            _Pos = closepos;
            token = this.ReadToken();

            return _XML.Substring(pos, closepos - pos);
        }
        /// <summary>
        /// The invariant culture keeps numbers and dates independent of the machine's locale,
        /// matching XMLWriter, so 1.5 is read and written as "1.5".
        /// </summary>
        static CultureInfo _Culture = CultureInfo.InvariantCulture;

        public string ReadString()
        {
            string str = ReadContent();
            // Empty content reads as null, the counterpart of WriteElementString writing nothing
            // for empty text.
            if (str.Length == 0) return null;

            if (str.IndexOf('&') < 0) return str;


            // Decodes entities in one pass: "a&amp;lt;b" becomes "a&lt;b", because each decoded
            // piece is appended and scanning resumes after its ';'. Entity names other than the
            // five XMLWriter writes throw.
            int startpos = 0;
            int strlen = str.Length;
            StringBuilder result = new StringBuilder(strlen);
            while (startpos < strlen)
            {
                int pos = str.IndexOf('&', startpos);
                if (pos < 0) pos = strlen;
                if (startpos < pos) result.Append(str.Substring(startpos, pos - startpos));
                if (pos >= strlen) break;
                pos++;

                int endpos = str.IndexOf(';', pos);
                if (endpos < 0) ErrorException("error reading ; after & escape");

                string esc = str.Substring(pos, endpos - pos);
                switch (esc)
                {
                    case "amp":
                        esc = "&";
                        break;
                    case "lt":
                        esc = "<";
                        break;
                    case "gt":
                        esc = ">";
                        break;
                    case "apos":
                        esc = "'";
                        break;
                    case "quote":
                        esc = "\"";
                        break;
                    default:
                        throw new Exception("unhandled special " + esc);
                }
                result.Append(esc);

                startpos = endpos + 1;
            }
            return result.ToString();
        }

        public int ReadInt()
        {
            string str = ReadContent();
            if (str == null) return 0;
            return int.Parse(str);
        }

        public byte ReadByte()
        {
            string str = ReadContent();
            if (str == null) return (byte)0;
            return byte.Parse(str);
        }
        public float ReadFloat()
        {
            string str = ReadContent();
            if (str == null) return 0f;
            return float.Parse(str, _Culture);
        }
        public double ReadDouble()
        {
            string str = ReadContent();
            if (str == null) return 0.0;
            return double.Parse(str, _Culture);
        }

        public decimal ReadDecimal()
        {
            string str = ReadContent();
            if (str == null) return 0;
            return decimal.Parse(str, _Culture);
        }

        public bool ReadBool()
        {
            string str = ReadContent();
            // Accepts "True" as written by WriteElementBool; bool.Parse ignores case.
            return bool.Parse(str);
        }

        public DateTime ReadDateTime()
        {
            string str = ReadContent();
            if (str == null) return DateTime.MinValue;
            return DateTime.Parse(str, _Culture);
        }

        public object ReadObject()
        {
            string elementname = ElementName;
            if (elementname == null) return null;

            ReadToken(); // open element

            // The element name selects the type created by the workspace; its ReadXML then reads
            // the children, and the next token must be the matching closing tag.
            DataObject obj = (DataObject)_Workspace.CreateObject(elementname);
            if(obj == null) throw new Exception("problem reading object with elementname " + elementname + "; cannot be created in workspace");

            obj.ReadXML(this);

            ReadElementEnd(elementname); // close element

            return obj;
        }

        public object ReadReference()
        {
            string str = ReadString();
            if (str == null) return null;
            // References come back as a boxed int id, not as the referenced object.
            return int.Parse(str);
        }

        public System.Collections.IList ReadList()
        {
            string elementname = ElementName;
            if (elementname == null) return null;

            ReadToken(); // open element
            ArrayList list = new ArrayList();

            // Reads child objects until ElementName sees a closing tag or the input ends.
            while (true)
            {
                object o = ReadObject();
                if (o == null) break;

                list.Add(o);
            }
            ReadElementEnd(elementname); // close element
            return list;
        }
	}


	/// <summary>
	/// writes xml tags
	/// </summary>
	public class XMLWriter
	{
		private System.Text.StringBuilder _Builder = new System.Text.StringBuilder();
        static CultureInfo _Culture = CultureInfo.InvariantCulture;
		
		private string _CurrentIndent;
		private const string IndentChar = "\t";
		/// <summary>
		/// True right after a start tag, so the end tag follows on the same line; an element that
		/// had child elements closes on a new indented line.
		/// </summary>
		bool EndElementOnSameLine = false;

		int _Level = 0;
		const string ValSep = "\"";
		/// <summary>
		/// Nesting deeper than 64 start tags throws, which stops a circular object graph from
		/// recursing without end.
		/// </summary>
		const int MaxLevel = 64;

		public void Clear() {_Builder = new System.Text.StringBuilder();}		

		static private string ReplaceEx(string text, string pattern, string replacement)
		{
			int startpos = 0;
			int posA, posB,posC;
			posC = posB = posA = startpos;

			// Text and pattern are both upper-cased, so matching ignores case and the result is
			// upper-case apart from the inserted replacement; with no match the upper-cased text
			// is returned.
			text = text.ToUpper();
			pattern = pattern.ToUpper();

			// Growth is bounded by the most possible matches times the length increase: replacing
			// "&" with "&amp;" in "a&b" reserves 3 * 4 extra chars.
			int alloc = (text.Length / pattern.Length) * (replacement.Length - pattern.Length);
			if(alloc < 0) alloc = 0;

			char[] buffer = new char[text.Length + alloc];

			while((posC = text.IndexOf(pattern, posB)) >=0)
			{
				for(int i = posB; i < posC; i++)  buffer[posA++] = text[i];
				for(int i = 0; i < replacement.Length; i++) buffer[posA++] = replacement[i];
				posB = posC + pattern.Length; 
			}
			if(posB ==0)
				return text;

			for(int i = posB; i < text.Length; i++)	buffer[posA++] = text[i];

			return new string(buffer, 0, posA);
		}
		/// <summary>
		/// _CurrentIndent starts null; appending to null yields "\t" on the first call.
		/// </summary>
		public void Indent() { _CurrentIndent = _CurrentIndent + IndentChar; }
		public void UnIndent() 
		{
			int n = _CurrentIndent.Length - 1;
			if(n<0) n = 0;
			_CurrentIndent = _CurrentIndent.Substring(0, n);
		}

		public void WriteElementStart(string name)
		{
			// Every start tag after the first begins on a new line at the current indent. For A
			// holding B with text 1, the output is "<A>", newline, tab, "<B>1</B>", newline,
			// "</A>".
			if(++_Level > MaxLevel) throw new Exception( GetType().FullName + ": maximum nesting level for element write exceeded. possible circular reference?");

			if(_Builder.Length > 0) _Builder.Append(Environment.NewLine + _CurrentIndent);
			_Builder.Append("<");
			_Builder.Append(name);
			_Builder.Append(">");
			Indent();
			EndElementOnSameLine = true;
		}

		public void WriteElementEnd(string name)
		{
			_Level--;
			// An end without a matching start throws.
			if(_Level < 0) throw new Exception("error writing element end - no matching write element start");

			UnIndent();

			if(EndElementOnSameLine)
			{
				EndElementOnSameLine = false;
			}
			else
			{
				_Builder.Append(Environment.NewLine + _CurrentIndent);
			}
			_Builder.Append("</");
			_Builder.Append(name);
			_Builder.Append(">");
		}
		
		public override string ToString()
		{
			return _Builder.ToString();
		}

		public void WriteElementString(string name, string text)
		{
			// Null or empty text writes no element at all, which ReadString reads back as null.
			if(text == null || text.Length == 0) return;
			

			WriteElementStart(name);

			int startpos = 0;
			int strLength = text.Length;

			while(startpos < strLength)
			{
				// Runs of plain text are copied as they are and each special character becomes its
				// entity, so "a<b" is written as "a&lt;b".
				int pos = text.IndexOfAny(specials, startpos);
				if(pos < 0) pos = strLength;
				if(startpos < pos) _Builder.Append(text.Substring(startpos, pos - startpos));
				
				if(pos >= strLength) break;

				string escape = null;
				switch(text[pos])
				{
					case '&': escape = "&amp;"; break;
					case '<': escape = "&lt;"; break;
					case '>': escape = "&gt;"; break;
					case '\'': escape = "&apos;"; break;
					// Writes "&quote;", not the standard "&quot;"; ReadString decodes this same
					// name.
					case '"': escape = "&quote;"; break;
					default:
						throw new Exception("unhandled escape char " + text[pos]);
				}
				_Builder.Append(escape);

				startpos = pos + 1;
			}

			WriteElementEnd(name);
		}

		
        static char[] specials ={ '&', '<', '>', '\'', '"' };


		/// <summary>
		/// Default values are omitted: zero numbers, false, DateTime.MinValue and null objects
		/// write no element, so a missing element stands for the default.
		/// </summary>
		public void WriteElementInt(string name, int i)
		{
			if(i == 0) return;
			
			WriteElementStart(name);
			_Builder.Append(i.ToString());
			WriteElementEnd(name);
		}

		public void WriteElementByte(string name, byte b)
		{
			if(b == 0) return;

			WriteElementStart(name);
			_Builder.Append(b.ToString());
			WriteElementEnd(name);
		}

		public void WriteElementFloat(string name, float f)
		{
			if(f == 0f) return;
			WriteElementStart(name);
			_Builder.Append(f.ToString(_Culture));
			WriteElementEnd(name);
		}

		public void WriteElementDouble(string name, double d)
		{
			if(d == 0.0) return;
			WriteElementStart(name);
			_Builder.Append(d.ToString(_Culture));
			WriteElementEnd(name);
		}

		public void WriteElementDecimal(string name, decimal d)
		{
			if(d == (decimal)0) return;

			WriteElementStart(name);
			_Builder.Append(d.ToString(_Culture));
			WriteElementEnd(name);
		}

		public void WriteElementBool(string name, bool b)
		{
			if(b == false) return;

			WriteElementStart(name);
			_Builder.Append(b.ToString());
			WriteElementEnd(name);
		}

		public void WriteElementDateTime(string name, DateTime d)
		{
			if(d == DateTime.MinValue) return;

			WriteElementStart(name);
			// Uses the invariant culture's default date format, which ReadDateTime parses with the
			// same culture.
			_Builder.Append(d.ToString(_Culture));
			WriteElementEnd(name);
		}

		public void WriteElementObject(string name, object obj)
		{
			if(obj == null) return;

			WriteElementStart(name);
			// The object must be a DataObject, which writes its own content between the start and
			// end tags.
			DataObject dataObj = (DataObject)obj;
			if(dataObj == null) throw new Exception("cannot serialize item that is no IDataObject");
			dataObj.WriteXML(this);
			WriteElementEnd(name);
		}
		/// <summary>
		/// Writes the object's content without wrapping it in an element of its own.
		/// </summary>
		public void WriteObject(object obj)
		{
			if(obj == null) return;

			DataObject dataObj = (DataObject)obj;
			if(dataObj == null) throw new Exception("cannot serialize item that is no IDataObject");
			dataObj.WriteXML(this);
		}

		/// <summary>
		/// Enums are written even at their default value, unlike the other scalar writers.
		/// </summary>
		public void WriteElementEnum(string name, Enum e)
		{
			WriteElementStart(name);
			_Builder.Append(e.ToString());
			WriteElementEnd(name);
		}

		public void WriteElementList(string name, IList list)
		{
			if(list == null) return;

			WriteElementStart(name);

			// Items are written one after another inside a single element; null items write
			// nothing.
			foreach (object o in list) WriteObject(o);

			WriteElementEnd(name);
		}

		public void WriteElementReference(string name, object obj)
		{
			if(obj == null) return;

			WriteElementStart(name);
			IDataObject dataObj = obj as IDataObject;
			// Writes the object's Id, or an int as it is; any other type yields an empty element.
			if(dataObj != null) _Builder.Append(dataObj.Id.ToString());
			else if(obj is int) _Builder.Append(obj.ToString());
			WriteElementEnd(name);
		}		
	}
}
