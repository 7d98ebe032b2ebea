namespace ALBELOR.Net.GoogleAPI.Elevation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///  A output formats object.
    /// </summary>
    public class OutputFormats
    {
        #region Lists
        
        /// <summary>
        /// A list of all formats.
        /// </summary>
        public static System.Collections.Generic.List<OutputFormats> List;

		/// <summary>
		/// All Formats
		/// </summary>
		public static OutputFormats JSON;
		public static OutputFormats XML;

        #endregion                
        #region Properties
        
        /// <summary>
        /// The format name.
        /// </summary>
        public string Name
        {
            get
            {
               return _Name;
            }
        }
        /// <summary>
        /// The format code.
        /// </summary>
        public string Code
        {
            get
            {
               return _Code;
            }
        }
        #endregion       
        #region Fields
        
        private string _Name;
        private string _Code;
        #endregion
        #region Constructors
        
        /// <summary>
        /// Common used object format initialization.
        /// </summary>
        static OutputFormats()
        {
			// List Instantiation
			JSON = new OutputFormats("JSON", "json");
			XML = new OutputFormats("XML", "xml");
			// List already exists by this point because the constructors created it.
			if (List == null) List = new System.Collections.Generic.List<OutputFormats>();
		}
		
		/// <summary>
		/// Init a output formats object.
		/// </summary>
		public OutputFormats( string name, string code )
		{
            // List Initialization
            if (List == null) List = new System.Collections.Generic.List<OutputFormats>();
            List.Add(this);

			_Name = name;
			_Code = code;
		}

        #endregion
        #region Methodes
        
        /// <summary>
        /// Returns the output formats object with the name or code.
        /// </summary>
        public static OutputFormats GetFormat(String formatname)
        {
            // Null or empty text yields null. Name and Code are both compared ignoring case, and
            // the first match wins.
            if(String.IsNullOrEmpty(formatname)) return null;
            foreach (OutputFormats format in List)
            {
                if (format == null) continue;
                if (String.Compare(format.Name, formatname, true) == 0) return format;
                if (String.Compare(format.Code, formatname, true) == 0) return format;
            }
            return null;
        }

        /// <summary>
        /// Returns a descriptaive text.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        #endregion
    }
}
