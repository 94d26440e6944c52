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
            int num = this.content.IndexOf("/webapi");
            // A match at index 0 is ignored as well as no match at all.
            if (num > 0)
            {
                while (num >= 0 && !this.content.Substring(num, 7).Equals("http://"))
                {
                    num--;
                }
                if (num >= 0)
                {
                    num += 7;
                    int num2 = this.content.IndexOf(":", num) + 1;
                    int length = this.content.IndexOf("/", num);
                    if (num2 > 0 && num2 <= length)
                    {
                        this.ipAddress = this.content.Substring(num, num2 - num - 1);
                        this.port = this.content.Substring(num2, length - num2);
                        this.oldUrl = this.ipAddress + ":" + this.port;
                    }
                }
            }
        }

        public override void Write()
        {
            // Every occurrence of the old host:port is replaced, not only the one that was parsed.
            string contents = this.content.Replace(this.oldUrl, this.ipAddress + ":" + this.port);
            File.WriteAllText(this.source, contents);
        }

        public override string ToString()
        {
            return this.addonName + "-> IP: " + this.ipAddress + ", Port: " + this.port;
        }
    }
}
