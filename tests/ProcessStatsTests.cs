/*
 * The test class is itself a trace listener. Log adds it to Trace.Listeners, runs the logging
 * calls through Module and collects each line that begins with "Iteration". In finally it removes
 * itself and resets both output rules to 0, so these static settings do not carry into other
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;

public class ProcessStatsTests : TraceListener
{
	List<string> m_lines = new List<string>();

	/// <summary>
	/// Only whole lines are collected through WriteLine; partial writes are ignored.
	/// </summary>
	public override void Write(string message)
	{
	}

	public override void WriteLine(string message)
	{
		if (message.StartsWith("Iteration"))
		{
			m_lines.Add(message);
		}
	}

	List<string> Log(Action logging)
	{
		Trace.Listeners.Add(this);
		try
		{
			logging();
		}
		finally
		{
			Trace.Listeners.Remove(this);
			Module.ForceOutputEveryNIterations = 0;
			Module.ForceOutputOnInterval = 0;
		}
		return m_lines;
	}

	[Fact]
	public void ForcedOutputWritesOneLine()
	{
		List<string> lines = Log(() => Module.LogProcessStatsEx(7, true));

		Assert.Single(lines);
		Assert.StartsWith("Iteration 7:", lines[0]);
		Assert.Contains("working set", lines[0]);
		Assert.Contains("managed heap", lines[0]);
	}

	[Fact]
	public void EveryNthIterationAndEachIntervalWriteALine()
	{
		List<string> lines = Log(() =>
		{
			Module.ForceOutputEveryNIterations = 3;
			// With N = 3, iterations 1 to 7 write lines only at 3 and 6.
			for (int iter = 1; iter <= 7; iter++)
			{
				Module.LogProcessStats(iter);
			}
			Module.ForceOutputEveryNIterations = 0;
			Module.ForceOutputOnInterval = 1;
			// With a one-second interval, call 10 comes less than a second after iteration 6's
			// line and writes nothing; after the 1.1 s sleep, call 11 writes.
			Module.LogProcessStats(10);
			Thread.Sleep(1100);
			Module.LogProcessStats(11);
		});

		Assert.Equal(new[] { "Iteration 3:", "Iteration 6:", "Iteration 11:" }, lines.ConvertAll(line => line.Substring(0, line.IndexOf(':') + 1)));
	}

	[Fact]
	public void NoRuleAndNoForceWritesNothing()
	{
		// Both rules are 0 after Log's reset, and iteration 4 is not forced, so no line is
		// written.
		Assert.Empty(Log(() => Module.LogProcessStats(4)));
	}
}
