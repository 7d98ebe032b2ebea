using System;
using ALBELOR.Sys;

namespace ALBELOR.AV
{
    /// <summary>
	/// AdjustMode:
	///  adjust sample volume by the adjust value in the plugin setting
	/// </summary>
	public class AdjustAudio : AudioEffect
	{
        public AdjustTypes _AdjustType; 

		private int _FactorInPercent;

        public AdjustAudio
            (Clip refclip, AdjustTypes adjustType, int factorinpercent)
            : this(0.0, refclip.Length, adjustType, factorinpercent)
        {
            refclip.Add(this);
        }
        public AdjustAudio
            (double start, double length, AdjustTypes adjusttype, int factorinpercent)
            : base(start, length, 1, factorinpercent, factorinpercent)
        {
            _AdjustType = adjusttype;
            _FactorInPercent = factorinpercent;
        }


        protected override unsafe void Execute(long clockInUnits, long lengthInUnits, AVSamples sampleA, AVSamples sampleB, AVSamples sampleC)
        {
            // Percent becomes 8.8 fixed point: 150% gives 384, and a sample of 1000 becomes
            // 1000*384>>8 = 1500. The result is clamped to the short range before the cast.
            // Only the factor is applied; the adjust type is not used here.
            int adjust = (_FactorInPercent << 8) / 100;

            short* a = sampleA.Samples;
            short* c = sampleC.Samples;

            // Interleaved count: frames times channels, e.g. 100 frames of stereo gives 200
            // shorts.
            int n = (int)lengthInUnits * sampleA.ChannelsPerSample;
            while (n-- > 0)
                *c++ = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, *a++ * adjust >> 8));
        }
        /// <summary>
        /// The different types of Audio adjustment
        /// </summary>
        public enum AdjustTypes
        {
            Multiply,
            Normalize,
            Cap
        }

	}
}
