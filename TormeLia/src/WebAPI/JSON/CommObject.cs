/*
 * Define the data shapes exchanged as JSON, using Newtonsoft.Json. Property names are kept
 * lower-case to match the JSON field names. SimVar and SimStringVar compare equal by variable name
 * alone. The length methods give size figures built from string lengths plus a fixed amount.
 */
namespace TormeLia.WebAPI.JSON {
	using System;
	using Newtonsoft.Json;
	using System.Collections.Generic;


	using System.Xml.Serialization;
	using TormeLia.WearAndTear;
    using static System.Net.Mime.MediaTypeNames;

    public class CommObject {

		public string deviceId { get; set; }
		public List<Axis> axis { get; set; }
		public List<Button> buttons { get; set; }
		public List<Trigger> triggers { get; set; }
		

		
		public List<SimVar> getvars { get; set; }
		public List<SimVar> setvars { get; set; }
		
		public List<SimVar> pulllvars { get; set; }


		public List<SimStringVar> getstringvars { get; set; }
		public List<SimStringVar> setstringvars { get; set; }

		public List<SimStringVar> pullstringlvars { get; set; }

		
		public List<Script> scripts { get; set; }

		public List<SimVar> releasevars { get; set; }


		public List<ExternalFile> files { get; set; }

		public List<string> commands { get; set; }
	}

    /// <summary>
    /// Carries plain lists of variable names and event names.
    /// </summary>
    public class LvarDefCommObj
    {
        public List<string> lvars { get; set; }
        public List<string> events { get; set; }
    }

    public class ExternalFile {
		public string fname { get; set; }
		public string lvar { get; set; }
		public string content { get; set; }

		public string base64 { get; set; }
		public string isvirtual { get; set; }

		public string part { get; set; }
		public string of { get; set; }

	}

	
	public class Script {
		public string code;

		/// <summary>
		/// Code length plus a fixed 10, so a 5-character script gives 15; a null code throws.
		/// </summary>
		public int length() {
			return this.code.Length + 10;
		}

	}


	public class SimStringVar : IEquatable<SimStringVar>
	{
		public string var {
			get;
			set;
		}

		public string value {
			get;
			set;
		}

		public string clr { get; set; }

		
		/// <summary>
		/// Name length plus value length plus 24; for example, name "abc" and value "xy" give 3 + 2
		/// + 24 = 29.
		/// </summary>
		public int length() {
			return this.var.Length + this.value.ToString().Length+24;
		}


		/// <summary>
		/// Only the variable name is compared, using ordinal string equality, so two entries with
		/// different values are equal. List.Contains and Remove use this through IEquatable.
		/// </summary>
		public bool Equals(SimStringVar other){
			return this.var.Equals(other.var);
		}

	}

	public class SimVar : IEquatable<SimVar>
	{
		public string var {
			get;
			set;
		}

		public double value {
			get;
			set;
		}

		public string clr { get; set; }
		public int length() {
			// The value is formatted with the current culture, so its length can vary. For
			// example, name "abcde" and value 1.5 ("1.5") give 5 + 3 + 24 = 32.
			return this.var.Length + this.value.ToString().Length+24;
		}


		/// <summary>
		/// Equality by name only, which lets LVarCommObject.AddVar reject a second entry for the
		/// same variable.
		/// </summary>
		public bool Equals(SimVar other){
			return this.var.Equals(other.var);
		}

	}

	public class Trigger {
		public string evt {
			get; set;
		}

		public double value {
			get; set;
		}
	}
}
