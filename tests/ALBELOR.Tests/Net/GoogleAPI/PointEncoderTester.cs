namespace ALBELOR.Net.GoogleAPI
{
    #region PointEncoderTester
    // Unit testing
    [NUnit.Framework.TestFixture]
    public class PointEncoderTester
    {
        [NUnit.Framework.Test]
        public static void EncodeTest()
        {
            // Each point after the first is encoded as its difference from the point before, so
            // reordering the list changes the whole expected string.
            LocationList locs = new LocationList() { 
                new Location(38.5, -120.2),
                new Location(40.7, -120.95),
                new Location(43.252, -126.453)};

            // The three points give deltas (3850000, -12020000), (220000, -75000) and (255200,
            // -550300), encoded one after another.
            string exp_enc = @"_p~iF~ps|U_ulLnnqC_mqNvxq`@";
            string act_enc = PointEncoder.Encode(locs);

            NUnit.Framework.Assert.AreEqual(exp_enc, act_enc);

        }

        [NUnit.Framework.Test]
        public static void EncodedBackslashDecodesBack()
        {
            // Latitude 4.875 gives 487500, doubled 975000, whose last 5-bit chunk is 29: '\'.
            string enc = PointEncoder.Encode(new Location(4.875, 0));
            NUnit.Framework.Assert.AreEqual(@"wcw\?", enc);
            // The round trip checks that the backslash is read back as an ordinary character and
            // not as an escape.
            LocationList decoded = PointDecoder.Decode(enc);
            NUnit.Framework.Assert.AreEqual(1, decoded.Count);
            NUnit.Framework.Assert.AreEqual(4.875, decoded[0].Lat, 1e-9);
        }
    }
    #endregion PointEncoderTester
}
