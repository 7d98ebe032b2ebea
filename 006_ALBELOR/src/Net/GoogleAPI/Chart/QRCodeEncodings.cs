using System.Collections.Generic;

namespace ALBELOR.Net.GoogleAPI.Chart
{
    /// <summary>
    /// Provides a representation of the various QR code character encoding mode options.
    /// </summary>
    public class QRCodeEncodings
    {
        /// <summary>
        /// Gets the list of valid encodings.
        /// </summary>
        public static List<QRCodeEncodings> List;

        /// <summary>
        /// Represents Unicode (UTF-8) encoding scheme.
        /// </summary>
        public static QRCodeEncodings UTF8;
        /// <summary>
        /// Represents Shift_JIS global encoding scheme for Asian countries.
        /// </summary>
        public static QRCodeEncodings Shift_JIS;
        /// <summary>
        /// Represents ISO-8859-1 encoding scheme for Western countries.
        /// </summary>
        public static QRCodeEncodings ISO_8859_1;
        
        private string _Name;
        private string _Code;

        /// <summary>
        /// Represents the name of the character encoding mode.
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }
        /// <summary>
        /// Represents the Google Charts API code for the encoding.
        /// </summary>
        public string Code
        {
            get { return _Code; }
        }

        static QRCodeEncodings()
        {
            // Name and Code are identical for the built-ins. The registration order UTF8,
            // Shift_JIS, ISO_8859_1 decides which instance wins a duplicate match.
            UTF8 = new QRCodeEncodings("UTF-8", "UTF-8");
            Shift_JIS = new QRCodeEncodings("Shift_JIS", "Shift_JIS");
            ISO_8859_1 = new QRCodeEncodings("ISO-8859-1", "ISO-8859-1");
            
            if (List == null) { List = new List<QRCodeEncodings>(); }
        }

        /// <summary>
        /// Initializes a new instance of QRCodeEncodings.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="code"></param>
        public QRCodeEncodings(string name, string code)
        {
            // Any instance made through this constructor is appended to List, so GetEncoding can
            // find it.
            if (List == null) { List = new List<QRCodeEncodings>(); }
            List.Add(this);

            _Name = name;
            _Code = code;
        }

        /// <summary>
        /// Gets the encoding with the specified name.
        /// </summary>
        /// <param name="encodingname">Represents the case insensitive name of the encoding mode to get. This can match either the code or the name.</param>
        /// <returns></returns>
        public static QRCodeEncodings GetEncoding(string encodingname)
        {
            // The match is case-insensitive on Name or Code, and the first hit in List wins, so
            // "utf-8" returns UTF8. Null or empty input, or no match, gives null.
            if (string.IsNullOrEmpty(encodingname)) return null;
            foreach (QRCodeEncodings action in List)
            {
                if (action == null) { }
                else if (string.Compare(action.Name, encodingname, true) == 0 || string.Compare(action.Code, encodingname, true) == 0) return action;
            }
            return null;
        }

        public override string ToString()
        {
            return Name;
        }

    }
}
