/*
 * Checks UrlSigner.Sign against a known signed URL: the result must equal the input URL with its
 * query unchanged and a &signature= parameter appended.
 */
using NUnit.Framework;

namespace ALBELOR.Net.GoogleAPI
{
	/// <summary>
	/// Summary description for UrlSignerTester.
	/// </summary>
	/// Signing examples from http://code.google.com/intl/de-DE/apis/maps/documentation/geocoding/index.html
	[TestFixture]
	public class UrlSignerTester
	{
		[Test]
		public static void SignTest()
		{
			string url = "http://maps.google.com/maps/api/geocode/json?address=New+York&sensor=false&client=clientID";
			string key = "vNIXE0xscrmjlyV-12Nj_BvUPaw=";
			string expect = @"http://maps.google.com/maps/api/geocode/json?address=New+York&sensor=false&client=clientID&signature=KrU1TzVQM7Ur0i8i7K3huiw3MsA=";
			Assert.AreEqual(expect, ALBELOR.Net.GoogleAPI.UrlSigner.Sign(url, key));
		}

	}
}
