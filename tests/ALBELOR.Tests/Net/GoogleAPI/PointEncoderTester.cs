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
    }
    #endregion PointEncoderTester
}
