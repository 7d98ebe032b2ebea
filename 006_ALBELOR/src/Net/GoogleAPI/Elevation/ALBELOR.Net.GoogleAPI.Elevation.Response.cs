namespace ALBELOR.Net.GoogleAPI.Elevation
{
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    ///  A class that parses a google response.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// The response status element.
        /// </summary>
        public ResponseStatus Status
        {
            get
            {
               return _Status;
            }
        }
        /// <summary>
        /// A list of all sub results.
        /// </summary>
        public List<Result> ResultList
        {
            get
            {
               return _ResultList;
            }
        }
                
        private ResponseStatus _Status = null;
        /// <summary>
        /// ResultList stays null until the first result element is read, so callers must check for
        /// null, not just for zero items.
        /// </summary>
        private List<Result> _ResultList = null;

        public Response()
        {
        }
        
        /// <summary>
        /// Load or Update from a external source.
        /// </summary>
        public bool LoadXml( string xmltext )
        {
            Sys.XmlPosDocument xmldoc = new Sys.XmlPosDocument();
            // External entities and DTDs are not resolved while the answer is parsed.
            xmldoc.XmlResolver = null;
            try
            {
                xmldoc.LoadXml(xmltext);
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return false;
            }
            // The root element is passed, so the name check below sees ElevationResponse.
            return LoadXml(xmldoc.DocumentElement);
        }

        /// <summary> 
        /// Loads a google response element.
        /// </summary>
        public bool LoadXml( XmlNode xmlElevationResponse )
        {
            if( xmlElevationResponse == null ) return false;
            // The root name is compared ignoring case; any other root is logged and rejected.
            if( String.Compare(xmlElevationResponse.Name, "ElevationResponse", true) != 0 )
            {
                Trace.WriteLine("wrong root element '"+xmlElevationResponse.Name+"' != 'ElevationResponse'");
                return false;                
            }
            
            // Read all Nodes
            foreach ( XmlNode element in xmlElevationResponse.ChildNodes )
            {
                // Unknown elements are silently ignored here, unlike the child parsers, which log
                // them.
                switch ( element.Name.ToLower() )
                {                     
                	case "status":
                	    // An unrecognised status text sets Status to null.
                	    _Status = ResponseStatus.GetStatus(element.InnerText);
                	    break;
                	
                	case "result":
                	    Result result = new Result(this);
                        result.LoadXml(element);
                        if (_ResultList == null) _ResultList = new List<Result>();
                        // Results keep the order in which they appear in the answer.
                        _ResultList.Add(result);
                	    break;
                }
            }        
            return true;
        }
    }
}
