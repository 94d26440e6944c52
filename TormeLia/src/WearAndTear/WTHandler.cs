/*
 * Runs the wear simulation for one configuration on a 100 ms timer. At construction, time since
 * lastUpdate is credited to rules whose valuescript is a plain number. On each tick, every rule's
 * counter advances; when it reaches frequency, the valuescript result is added to the system's
 * wear and the updatescript runs. Consequences are then checked, and the wear is mirrored into the
 * system's L-var. Setting _stop stops the timer after a completed tick.
 */
using System;
using TormeLia.Scripting;
using System.Globalization;
using System.Timers;

namespace TormeLia.WearAndTear
{
	public class WTHandler
	{
		public volatile bool _stop = false;
		private WTConfig currentConfig;
		private Random rnd = new Random();
		private readonly object tickLock = new object();
		private System.Timers.Timer shutdownTimer = new System.Timers.Timer();

		public WTHandler(WTConfig currentConfig)
		{

			this.currentConfig = currentConfig;
			if (currentConfig.lastUpdate > 0)
			{
				TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - currentConfig.lastUpdate);
				// Offline time is counted in 100 ms ticks, so 60 s gives 600.
				long ticks = Convert.ToInt64(ts.TotalMilliseconds / 100.0);
				foreach (WTSystem wtsys in this.currentConfig.systems)
				{
					foreach (WTRule wtRule in wtsys.rules)
					{
						// Only literal numbers qualify; a value with ':' or a space is treated as
						// a script and not credited.
						if (wtRule.valuescript != null
							&& wtRule.valuescript != string.Empty
							&& !wtRule.valuescript.Contains(":")
							&& !wtRule.valuescript.Contains(" "))
						{
							try
							{
								// ticks / frequency is integer division: 600 ticks at frequency
								// 250 gives 2 periods, so a value of 0.5 adds 1.0; a frequency of
								// 0 throws and the rule is skipped.
								double addon = Double.Parse(wtRule.valuescript.Trim(), CultureInfo.InvariantCulture) * (ticks / wtRule.frequency);
								//add to stateOfWear
								wtsys.stateOfWearPercent += addon;
							}
							catch { }
						}
					}
				}
			}
			shutdownTimer = new System.Timers.Timer();
			shutdownTimer.Interval = 100;
			shutdownTimer.Elapsed += ShutdownTimer_Elapsed;
			shutdownTimer.Start();
		}

		private void ShutdownTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// A tick that arrives while the previous one is still running is skipped.
			if (!System.Threading.Monitor.TryEnter(tickLock))
			{
				return;
			}
			try
			{
			if (!currentConfig.disabled && ! currentConfig.halted)
			{
				// Stamped only while running, so the next startup measures from the last active
				// tick.
				currentConfig.lastUpdate = DateTime.Now.Ticks;
				foreach (WTSystem wtsys in currentConfig.systems)
				{
					foreach (WTRule wtRule in wtsys.rules)
					{
						// Counts 100 ms ticks, so a frequency of 10 runs the rule once a second.
						wtRule.ruleCounter++;
						if (wtRule.ruleCounter >= wtRule.frequency)
						{
							wtRule.ruleCounter = 0;
							if (wtRule.valuescript != null)
							{
								// "(L:sysage)" becomes the age in hours with one decimal, for
								// example "1.5" after 90 minutes.
								double addon = ScriptHandler.Instance.GetRemoteScriptDoubleValue(wtRule.valuescript.Replace("(L:sysage)", wtsys.ageInHours.ToString("F1", CultureInfo.InvariantCulture)));
								//add to stateOfWear
								wtsys.stateOfWearPercent += addon;
							}
							if (wtRule.updatescript != null)
							{
								ScriptHandler.Instance.ExecuteRemoteScriptCode(wtRule.updatescript.Replace("(L:sysage)", wtsys.ageInHours.ToString("F1", CultureInfo.InvariantCulture)));
							}
						}
					}
					foreach (WTConsequence consequence in wtsys.consequences)
					{
						if (consequence.thresholdMin <= wtsys.stateOfWearPercent)
						{
							// A rearmed consequence fires at most once until Reset; a continuous
							// one that has already fired runs its script on every tick.
							if (!consequence.fired)
							{
								// Next(n) returns 0..n-1, so the chance grows with wear: at
								// threshold 50 and wear 60, values 51..59 fire, 9 in 60.
								if (rnd.Next(Convert.ToInt32(wtsys.stateOfWearPercent)) > (consequence.thresholdMin))
								{
									//fire once per reset
									consequence.fired = true;
									ScriptHandler.Instance.ExecuteRemoteScriptCode(consequence.script.Replace("(L:sysage)", wtsys.ageInHours.ToString("F1", CultureInfo.InvariantCulture)));
								}
							}
							else if (consequence.continuous)
							{
								//continue to fire
								ScriptHandler.Instance.ExecuteRemoteScriptCode(consequence.script.Replace("(L:sysage)", wtsys.ageInHours.ToString("F1", CultureInfo.InvariantCulture)));
							}
						}
					}
					if (wtsys.lvar != null)
					{
						if (wtsys.lvar.Length > 0)
						{
							// The name is wrapped as "(L:name)" to match cache keys; the entry is
							// updated or created.
							string varFullName = "(L:" + wtsys.lvar + ")";
							LVarValue lVarValue;
							if (SimVarCache.LocalVariables.TryGetValue(varFullName, out lVarValue) == true)
							{
								lVarValue.dVal = wtsys.stateOfWearPercent;
							}
							else
							{
								lVarValue = new LVarValue(wtsys.stateOfWearPercent);
								SimVarCache.LocalVariables.Add(varFullName, lVarValue);
							}
						}
					}
				}
			}
			}
			finally
			{
				System.Threading.Monitor.Exit(tickLock);
			}
			// A tick skipped by TryEnter returns before this point, so the next completed tick
			// stops the timer.
			if (_stop)
			{
				shutdownTimer.Stop();
			}
		}
	}
}
