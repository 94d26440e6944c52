/*
 * Pairs an integer index with a device path string in two plain settable properties, with no logic
 * of their own.
 */
using System.Collections.Concurrent;
using HidLibrary;

namespace TormeLia.CAN
{
    public class CANDevice
    {
        public int index
        {
            get;
            set;
        }
        public string devicePath
        {
            get;
            set;
        }
    }    
}
