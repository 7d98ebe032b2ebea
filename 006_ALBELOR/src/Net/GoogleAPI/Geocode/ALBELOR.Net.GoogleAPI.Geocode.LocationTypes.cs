namespace ALBELOR.Net.GoogleAPI.Geocode
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///  A location types object.
    /// </summary>
    public class LocationTypes
    {
        #region Lists
        
        /// <summary>
        /// A list of all types.
        /// </summary>
        public static System.Collections.Generic.List<LocationTypes> List;

		/// <summary>
		/// All Location Types
		/// </summary>
		public static LocationTypes Rooftop;
		public static LocationTypes RangeInterpolated;
		public static LocationTypes GeometricCenter;
		public static LocationTypes Approximate;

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
        static LocationTypes()
        {
			// List Instantiation
			Rooftop = new LocationTypes("Rooftop", "ROOFTOP");
			RangeInterpolated = new LocationTypes("Range Interpolated", "RANGE_INTERPOLATED");
			GeometricCenter = new LocationTypes("Geometric Center", "GEOMETRIC_CENTER");
			Approximate = new LocationTypes("Approximate", "APPROXIMATE");
			// List already exists by this point because the constructors created it.
			if (List == null) List = new System.Collections.Generic.List<LocationTypes>();
		}
		
		/// <summary>
		/// Init a location types object.
		/// </summary>
		public LocationTypes( string name, string code )
		{
            // List Initialization
            if (List == null) List = new System.Collections.Generic.List<LocationTypes>();
            List.Add(this);

			_Name = name;
			_Code = code;
		}

        #endregion
        #region Methodes
        
        /// <summary>
        /// Returns the types object with the name or code.
        /// </summary>
        public static LocationTypes GetType(String typesname)
        {
            // Null or empty text yields null.
            if(String.IsNullOrEmpty(typesname)) return null;
            // Name and Code are both compared ignoring case, so "ROOFTOP" and "Rooftop" both
            // return Rooftop, and the first match wins.
            foreach (LocationTypes types in List)
            {
                if (types == null) continue;
                if (String.Compare(types.Name, typesname, true) == 0) return types;
                if (String.Compare(types.Code, typesname, true) == 0) return types;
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
