/*
 * Base for one addon's config file: it holds the process that must be stopped, the addon name, the
 * file path and editable IP and port, and Write saves them.
 */
namespace TormeLia.PortUpdater
{
    public abstract class AddonConfigFile
    {
        public string processName;
        public string addonName;
        public string source;
        public string ipAddress;
        public string port;
        public string oldUrl;

        public abstract void Write();

        public AddonConfigFile(string processName)
        {
            this.processName = processName;
        }
    }
}
