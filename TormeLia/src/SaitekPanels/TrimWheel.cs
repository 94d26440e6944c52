using HidLibrary;
using System.Collections.Generic;
using System.Linq;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Drives one trim wheel. It has no display: each input report carries the wheel position as
    /// a one-byte counter in data[0], and every step since the previous report becomes one trim
    /// event, or one MIDI encoder message when the config is in controller mode.
    /// </summary>
    class TrimWheel : SaitekPanel
    {
        /// <summary>
        /// Note numbers of the two directions in controller mode.
        /// </summary>
        enum TWSteps : int
        {
            TRIM_UP = 1,
            TRIM_DOWN = 2
        };

        private SaitekEvent[] defaultEvents = new SaitekEvent[]
        {
            new SaitekEvent(SAITEK_EVENTS.TRIMWHEEL_UP,   new SaitekFlightSimEvent("TrimWheel","ELEV_TRIM_UP","Increment elevator trim up",0,1)),
            new SaitekEvent(SAITEK_EVENTS.TRIMWHEEL_DOWN, new SaitekFlightSimEvent("TrimWheel","ELEV_TRIM_DN","Increments elevator trim down",0,1)),
        };

        /// <summary>
        /// Wheel position of the previous report, -1 until the first report, which only sets it.
        /// (OnReport clears firstInput before ProcessInput runs, so that flag cannot tell.)
        /// </summary>
        int lastPosition = -1;

        public TrimWheel(HidDevice device, bool hasDisplay, bool hasInput) : base(device, hasDisplay, hasInput)
        {
            firstInput = true;
        }

        protected override void Revive()
        {
            firstInput = true;
            lastPosition = -1;
        }

        protected override void ProcessInput(byte[] data)
        {
            if (data == null || data.Length < 1)
                return;

            int position = data[0];
            if (lastPosition < 0)
            {
                // The first report tells where the wheel stands, it is no movement.
                lastPosition = position;
                return;
            }

            // The counter wraps at 256, so the step count is taken as the shortest way round:
            // 255 to 2 is 3 steps up, 2 to 255 is 3 steps down.
            int steps = (sbyte)(byte)(position - lastPosition);
            lastPosition = position;

            for (int i = 0; i < System.Math.Abs(steps); i++)
            {
                if (steps > 0)
                {
                    if (myConfig.ControllerMode)
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)TWSteps.TRIM_UP, 63, MidiEncoderType.TURN_LEFT));
                    else
                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.TRIMWHEEL_UP));
                }
                else
                {
                    if (myConfig.ControllerMode)
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)TWSteps.TRIM_DOWN, 65, MidiEncoderType.TURN_RIGHT));
                    else
                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.TRIMWHEEL_DOWN));
                }
            }
        }

        // No display on this device.
        protected override void SetDisplayBuffer() { }
        protected override void ClearDisplay() { }
        protected override void TurnOffDisplay() { }
        protected override void ShutDown() { }

        public override List<SaitekEvent> GetDefaultAssignments()
        {
            return defaultEvents.ToList();
        }

        public override List<SaitekVariable> GetAvailableVariables()
        {
            return new List<SaitekVariable>();
        }
    }
}
