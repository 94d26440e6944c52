using System;
using System.IO;

namespace TormeLia.PortUpdater
{
    public class AddonConfigCfgWebAPI : AddonConfigFile
    {
        private string content;

        public AddonConfigCfgWebAPI(string processName, string addonName, string src)
            : base(processName)
        {
            this.addonName = addonName;
            this.source = src;
            this.content = File.ReadAllText(this.source);
            // A result of 0 or -1 (no "/webapi", or "/webapi" at the very start) skips parsing and
            // leaves ipAddress and port null.
            int hostStart = this.content.IndexOf("/webapi");
            if (hostStart > 0)
            {
                // The scan starts on "/webapi", which is itself seven characters, so each
                // Substring(hostStart, 7) stays within the content.
                while (hostStart >= 0 && !this.content.Substring(hostStart, 7).Equals("http://"))
                {
                    hostStart--;
                }
                if (hostStart >= 0)
                {
                    hostStart += 7;
                    int portStart = this.content.IndexOf(":", hostStart) + 1;
                    int hostPortEnd = this.content.IndexOf("/", hostStart);
                    // A colon that only appears after the first slash means the URL has no port,
                    // so nothing is set.
                    if (portStart > 0 && portStart <= hostPortEnd)
                    {
                        this.ipAddress = this.content.Substring(hostStart, portStart - hostStart - 1);
                        this.port = this.content.Substring(portStart, hostPortEnd - portStart);
                        this.oldUrl = this.ipAddress + ":" + this.port;
                    }
                }
            }
        }

        public override void Write()
        {
            string contents = this.content.Replace(this.oldUrl, this.ipAddress + ":" + this.port);
            File.WriteAllText(this.source, contents);
        }

        public override string ToString()
        {
            return this.addonName + "-> IP: " + this.ipAddress + ", Port: " + this.port;
        }
    }
}
