using TormeLia.SimConnectDefinitions;
using Xunit;

namespace TormeLia.Tests
{
    [Collection("Profile")]
    public class InputTests
    {
        // The event catalogue (Add Button's event tree) holds the virtual events as their own
        // group, flagged, so the clone a button keeps goes to ProcessAaoVirtualEvent.
        [Fact]
        public void VirtualEventsAreAFlaggedGroupOfTheEventCatalogue()
        {
            FlightSimEventGroup group = FlightSimEventList.Instance.groupedEvents.Find(g => g.Label == "Virtual events");

            Assert.NotNull(group);
            Assert.All(group.events, e => Assert.True(e.IsAaoVirtualEvent));
            Assert.True(group.events.Find(e => e.SimulatorEventName == "AAO_BUTTON_LAYER_SET").clone().IsAaoVirtualEvent);
            Assert.Contains(group.events, e => e.SimulatorEventName == "AAO_MOUSE_YOKE_TOGGLE");
        }

        // A device marked for channel priority is matched by channel and event alone, as the
        // processing timer compares it; unmarking restores the device id.
        [Fact]
        public void ChannelPriorityMarkMatchesByChannel()
        {
            Definitions profile = Definitions.Instance;
            GlobalHotkey hk = new GlobalHotkey(true);
            hk.SetMidiEvent(11, 1, 60, MidiEncoderType.CLICK, false, false);

            profile.SetMidiChannelPriority(11, true);
            Assert.Equal(hk.AssignmentId, new MidiEvent(11, 1, 60, 127).ShortEventId());
            profile.SetMidiChannelPriority(11, false);
            Assert.False(profile.MidiChannelPriority(11));
            Assert.Equal(hk.AssignmentId, new MidiEvent(11, 1, 60, 127).EventId());
        }
    }
}
