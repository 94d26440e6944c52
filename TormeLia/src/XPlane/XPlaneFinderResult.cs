/*
 * Gathers the events and variables found by the scanners. It rejects names that start with '/',
 * contain '.', or begin with a digit, and skips entries the list already contains according to the
 * type's equality.
 */
using System;
using System.Collections.Generic;
using TormeLia.SimConnectDefinitions;

namespace TormeLia.XPlane
{
	public class XPlaneFinderResult
	{
		public List<FlightSimEvent> events = new List<FlightSimEvent>();
		public List<FlightSimVariable> vars = new List<FlightSimVariable>();

		public void AddEvent(FlightSimEvent evt)
		{
			// For example, "/sim/a", "a.b" and "1abc" are all dropped, while "sim/a/b" passes.
			if (evt.SimulatorEventName.StartsWith("/") || evt.SimulatorEventName.Contains(".") || startsNumeric(evt.SimulatorEventName))
				return;
                        if (!events.Contains(evt))
				events.Add(evt);
		}

		public void AddVariable(FlightSimVariable var)
		{
			if (var.SimulatorVariableName.StartsWith("/") || var.SimulatorVariableName.Contains(".") || startsNumeric(var.SimulatorVariableName))
				return;
            if (!vars.Contains(var))
				vars.Add(var);
		}

		/// <summary>
		/// Only ASCII digits count. Null or empty input returns false.
		/// </summary>
		private bool startsNumeric(string check)
		{
			if (check != null && check.Length > 0)
			{
				switch (check[0])
				{
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						return true;
				}
			}
			return false;
		}

	}
}
