/*
 * Both classes read an add-on's config file, parse the host of an http URL (the second class also
 * its port) into the base fields, and keep the whole text. Callers then change ipAddress or port
 * and call Write. Write replaces the remembered old text in the snapshot taken at construction and
 * writes it back, which overwrites any later edits to the file.
 */
using System;

namespace TormeLia.PortUpdater
{
    public class MsfsAddonConfigCfgWebAPI : AddonConfigFile
    {
        private String content;

        public MsfsAddonConfigCfgWebAPI(String processName, String addonName, String src ) : base(processName)
        {
            this.addonName = addonName;
            source = src;
            content = System.IO.File.ReadAllText(source);
            int idx = content.IndexOf("http://");
            // A match at index 0 is a valid match.
            if (idx >= 0)
            {
                // Get IP Address
                idx += "http://".Length;
                // The host ends at the next colon; with no colon the address stays unparsed.
                int nextIdx = content.IndexOf(":", idx)+1;
                if (nextIdx > 0)
                {
                    ipAddress = content.Substring(idx, nextIdx-idx-1);
                }

                // Get port
                port = null;
                oldUrl = ipAddress;
            }
        }

        public override void Write()
        {
            // Replace changes every occurrence of oldUrl anywhere in the file, and here oldUrl is
            // only the host text.
            String oldContent = content.Replace(oldUrl, ipAddress);
            System.IO.File.WriteAllText(source, oldContent);
        }

        public override string ToString()
        {
            return addonName + "-> IP: " + ipAddress;
        }
    }

    public class AddonConfigCfgWebFIPs : AddonConfigFile
    {
        private String content;

        public AddonConfigCfgWebFIPs(String processName, String addonName, String src) : base(processName)
        {
            this.addonName = addonName;
            source = src;
            content = System.IO.File.ReadAllText(source);
            int idx = content.IndexOf("/webfips");
            if (idx > 0)
            {
                // Get IP Address
                while(idx>=0)
                {
                    if (content.Substring(idx, 7).Equals("http://"))
                    {
                        break;
                    }
                    idx--;
                }
                if (idx >= 0)
                {
                    idx += "http://".Length;
                    int nextIdx = content.IndexOf(":", idx) + 1;
                    int nextNextIdx = content.IndexOf("/", nextIdx);
                    ipAddress = content.Substring(idx, nextIdx - idx - 1);
                    port = content.Substring(nextIdx, nextNextIdx - nextIdx);
                    oldUrl = ipAddress+":"+port;
                }
            }
        }

        public override void Write()
        {
            String oldContent = content.Replace(oldUrl, ipAddress +":"+port);
            System.IO.File.WriteAllText(source, oldContent);
        }

        public override string ToString()
        {
            return addonName + "-> IP: " + ipAddress + ", Port: " + port;
        }
    }
}
