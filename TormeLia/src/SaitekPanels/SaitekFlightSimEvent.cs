using System;
using System.Xml.Serialization;
using TormeLia.SimConnectDefinitions;

namespace TormeLia.SaitekPanels {
  /// <summary>
  /// represents a Saitek FlightSimEvent object, which can be attached to a led button in the saitek panel
  /// setup page.
  /// </summary>
  public class SaitekFlightSimEvent : IComparable<SaitekFlightSimEvent> {
    
    public String Group;

    /// <summary>
    /// the label given to the event by the user
    /// </summary>
    public String Label;

    /// <summary>
    /// the internal simulator name
    /// </summary>
    public String SimulatorEventName;

    public long MinValue;
    public long MaxValue;

    /// <summary>
    /// the value to be sent with the event.
    /// </summary>
    public long ValueToSet;

    /// <summary>
    /// Not written to XML, so an event loaded from a saved setup has this at its default value
    /// until it is set again.
    /// </summary>
    [XmlIgnore]
    public PanelHandler.EVENTS attachedEvent;

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to rebuild saved events.
    /// </summary>
    public SaitekFlightSimEvent() {

    }

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="simulatorEventName">the internal Microsoft fightsim event name</param>
    /// <param name="label">the user friendly name of the event.</param>
    public SaitekFlightSimEvent(String group, String simulatorEventName, String label, int minValue, int maxValue) {
      Label = label;
      Group = @group;
      SimulatorEventName = simulatorEventName;
      MinValue = minValue;
      MaxValue = maxValue;
      ValueToSet = 0;
    }

    /// <summary>
    /// MinValue and MaxValue stay 0 with this overload.
    /// </summary>
    public SaitekFlightSimEvent(String group, String simulatorEventName, String label) {
      Label = label;
      Group = group;
      SimulatorEventName = simulatorEventName;
      ValueToSet = 0;
    }

    public SaitekFlightSimEvent clone() {
      SaitekFlightSimEvent newEvent = new SaitekFlightSimEvent();
      newEvent.Label = this.Label;
      newEvent.SimulatorEventName = this.SimulatorEventName;
      newEvent.ValueToSet = this.ValueToSet;
      newEvent.MinValue = this.MinValue;
      newEvent.MaxValue = this.MaxValue;
      return newEvent;
    }

    public static SaitekFlightSimEvent cloneFrom(FlightSimEvent evt) {
      SaitekFlightSimEvent newEvent = new SaitekFlightSimEvent();
      // The general event's Description becomes the user label.
      newEvent.Label = evt.Description;
      newEvent.SimulatorEventName = evt.SimulatorEventName;
      newEvent.ValueToSet = evt.ValueToSet;
      newEvent.MinValue = evt.MinValue;
      newEvent.MaxValue = evt.MaxValue;
      return newEvent;
    }

    public int CompareTo(SaitekFlightSimEvent other) {
      // Culture-sensitive string comparison. It throws NullReferenceException when this event's
      // SimulatorEventName is null or when other is null.
      return this.SimulatorEventName.CompareTo(other.SimulatorEventName);
    }

    /// <summary>
    /// Shows the simulator name, not the user label.
    /// </summary>
    [XmlIgnore]
    public string DisplayString { get { return SimulatorEventName; } }
  }
}
