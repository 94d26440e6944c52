/*
 * Holds a list of configuration templates for XML serialization.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TormeLia.WearAndTear
{
	public class WTTemplateDb
	{
		public List<WTConfig> templates { get; set; }
	}
}
