/*
 * Holds a south-west and a north-east Coordinate as two settable properties, with no check
 * relating the two.
 */
namespace ALBELOR.Net.GoogleAPI
{
    public class MapCoordinates
    {
        public Coordinate SouthWest
        {
            get;
            set;
        }

        public Coordinate NorthEast
        {
            get;
            set;
        }
    }
}
