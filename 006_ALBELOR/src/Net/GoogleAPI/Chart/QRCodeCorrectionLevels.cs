using System.Collections.Generic;

namespace ALBELOR.Net.GoogleAPI.Chart
{
    /// <summary>
    /// Provides a representation of the various QR code error correction level options.
    /// </summary>
    public class QRCodeCorrectionLevels
    {
        /// <summary>
        /// Gets the list of valid correction levels.
        /// </summary>
        public static List<QRCodeCorrectionLevels> List;
        /// <summary>
        /// Represents Low (L) error correction able to recover from 7% data loss.
        /// </summary>
        public static QRCodeCorrectionLevels L;
        /// <summary>
        /// Represents Medium (M) error correction able to recover from 15% data loss.
        /// </summary>
        public static QRCodeCorrectionLevels M;
        /// <summary>
        /// Represents Quartile (Q) error correction able to recover from 25% data loss.
        /// </summary>
        public static QRCodeCorrectionLevels Q;
        /// <summary>
        /// Represents High (H) error correction able to recover from 30% data loss.
        /// </summary>
        public static QRCodeCorrectionLevels H;

        private string _Name;
        private string _Code;

        /// <summary>
        /// Represents the name of the correction level.
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }
        /// <summary>
        /// Represents the Google Charts API code for the correction level.
        /// </summary>
        public string Code
        {
            get { return _Code; }
        }

        static QRCodeCorrectionLevels()
        {
            // The built-in levels register in this order, so List starts L, M, Q, H. They win any
            // lookup tie with instances created later.
            L = new QRCodeCorrectionLevels("L: 7% data loss", "L");
            M = new QRCodeCorrectionLevels("M: 15% data loss", "M");
            Q = new QRCodeCorrectionLevels("Q: 25% data loss", "Q");
            H = new QRCodeCorrectionLevels("H: 30% data loss", "H");

            // List is already non-null at this point, since each constructor call above creates it
            // on first use.
            if (List == null) { List = new List<QRCodeCorrectionLevels>(); }
        }

        /// <summary>
        /// Initializes a new instance of QRCodeCorrectionLevels.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="code"></param>
        public QRCodeCorrectionLevels(string name, string code)
        {
            // Every instance adds itself to List, including ones created by callers, so GetLevel
            // can return those too.
            if (List == null) { List = new List<QRCodeCorrectionLevels>(); }
            List.Add(this);

            _Name = name;
            _Code = code;
        }

        /// <summary>
        /// Gets the level with the specified name.
        /// </summary>
        /// <param name="levelname">Represents case insensitive name of the correction level to get. This can match either the code or the name.</param>
        /// <returns></returns>
        public static QRCodeCorrectionLevels GetLevel(string levelname)
        {
            // The match is case-insensitive on Name or Code, and the first hit in List wins. Both
            // "q" and "Q: 25% data loss" return Q. Null or empty input, or no match, gives null.
            if (string.IsNullOrEmpty(levelname)) return null;
            foreach (QRCodeCorrectionLevels action in List)
            {
                if (action == null) { }
                else if (string.Compare(action.Name, levelname, true) == 0 || string.Compare(action.Code, levelname, true) == 0) return action;
            }
            return null;
        }

        public override string ToString()
        {
            return Name;
        }

    }
}
