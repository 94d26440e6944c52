/*
 * A wear-and-tear configuration: a description, a disabled flag, a list of systems and the time of
 * the last simulation tick, stored through XML serialization. Two instances are equal when their
 * guids match, and they sort by description.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TormeLia.WearAndTear
{
	public class WTConfig : IEquatable<WTConfig>, IComparable<WTConfig>
	{
		/// <summary>
		/// A new guid is made for each instance and not serialized, so a loaded or cloned config
		/// never equals its source.
		/// </summary>
		[XmlIgnore]
		public Guid guid = Guid.NewGuid();

		/// <summary>
		/// Runtime only; WTHandler skips ticks while it is set.
		/// </summary>
		[XmlIgnore]
		public bool halted;
		public string description { get; set; }
		public bool disabled { get; set; }
		public List<WTSystem> systems { get; set; }
		/// <summary>
		/// Ticks are stamped by WTHandler on every active tick and used at startup to credit time
		/// that passed offline.
		/// </summary>
		public long lastUpdate { get; set; }
		/// <summary>
		/// The copy takes description, disabled and systems only: lastUpdate keeps its
		/// default, and systems must not be null.
		/// </summary>
		public WTConfig clone()
		{
			WTConfig cln = new WTConfig();
			cln.description = this.description ?? "";
			cln.disabled = this.disabled;
			cln.systems = new List<WTSystem>();
			foreach (WTSystem sys in this.systems)
			{
				cln.systems.Add(sys.clone());
			}
			return cln;
		}

		public void AddSystem(WTSystem sys)
		{
			if (this.systems == null)
			{
				this.systems = new List<WTSystem>();
			}
			// Adding a system restarts its age from now.
			sys.lastResetTs = DateTime.Now.Ticks;
			this.systems.Add(sys);
		}

		public void RemoveSystem(WTSystem sys)
		{
			// Contains and Remove match by guid through Equals.
			if (this.systems != null)
			{
				if (this.systems.Contains(sys))
					this.systems.Remove(sys);
			}
		}

		public override string ToString()
		{
			return this.description;
		}
		#region IEquatable<WTConfig> Members

		public bool Equals(WTConfig other)
		{
			return this.guid.Equals(other.guid);
		}
		public int CompareTo(WTConfig other)
		{
			// Throws if this description is null.
			return this.description.CompareTo(other.description);
		}

		#endregion
	}
}
