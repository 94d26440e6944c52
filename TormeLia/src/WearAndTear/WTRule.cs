/*
 * One wear rule: a value script whose result adds to wear, an update script, and a frequency in
 * handler ticks. Equality is by a per-instance guid.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TormeLia.WearAndTear
{
	public class WTRule : IEquatable<WTRule>
	{
		[XmlIgnore]
		public Guid guid = Guid.NewGuid();

		[XmlIgnore]
		public int ruleCounter = 0;


		public string description { get; set; }
		public string valuescript { get; set; }
		public string updatescript { get; set; }
		public int frequency { get; set; }
		public WTRule clone()
		{
			// Null scripts become "", and WTHandler checks only for null, so a clone passes empty
			// strings to ScriptHandler.
			WTRule cln = new WTRule()
			{
				description = this.description ?? "",
				valuescript = this.valuescript ?? "",
				updatescript = this.updatescript ?? ""
			};
			cln.frequency = this.frequency;
			return cln;
		}

		#region IEquatable<WTRule> Members

		public bool Equals(WTRule other)
		{
			return this.guid.Equals(other.guid);
		}
		#endregion
	}
}
