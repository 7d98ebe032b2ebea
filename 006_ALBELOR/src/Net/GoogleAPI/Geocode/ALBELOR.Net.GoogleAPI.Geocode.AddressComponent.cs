/*
 * One component of a geocoded address, loaded from an XML node into a long name, a short name and
 * a list of types. Each type element is looked up by name or code in the shared
 * AddressComponentTypes registry, so the list holds the registry's shared instances rather than
 * new objects. LoadXml passes each child to LoadXmlElements and traces any element that method
 * rejects.
 */
namespace ALBELOR.Net.GoogleAPI.Geocode
{
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    ///  A class that has a address component details.
    /// </summary>
    public class AddressComponent
    {
        /// <summary>
        /// The parent result object.
        /// </summary>
        public Result Result
        {
            get
            {
               return _Result;
            }
            set
            {
               _Result = value;
            }
        }               
        /// <summary>
        /// The list of address types.
        /// </summary>
        public List<AddressComponentTypes> TypeList
        {
            get
            {
               return _TypeList;
            }
            set
            {
               _TypeList = value;
            }
        }
        /// <summary>
        /// The long Name of the address component.
        /// </summary>
        public string LongName
        {
            get
            {
               return _LongName;
            }
            set
            {
               _LongName = value;
            }
        }
        /// <summary>
        /// The short Name of the address component.
        /// </summary>
        public string ShortName
        {
            get
            {
               return _ShortName;
            }
            set
            {
               _ShortName = value;
            }
        }
        
        private Result _Result = null;
        /// <summary>
        /// Starts empty so a component with no type elements has an empty list rather than null.
        /// </summary>
        private List<AddressComponentTypes> _TypeList = new List<AddressComponentTypes>();
        private String _LongName = null;
        private String _ShortName = null;

        public AddressComponent( Result result ) : base()
        {
            _Result = result;
        }

        public void LoadXml( XmlNode xmlAddressComponent )
        {
            if(xmlAddressComponent == null) return;

            // Read all Nodes
            foreach ( XmlNode element in xmlAddressComponent.ChildNodes )
            {
                if(!LoadXmlElements(element.Name, element))
                {
                    String msg = this.GetType().FullName + " unknown Element '" + element.Name + "'";
                    Trace.WriteLine(msg);
                }
            }        
        }

        /// <summary> 
        /// Loads a xml element,returns true if the element was found, false if not.
        /// </summary>
        protected virtual bool LoadXmlElements( string name, XmlNode element )
        {     
            switch ( name.ToLower() )
            {
            	case "type":
                    // Recreates the list if a caller has set TypeList to null.
                    if(_TypeList == null) _TypeList = new List<AddressComponentTypes>();
                    // Matching ignores case and accepts either the readable name or the code; for
                    // example "LOCALITY" and "Locality" both give AddressComponentTypes.Locality.
                    AddressComponentTypes type = AddressComponentTypes.GetType(element.InnerText);
                    if (type == null)
                    {
                        Trace.WriteLine(this.GetType().FullName + " unknown AddressComponentTypes '" + element.InnerText + "'");
                        // Returning false makes LoadXml write a second trace line for the element
                        // named type, so an unknown type is logged twice and is not added to the
                        // list.
                        return false;
                    }
                    // A repeated type element adds the same shared instance again; nothing filters
                    // out repeats.
                    _TypeList.Add(type);
            		return true;
                
                // Both spellings fill the same field, and a later element overwrites an earlier
                // one.
                case "long_name":
                case "longname":
                    _LongName = element.InnerText;
            		return true;
                
                case "short_name":
                case "shortname":
                    _ShortName = element.InnerText;
            		return true;
            	
            	case "#comment":
            		return true;                
            	
            	default:
            		return false;
            }
        }

        public override string ToString()
        {
            return "AddressComponent shortname='" + this.LongName + "'";
        }
    }
}
