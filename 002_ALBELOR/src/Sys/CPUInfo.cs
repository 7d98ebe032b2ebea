using System;
using System.Diagnostics;
using System.Threading;

namespace ALBELOR.Sys
{
	public class CPUInfo
	{
		/// <summary>
		/// Counters are created lazily and shared across threads without locking.
		/// </summary>
		private static PerformanceCounter _CpuCounter;
		private static PerformanceCounter _IdleCounter;
		public static float GetCPUUsagePercent() => GetCPUUsagePercent(TimeSpan.FromSeconds(5));
		public static float GetIdleValue(TimeSpan timeSpan)
		{
			bool freshCounter = _IdleCounter == null;
			if (freshCounter) _IdleCounter = new PerformanceCounter("Processor", "% Idle Time", "_Total");
			float val1, val2;
			val1 = _IdleCounter.NextValue();
			Thread.Sleep(timeSpan);
			val2 = _IdleCounter.NextValue();
			System.Diagnostics.Trace.WriteLine($"idle val1:{val1} val2:{val2}");
			// Returns the lower of the two idle readings, which is the busier moment.
			// A newly created counter's first reading carries no rate, so only the second is used then.
			if (freshCounter) return val2;
			return val1< val2? val1:val2;

		}
		public static float GetCPUUsagePercent(TimeSpan timeSpan)
		{
			if (_CpuCounter == null) _CpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");


			var firstValue = _CpuCounter.NextSample();

			//Note: this will cause the thread to be suspended for the time period
			Thread.Sleep(timeSpan);

			// The counter's first sample carries no rate on its own; Calculate needs two raw
			// samples spaced apart, so the sleep between them sets the averaging window.
			var secondValue = _CpuCounter.NextSample();

			var cpUsage = CounterSample.Calculate(firstValue, secondValue);

			return cpUsage;
		}
	}
}
