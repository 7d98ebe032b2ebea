/*
 * Adds no members to RR; the constructor just passes br to RR's constructor.
 */
namespace Heijden.DNS
{
	public class AnswerRR : RR
	{
		public AnswerRR(RecordReader br) : base(br) { }
	}
}
