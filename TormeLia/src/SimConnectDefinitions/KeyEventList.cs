/*
 * Maps key event names to integer ids through one lazily created shared instance, falling back to
 * reading the name itself as a number.
 */
namespace TormeLia.SimConnectDefinitions
{
    public partial class KeyEventList
    {
        private static KeyEventList instance;

        public static KeyEventList Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new KeyEventList();
                }

                return instance;
            }
        }

        /// <summary>
        /// Known names return their table id; otherwise a name like "65" returns 65, and anything
        /// unparsable returns -1.
        /// </summary>
        public int GetKeyEventId(string keyEvt)
        {
            int res;
            if (keyEvents.TryGetValue(keyEvt, out res))
            {
                return res;
            }
            else
            {
                // If no event was found, try to parse the event name as a number
                try
                {
                    return int.Parse(keyEvt);
                }
                catch
                {

                }
            }
            // Reached only when the numeric parse throws.
            return -1;
        }
    }
}
