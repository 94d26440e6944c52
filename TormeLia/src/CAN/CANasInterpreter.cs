/*
 * Turns a CAN identifier and payload into an axis event when the first identifier byte is 1 and
 * the second falls in one of the two listed ranges; any other frame yields null.
 */
using System;

namespace TormeLia.CAN
{
    class CANasInterpreter
    {
        public MidiEvent GetMidiEvent(int deviceId, byte[] canid, byte[] data)
        {
            MidiEvent mevt = null;
            if (canid[0] == 1)
            {
                // MSG-1 Type --> CC Events of Axis and Analog
                if ((canid[1] >= 0x90 && canid[1] <= 0x97) || (canid[1] >= 0x9D && canid[1] <= 0xB6))
                {
                    // Reads the float at payload bytes 4–7 and maps -1..1 onto 0..65534: -1 gives
                    // 0, 0 gives 32767 and 1 gives 65534.
                    float f = BitConverter.ToSingle(data, 4);
                    mevt = new MidiAxisEvent(deviceId, canid[0], canid[1],
                        Convert.ToInt32(f * 32767 + 32767),
                        0, 65535
                    );
                }
            }
            return mevt;
        }
    }
}
