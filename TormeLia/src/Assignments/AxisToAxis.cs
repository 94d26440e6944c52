/*
 * Pairs a joystick state property name with a simulator axis, stored through XML serialization.
 */
using TormeLia.SimConnectDefinitions;
using System.Xml.Serialization;

namespace TormeLia.Assignments
{
    public class AxisToAxis
    {
		public string joystickStateProperty;
		public FlightSimAxis assignedAxis;
		/// <summary>
		/// These runtime-only fields are left out of the XML output.
		/// </summary>
		[XmlIgnore]
        public int CurrentValue;
        [XmlIgnore]
        public JoystickAxisControl myControl;

		public AxisToAxis() { }

		public AxisToAxis(string joystickStateProperty, FlightSimAxis assignAxis)
		{
			this.joystickStateProperty = joystickStateProperty;
			this.assignedAxis = assignAxis;
		}
    }
}
