/*
 * One tracked system: its rules, consequences, wear percent, last reset time and an optional L-var
 * name. Its age in hours is derived from lastResetTs. Reset zeroes the wear, rearms the
 * consequences and zeroes the L-var if it is cached.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TormeLia.WearAndTear
{
	public class WTSystem : IEquatable<WTSystem>
	{
		[XmlIgnore]
		public Guid guid = Guid.NewGuid();

		public string description { get; set; }
		public List<WTRule> rules { get; set; }
		public double stateOfWearPercent { get; set; }
		public long lastResetTs { get; set; }
		public string lvar { get; set; }
		public List<WTConsequence> consequences { get; set; }

		[XmlIgnore]
		public double ageInHours
		{
			get
			{
				// The getter writes: on the first read of an unset time, the age starts at zero.
				if (lastResetTs == 0)
					lastResetTs = DateTime.Now.Ticks;
				TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - lastResetTs);
				// A reset 90 minutes ago gives 1.5.
				return ts.TotalHours;
			}
		}
		public void Reset()
		{
			lastResetTs = DateTime.Now.Ticks;
			stateOfWearPercent = 0;
			if (consequences != null)
			{
				foreach (WTConsequence conseq in consequences)
				{
					// Clearing fired lets each consequence fire again.
					conseq.fired = false;
				}
			}
			//also reset lvar if any
			if (this.lvar != null)
			{
				if (this.lvar.Length > 0)
				{
					string varFullName = "(L:" + this.lvar + ")";
					LVarValue lVarValue;
					// An L-var that is not cached is not created here; WTHandler adds it on its
					// next tick.
					if (SimVarCache.LocalVariables.TryGetValue(varFullName, out lVarValue) == true)
					{
						lVarValue.dVal = 0.0;
					}
				}
			}
		}
		/// <summary>
		/// The clone starts with zero wear and an age of zero; rules and consequences must not be
		/// null.
		/// </summary>
		public WTSystem clone()
		{
			WTSystem cln = new WTSystem();
			cln.description = this.description ?? "";
			cln.lvar = this.lvar ?? "";
			cln.rules = new List<WTRule>();
			cln.lastResetTs = DateTime.Now.Ticks;
			foreach (WTRule rule in this.rules)
			{
				cln.rules.Add(rule.clone());
			}
			cln.consequences = new List<WTConsequence>();
			foreach (WTConsequence consequence in this.consequences)
			{
				cln.consequences.Add(consequence.clone());
			}
			return cln;
		}
		#region IEquatable<WTSystem> Members

		public bool Equals(WTSystem other)
		{
			return this.guid.Equals(other.guid);
		}
		#endregion

	}
}
