/*
 * Adds no members to RR; the constructor just passes br to RR's constructor.
 */
namespace Heijden.DNS
{
	public class AuthorityRR : RR
	{
		public AuthorityRR(RecordReader br) : base(br) { }
	}
}
