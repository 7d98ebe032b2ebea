/*
 * Converts points to and from the encoded polyline text format. Each latitude and longitude is
 * scaled by 1e5 to an integer, stored as a difference from the previous point, sign-folded, split
 * into 5-bit chunks and offset by 63 into printable characters. PointDecoder reverses each step
 * and sums the deltas to rebuild a LocationList.
 */
namespace ALBELOR.Net.GoogleAPI
{
    #region using ...
    using System;
    using System.Collections.Generic;
    using System.Text;
    #endregion using ...

    #region PointDecoder
    public class PointDecoder
    {
        #region Method
        public static LocationList Decode(string encoded)
        {
            int len = encoded.Length;
            int index = 0;
            LocationList array = new LocationList();
            int lat = 0;
            int lng = 0;

            while (index < len)
            {
                int b;
                int shift = 0;
                int result = 0;

                do
                {
                    // Each character minus 63 gives five data bits plus the continuation bit 0x20.
                    // For "gE", 'g' gives 40 (data bits 8, continue), then 'E' gives 6, added as
                    // 6<<5, for a total of 200. Input that stops mid-number runs index past the
                    // end and throws.
                    b = encoded[index++] - 63;
                    result |= (b & 0x1f) << shift;
                    shift += 5;
                } while (b >= 0x20);

                bool ones = (result & 1) != 0;
                // A set low bit marks a negative value: 200 is even, so the delta is 200>>1 = 100,
                // while 1 gives ~0 = -1.
                int resultShifted = ones ? ~(result >> 1) : result >> 1;
                lat += resultShifted;

                shift = 0;
                result = 0;

                do
                {
                    b = encoded[index++] - 63;
                    result |= (b & 0x1f) << shift;
                    shift += 5;
                } while (b >= 0x20);

                ones = (result & 1) != 0;
                int resultShifted2 = ones ? ~(result >> 1) : result >> 1;
                lng += resultShifted2;

                Location loc = new Location(lat * 1e-5, lng * 1e-5);
                array.Add(loc);
            }
            return array;
        }
        #endregion Method
    }
    #endregion PointDecoder

    #region PointEncoder

    public class PointEncoder
    {
        #region Method
        public static string Encode(Location location)
        {
            List<Location> locationList = new List<Location>() { location };
            return (Encode(locationList));
        }

        public static string Encode(List<Location> locationList)
        {
            int plat = 0;
            int plng = 0;

            StringBuilder sb = new StringBuilder();

            foreach (Location point in locationList)
            {
                // The cast truncates toward zero, e.g. 12.345678 gives 1234567.
                int late5 = (int)(point.Lat * 1e5);
                int lnge5 = (int)(point.Lng * 1e5);

                sb.Append(EncodeSignedNumber(late5 - plat));
                sb.Append(EncodeSignedNumber(lnge5 - plng));

                plat = late5;
                plng = lnge5;
            }
            return (sb.ToString());
        }

        private static string EncodeNumber(int num)
        {
            StringBuilder encodeNumber = new StringBuilder();
            while (num >= 0x20)
            {
                encodeNumber.Append((char)((0x20 | (num & 0x1f)) + 63));
                num >>= 5;
            }
            encodeNumber.Append((char)(num + 63));

            // Each backslash in the output is kept as a single character.
            return encodeNumber.ToString();
        }
        private static string EncodeSignedNumber(int num)
        {
            // Shifting left and inverting negatives keeps small magnitudes short: 100 becomes 200
            // and -1 becomes ~(-2) = 1.
            int sgn_num = num << 1;
            if (num < 0) 
            {
                sgn_num = ~(sgn_num);
            }
            return (EncodeNumber(sgn_num));
        }
        #endregion Method
    }
    #endregion PointEncoder
}
