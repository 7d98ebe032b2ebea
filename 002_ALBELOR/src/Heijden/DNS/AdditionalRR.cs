/*
 * Adds no members to RR; the constructor just passes br to RR's constructor.
 */
namespace Heijden.DNS
{
	public class AdditionalRR : RR
	{
		public AdditionalRR(RecordReader br) : base(br) { }
	}
}
