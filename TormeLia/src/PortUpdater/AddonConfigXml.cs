/*
 * Reads the web API address of an addon from an XML config. The text of the first webApiIP and
 * webApiPort elements goes into the shared fields. Write puts the current values back into those
 * same first elements and saves the whole document over the source file.
 */
using System.IO;
using System.Xml;

namespace TormeLia.PortUpdater
{
    public class AddonConfigXml : AddonConfigFile
    {
        private XmlDocument content;

        public AddonConfigXml(string processName, string addonName, string src)
            : base(processName)
        {
            this.addonName = addonName;
            this.source = src;
            string content = File.ReadAllText(this.source);
            this.content = new XmlDocument();
            // With no resolver, Load does not fetch external resources such as DTDs or entities
            // that the file refers to.
            this.content.XmlResolver = null;
            this.content.Load(new StringReader(content));
            // Only the first matching element is read; if the element is missing, the field stays
            // null.
            XmlNodeList elementsByTagName = this.content.GetElementsByTagName("webApiIP");
            if (elementsByTagName != null && elementsByTagName.Count > 0)
            {
                this.ipAddress = elementsByTagName[0].InnerText;
            }
            elementsByTagName = this.content.GetElementsByTagName("webApiPort");
            if (elementsByTagName != null && elementsByTagName.Count > 0)
            {
                this.port = elementsByTagName[0].InnerText;
            }
        }

        public override void Write()
        {
            // Elements are looked up again here rather than stored, using the same first-element
            // rule as the constructor.
            XmlNodeList elementsByTagName = this.content.GetElementsByTagName("webApiIP");
            if (elementsByTagName != null && elementsByTagName.Count > 0)
            {
                elementsByTagName[0].InnerText = this.ipAddress;
            }
            elementsByTagName = this.content.GetElementsByTagName("webApiPort");
            if (elementsByTagName != null && elementsByTagName.Count > 0)
            {
                elementsByTagName[0].InnerText = this.port;
            }
            // FileMode.Create replaces an existing file, so the saved document is the file's whole
            // new content.
            using (FileStream outStream = new FileStream(this.source, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                this.content.Save(outStream);
            }
        }

        public override string ToString()
        {
            return this.addonName + ": http://" + this.ipAddress + ":" + this.port;
        }
    }
}
