namespace ALBELOR.Net.GoogleAPI.Elevation
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///  An elevation response status object.
    /// </summary>
    public class ResponseStatus
    {
        #region Lists
        
        /// <summary>
        /// A list of all status.
        /// </summary>
        public static System.Collections.Generic.List<ResponseStatus> List;

		/// <summary>
		/// All Response Status
		/// </summary>
		public static ResponseStatus OK;
		public static ResponseStatus INVALID_REQUEST;
		public static ResponseStatus OVER_QUERY_LIMIT;
		public static ResponseStatus REQUEST_DENIED;
		public static ResponseStatus UNKNOWN_ERROR;

        #endregion                
        #region Properties
        
        /// <summary>
        /// The Name.
        /// </summary>
        public string Name
        {
            get
            {
               return _Name;
            }
        }
        /// <summary>
        /// The code.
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
        static ResponseStatus()
        {
			// List Instantiation
			OK = new ResponseStatus("OK", "OK");
			INVALID_REQUEST = new ResponseStatus("INVALID REQUEST", "INVALID_REQUEST");
			OVER_QUERY_LIMIT = new ResponseStatus("OVER QUERY LIMIT", "OVER_QUERY_LIMIT");
			REQUEST_DENIED = new ResponseStatus("REQUEST DENIED", "REQUEST_DENIED");
			UNKNOWN_ERROR = new ResponseStatus("UNKNOWN ERROR", "UNKNOWN_ERROR");
			// List already exists by this point because the constructors created it.
			if (List == null) List = new System.Collections.Generic.List<ResponseStatus>();
		}
		
		/// <summary>
		/// Init a response status object.
		/// </summary>
		public ResponseStatus( string name, string code )
		{
            // List Initialization
            if (List == null) List = new System.Collections.Generic.List<ResponseStatus>();
            List.Add(this);

			_Name = name;
			_Code = code;
		}

        #endregion
        #region Methodes
        
        /// <summary>
        /// Returns the status object with the name or code.
        /// </summary>
        public static ResponseStatus GetStatus(String statusname)
        {
            // Null or empty text yields null; both the spaced Name and the underscored Code are
            // matched ignoring case.
            if(String.IsNullOrEmpty(statusname)) return null;
            foreach (ResponseStatus status in List)
            {
                if (status == null) continue;
                if (String.Compare(status.Name, statusname, true) == 0) return status;
                if (String.Compare(status.Code, statusname, true) == 0) return status;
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
