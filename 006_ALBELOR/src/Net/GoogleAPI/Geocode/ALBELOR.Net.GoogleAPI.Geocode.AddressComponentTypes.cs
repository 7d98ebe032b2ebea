/*
 * A registry of named address component types. Each instance pairs a readable name with a
 * lower-case code, and every constructed instance adds itself to the static List. The static
 * constructor creates the predefined types as public static fields, so the registry is filled
 * before any static member is used or any instance is created. GetType searches that list by name
 * or code without regard to case. Instances made later with the public constructor join the same
 * list and become findable through GetType as well.
 */
namespace ALBELOR.Net.GoogleAPI.Geocode
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///  A address component types object.
    /// </summary>
    public class AddressComponentTypes
    {
        #region Lists
        
        /// <summary>
        /// A list of all address types.
        /// </summary>
        public static System.Collections.Generic.List<AddressComponentTypes> List;

		/// <summary>
		/// All Address Component Types
		/// </summary>
		public static AddressComponentTypes StreetAddress;
		public static AddressComponentTypes Route;
		public static AddressComponentTypes Intersection;
		public static AddressComponentTypes Political;
		public static AddressComponentTypes Country;
		public static AddressComponentTypes AdministrativeAreaLevel1;
		public static AddressComponentTypes AdministrativeAreaLevel2;
		public static AddressComponentTypes AdministrativeAreaLevel3;
		public static AddressComponentTypes ColloquialArea;
		public static AddressComponentTypes Locality;
		public static AddressComponentTypes Sublocality;
		public static AddressComponentTypes SublocalityLevel1;
		public static AddressComponentTypes SublocalityLevel2;
		public static AddressComponentTypes Neighborhood;
		public static AddressComponentTypes Premise;
		public static AddressComponentTypes Subpremise;
		public static AddressComponentTypes PostalCode;
		public static AddressComponentTypes NaturalFeature;
		public static AddressComponentTypes Airport;
		public static AddressComponentTypes Park;
		/// <summary>
		/// Its name is "Point Of Interest" and its code is "point_of_interest", so GetType finds it
		/// by either of those, not by "POI".
		/// </summary>
		public static AddressComponentTypes POI;
		public static AddressComponentTypes PostBox;
		public static AddressComponentTypes StreetNumber;
		public static AddressComponentTypes Floor;
		public static AddressComponentTypes Room;

        #endregion                
        #region Properties
        
        /// <summary>
        /// The address component type name.
        /// </summary>
        public string Name
        {
            get
            {
               return _Name;
            }
        }
        /// <summary>
        /// The address component type code.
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
        
        /// <summary>
        /// Set once in the constructor; with no setters, name and code are read-only from outside.
        /// </summary>
        private string _Name;
        private string _Code;
        #endregion
        #region Constructors
        
        /// <summary>
        /// Common used object format initialization.
        /// </summary>
        static AddressComponentTypes()
        {
            // List Instantiation
            StreetAddress = new AddressComponentTypes("Street Address", "street_address");
            // Each constructor call appends to List, so the creation order here is also the search
            // order for GetType.
            Route = new AddressComponentTypes("Route", "route");
            Intersection = new AddressComponentTypes("Intersection", "intersection");
            Political = new AddressComponentTypes("Political", "political");
            Country = new AddressComponentTypes("Country", "country");
            AdministrativeAreaLevel1 = new AddressComponentTypes("Administrative Area Level 1", "administrative_area_level_1");
            AdministrativeAreaLevel2 = new AddressComponentTypes("Administrative Area Level 2", "administrative_area_level_2");
            AdministrativeAreaLevel3 = new AddressComponentTypes("Administrative Area Level 3", "administrative_area_level_3");
            ColloquialArea = new AddressComponentTypes("Colloquial Area", "colloquial_area");
            Locality = new AddressComponentTypes("Locality", "locality");
            Sublocality = new AddressComponentTypes("Sublocality", "sublocality");
            SublocalityLevel1 = new AddressComponentTypes("Sublocality Level 1", "sublocality_level_1");
            SublocalityLevel2 = new AddressComponentTypes("Sublocality Level 2", "sublocality_level_2");
            Neighborhood = new AddressComponentTypes("Neighborhood", "neighborhood");
            Premise = new AddressComponentTypes("Premise", "premise");
            Subpremise = new AddressComponentTypes("Subpremise", "subpremise");
            PostalCode = new AddressComponentTypes("Postal Code", "postal_code");
            NaturalFeature = new AddressComponentTypes("Natural Feature", "natural_feature");
            Airport = new AddressComponentTypes("Airport", "airport");
            Park = new AddressComponentTypes("Park", "park");
            POI = new AddressComponentTypes("Point Of Interest", "point_of_interest");
            PostBox = new AddressComponentTypes("Post Box", "post_box");
            StreetNumber = new AddressComponentTypes("Street Number", "street_number");
            Floor = new AddressComponentTypes("Floor", "floor");
            Room = new AddressComponentTypes("Room", "room");
            if (List == null) List = new System.Collections.Generic.List<AddressComponentTypes>();
		}
		
		/// <summary>
		/// Init a address component types object.
		/// </summary>
		public AddressComponentTypes( string name, string code )
		{
            // List Initialization
            if (List == null) List = new System.Collections.Generic.List<AddressComponentTypes>();
            // Every instance registers itself, including ones created by outside code. Nothing
            // removes entries or checks for duplicates, so a later instance that reuses an
            // existing name or code is never returned by GetType.
            List.Add(this);

			_Name = name;
			_Code = code;
		}

        #endregion
        #region Methodes
        
        /// <summary>
        /// Returns the address component types object with the name or code.
        /// </summary>
        public static AddressComponentTypes GetType(String typesname)
        {
            // Null or empty input returns null without searching.
            if(String.IsNullOrEmpty(typesname)) return null;
            foreach (AddressComponentTypes types in List)
            {
                if (types == null) continue;
                // For each entry the name is checked before the code, and the first entry in list
                // order matching either one wins. For example, "postal_code" and "postal code"
                // both return PostalCode.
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
            // Shows the readable name, e.g. "Administrative Area Level 1", not the code.
            return this.Name;
        }

        #endregion
    }
}
