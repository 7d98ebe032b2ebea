/*
 * A typed list of Leg objects that adds nothing to List<Leg> beyond its three constructors: empty,
 * copied from a sequence, or with an initial capacity.
 */
namespace ALBELOR.Net.GoogleAPI.Directions
{
    using System.Collections.Generic;

    /// <summary>
    ///  A collection of legs.
    /// </summary>
    public class LegList : List<Leg>
    {
        public LegList() : base ()
        {
        }
        
        public LegList( IEnumerable<Leg> collection ) : base ( collection )
        {
        }
        
        public LegList ( int capacity ) : base ( capacity )
        {
        }
    }
}
