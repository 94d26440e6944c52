/*
 * Holds constants for global hotkeys: modifier flags and repeat flags that match the values
 * Windows RegisterHotKey takes, the WM_HOTKEY message id, and two marker strings.
 */
using Microsoft.CognitiveServices.Speech.Audio;
using Microsoft.CognitiveServices.Speech;
using Microsoft.Win32;
using Newtonsoft.Json;
using NAudio.Midi;
using System.Management;
using System.Runtime.CompilerServices;
using System.Speech.Synthesis;
using System.Timers;
using System.Windows;
using System.Xml.Serialization;
using TormeLia.SimConnectDefinitions;
using System.Windows.Forms;

namespace TormeLia
{
    public static class HotkeyConstants
    {
        /// <summary>
        /// Modifiers are bit flags combined with OR, e.g. CTRL | SHIFT = 6.
        /// </summary>
        public const int NOMOD = 0;
        public const int ALT = 1; // 0x0001;
        public const int CTRL = 2;// 0x0002;
        public const int SHIFT = 4; //0x0004;
        public const int WIN = 8;// 0x0008;
        public const int REPEAT = 0;
        public const int NOREPEAT = 0x4000;

        // http://windowssdk.msdn.microsoft.com/en-US/library/ms646279%28v=vs.85%29.aspx
        public const int WM_HOTKEY_MSG_ID = 0x0312;
        /// <summary>
        /// Display markers for true and false; being static fields rather than constants, they can
        /// be reassigned.
        /// </summary>
        public static string TRUE = "X";
        public static string FALSE = "-";

    }
}
