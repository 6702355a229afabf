using System;
using System.Diagnostics;

/// <summary>
/// Writes the process's statistics to the trace: on demand, on every Nth iteration, or when the
/// interval has passed since the last line written.
/// </summary>
internal static class ProcessStatsLogger
{
	public static int ForceOutputEveryNIterations
	{
		set
		{
			m_forceOutputEveryNIterations = value;
		}
		get
		{
			return m_forceOutputEveryNIterations;
		}
	}

	/// <summary>
	/// In seconds; 0 writes no line on an interval.
	/// </summary>
	public static int ForceOutputOnInterval
	{
		set
		{
			m_forceOutputOnInterval = value;
		}
		get
		{
			return m_forceOutputOnInterval;
		}
	}

	public static void LogStats(int iter)
	{
		LogStats(iter, false);
	}

	public static void LogStats(int iter, bool forceOutput)
	{
		bool everyN = m_forceOutputEveryNIterations > 0 && iter % m_forceOutputEveryNIterations == 0;
		bool onInterval = m_forceOutputOnInterval > 0 && (DateTime.Now - m_lastOutput).TotalSeconds >= m_forceOutputOnInterval;

		if (forceOutput || everyN || onInterval)
		{
			Process process = Process.GetCurrentProcess();

			Trace.WriteLine(String.Format("Iteration {0}: working set {1}, private bytes {2}, handle count {3}, managed heap {4}",
				iter, process.WorkingSet64, process.PrivateMemorySize64, process.HandleCount, GC.GetTotalMemory(false)));
			m_lastOutput = DateTime.Now;
		}
	}

	private static int m_forceOutputEveryNIterations;
	private static int m_forceOutputOnInterval;
	private static DateTime m_lastOutput = DateTime.Now;
}
