/*
 * Cuts a script line at its first sleep or split marker, queues the text after the marker as a
 * paused script with a delay, and returns the text before it for immediate use.
 */
using System;
using System.Windows;

namespace TormeLia.Scripting
{
    public partial class ScriptHandlerWorker : Window
    {
        private String ProcessSplit(string localRpn, bool debug)
        {
            // "(SLEEP:" is looked for first, and "(SPLIT:" is used only when no sleep marker
            // exists; both are seven characters long, which the offset of 7 below relies on.
            int spl = localRpn.IndexOf("(SLEEP:");
            if (spl < 0)
            {
                spl = localRpn.IndexOf("(SPLIT:");
            }
            if (spl >= 0)
            {
                int yy = localRpn.IndexOf(")", spl);
                int sleepMs = 100;
                try
                {
                    string sleepTxt = localRpn.Substring(spl + 7, yy - spl - 7);
                    if (sleepTxt.IndexOf("|") > 0)
                    {
                        string[] split = sleepTxt.Split('|');
                        int v1 = int.Parse(split[0]);
                        int v2 = int.Parse(split[1]);
                        // For "A(SLEEP:200|500)B", a delay from 200 to 499 ms is drawn, "B" is
                        // queued and "A" is returned.
                        sleepMs = rnd.Next(v1, v2);
                    }
                    else
                    {
                        sleepMs = int.Parse(sleepTxt);
                    }
                    PausedScript psitem = new PausedScript(PAUSEEXEC.WAIT_FOR, sleepMs, localRpn.Substring(yy + 1).Trim());
                    // An empty remainder queues nothing.
                    if (psitem.code.Length > 0)
                    {
                        psitem.debug = debug;
                        pausedScripts.Add(psitem);
                    }
                }
                catch
                {

                }
                // Reached even when parsing threw, so the prefix is still returned though nothing
                // was queued.
                return localRpn.Substring(0, spl).Trim();
            }
            return localRpn;
        }

    }
}
