/*
 * Turns numeric event ids into literal names through one shared instance, which is created on
 * first access to Instance. Its constructor runs Initialize before the instance is handed out, and
 * GetEventLiteral then looks ids up in evtDefs.
 */
using System.IO.Ports;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using Microsoft.FlightSimulator.SimConnect;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Media.Media3D;
using static TormeLia.SimConnectDefinitions.EventIdList;

namespace TormeLia.SimConnectDefinitions
{
    public partial class EventIdList
    {
        private static EventIdList _instance;


        private int KEY_ID_MIN = 0x00010000;

        private EventIdList()
        {

            Initialize();
        }

        public string GetEventLiteral(int evtId)
        {
            string evtDef;
            // An id with no entry still yields text: for example, 42 returns "#42".
            if (evtDefs.TryGetValue(evtId, out evtDef))
            {
                return evtDef;
            }
            else
            {
                return $"#{evtId}";
            }
        }
        public static EventIdList Instance
        {
            get
            {
                // The first read builds the instance, and later reads return that same object.
                if (_instance == null)
                {
                    _instance = new EventIdList();
                }
                return _instance;
            }
        }
    }
}
