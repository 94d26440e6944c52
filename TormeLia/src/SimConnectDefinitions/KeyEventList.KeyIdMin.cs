/*
 * Adds a private static integer, KEY_ID_MIN, set to 65536, to the partial KeyEventList class.
 */
using System.IO.Compression;
using System.Windows;
using System.Speech.Synthesis;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace TormeLia.SimConnectDefinitions
{
    public partial class KeyEventList
    {
        private static int KEY_ID_MIN = 65536;
    }
}
