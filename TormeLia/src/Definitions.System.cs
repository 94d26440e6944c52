/*
 * Manages the simulator's files and processes outside the program, plus a scan for XInput pads.
 * SimulatorConfigFolders is the shared starting point: it finds every folder holding a
 * UserCfg.opt, and the other members work from its list. The packages path is read from the first
 * such file, the store install winning. Autostart and the L-var hook are entries in exe.xml and
 * dll.xml kept up by AddAddon and RemoveAddon. Content.xml is edited for package activation.
 * InitXInputCheck fills a set of vendor/product keys once, which IsXInputDevice then looks up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace TormeLia
{
    /// <summary>
    /// What the profile does outside the program: the simulator's folders and its add-on lists
    /// (exe.xml starts the program with the simulator, dll.xml loads the L-var hook), starting the
    /// simulator, and the XInput device check.
    /// </summary>
    public partial class Definitions
    {
        /// <summary>
        /// Looked for in loadedDir; AddToDllXml gives false when the file is not there.
        /// </summary>
        private const string lvarHookDll = "TormeLiaLVarHook.dll";
        /// <summary>
        /// Shell launch target for the store install; it only works through the shell, hence
        /// UseShellExecute in StartSimulator.
        /// </summary>
        private const string simulatorStoreApp = @"shell:AppsFolder\Microsoft.FlightSimulator_8wekyb3d8bbwe!App";
        private const string simulatorSteamApp = "steam://rungameid/1250410";

        /// <summary>
        /// Keys are eight uppercase hex digits, vendor then product. Filled by InitXInputCheck and
        /// empty until it runs.
        /// </summary>
        private readonly HashSet<string> xInputDevices = new HashSet<string>();

        #region Simulator folders
        /// <summary>
        /// Folders holding the simulator's UserCfg.opt, exe.xml and dll.xml: the boxed version under
        /// roaming application data, the store version under its package's LocalCache.
        /// </summary>
        private static List<string> SimulatorConfigFolders()
        {
            // The roaming folder, when present, comes first, then the package folders in the order
            // GetDirectories returns them.
            List<string> folders = new List<string>();
            try
            {
                // A folder only counts when a UserCfg.opt sits in it, so empty leftover folders
                // are not taken for an install.
                string roaming = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft Flight Simulator");
                if (File.Exists(Path.Combine(roaming, "UserCfg.opt")))
                    folders.Add(roaming);
                DirectoryInfo packages = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages"));
                if (packages.Exists)
                {
                    // Several matching package folders each add their LocalCache, so the list can
                    // hold more than one store entry.
                    foreach (DirectoryInfo d in packages.GetDirectories("Microsoft.FlightSimulator_*"))
                    {
                        string cache = Path.Combine(d.FullName, "LocalCache");
                        if (File.Exists(Path.Combine(cache, "UserCfg.opt")))
                            folders.Add(cache);
                    }
                }
            }
            catch { }
            // Any exception ends the search and keeps what was found so far; with no install the
            // list is empty rather than an error.
            return folders;
        }

        /// <summary>InstalledPackagesPath of the simulator's UserCfg.opt (the store version's wins), null if not found.</summary>
        private static string ReadPackagesPath()
        {
            // OrderBy on a bool puts false before true, so folders whose path contains the package
            // name sort first. The store install's file is read before the roaming one.
            foreach (string folder in SimulatorConfigFolders().OrderBy(f => !f.Contains("Microsoft.FlightSimulator_")))
            {
                try
                {
                    foreach (string line in File.ReadAllLines(Path.Combine(folder, "UserCfg.opt")))
                    {
                        // The key must be followed by a space. A line such as
                        // InstalledPackagesPath "D:\Sim\Packages" gives D:\Sim\Packages once the
                        // quotes are stripped and it is trimmed.
                        if (line.Trim().StartsWith("InstalledPackagesPath "))
                            return line.Trim().Substring("InstalledPackagesPath ".Length).Replace("\"", "").Trim();
                    }
                }
                catch { }
            }
            // Reached when no folder exists, no file can be read, or no line carries the key; an
            // unreadable file only skips to the next folder.
            return null;
        }
        #endregion

        #region Simulator start, autostart, hook
        public void StartSimulator()
        {
            // Does nothing when a process with the simulator's name already runs, so calling it
            // again is harmless.
            if (isProcessRunning(processName))
                return;
            // The store launch is chosen when any store folder exists, even if a roaming install
            // is also present; otherwise the Steam URL is used.
            bool storeVersion = SimulatorConfigFolders().Exists(f => f.Contains("Microsoft.FlightSimulator_"));
            StartupLog("Starting the simulator");
            // UseShellExecute is needed because both targets are shell URIs rather than
            // executables; without it Process.Start cannot resolve them.
            Process.Start(new ProcessStartInfo(storeVersion ? simulatorStoreApp : simulatorSteamApp) { UseShellExecute = true });
        }

        /// <summary>Adds the program to the simulator's exe.xml, so the simulator starts it; throws when there is no simulator.</summary>
        public void EnableAutostart()
        {
            // Adds an entry to every install found, so a machine with both installs autostarts
            // from either.
            List<string> folders = SimulatorConfigFolders();
            if (folders.Count == 0)
                throw new DirectoryNotFoundException("No simulator configuration found");
            // The entry assembly's location is the running executable. When there is none, the
            // path is built from loadedDir with the executable name given here.
            string exe = Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().Location : Path.Combine(loadedDir, "WelbeVia.exe");
            foreach (string folder in folders)
                AddAddon(Path.Combine(folder, "exe.xml"), "SimBase.Document", "Launch.Addon", exe, "TormeLia");
        }

        /// <summary>
        /// Removes the entry from exe.xml by its name, so whatever path it was added with goes.
        /// With no install found it does nothing.
        /// </summary>
        public void DisableAutostart()
        {
            foreach (string folder in SimulatorConfigFolders())
                RemoveAddon(Path.Combine(folder, "exe.xml"), "TormeLia");
        }

        /// <summary>
        /// Makes sure the simulator's dll.xml loads the L-var hook shipped with the program;
        /// true when it does.
        /// </summary>
        public bool AddToDllXml()
        {
            // The hook is registered by its full path in the program folder, so moving the program
            // makes AddAddon swap the entry for the new path.
            string hook = Path.Combine(loadedDir, lvarHookDll);
            if (!File.Exists(hook))
                return false;
            // True once any folder's dll.xml was written or already held the hook. It stays false
            // when there is no install or every folder failed.
            bool added = false;
            foreach (string folder in SimulatorConfigFolders())
            {
                try
                {
                    // A failure in one folder is logged and the loop goes on; unlike
                    // EnableAutostart, nothing is thrown to the caller.
                    AddAddon(Path.Combine(folder, "dll.xml"), "SimBase.Document", "Launch.Addon", hook, "TormeLia LVar Hook");
                    added = true;
                }
                catch (Exception ex)
                {
                    logIt("dll.xml not updated: " + ex.Message);
                }
            }
            return added;
        }

        /// <summary>
        /// Ensures one element with this path exists under the root, creating the file with a
        /// minimal launch document when it is absent.
        /// </summary>
        private static void AddAddon(string file, string root, string element, string path, string name)
        {
            XDocument doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement(root,
                new XAttribute("Type", "Launch"), new XAttribute("version", "1,0"),
                new XElement("Descr", "Launch"), new XElement("Filename", Path.GetFileName(file)), new XElement("Disabled", "False")));
            // Paths compare without case. An entry already pointing here leaves the file
            // untouched, even if its Name or Disabled value differs.
            bool present = doc.Root.Elements(element).Any(e => string.Equals((string)e.Element("Path"), path, StringComparison.OrdinalIgnoreCase));
            if (present)
                return;
            // An entry with the same name but another path is dropped first, so a moved program or
            // hook replaces its old entry instead of adding a second one.
            doc.Root.Elements(element).Where(e => (string)e.Element("Name") == name).Remove();
            doc.Root.Add(new XElement(element,
                new XElement("Name", name),
                new XElement("Disabled", "False"),
                new XElement("Path", path)));
            doc.Save(file);
        }

        /// <summary>
        /// A missing file is left missing rather than created empty.
        /// </summary>
        private static void RemoveAddon(string file, string name)
        {
            if (!File.Exists(file))
                return;
            XDocument doc = XDocument.Load(file);
            // Matches any direct child of the root by its Name element, whatever the element is
            // called.
            doc.Root.Elements().Where(e => (string)e.Element("Name") == name).Remove();
            doc.Save(file);
        }

        /// <summary>
        /// Sets the active attribute of a package in the simulator's Content.xml, beside the UserCfg.opt
        /// MsfsPackagesPath is read from; a package without its element gets one.
        /// </summary>
        public static void SetPackageActive(string package, bool active)
        {
            // First throws InvalidOperationException when no config folder is found. The store
            // folder is preferred, the same order ReadPackagesPath uses.
            string file = Path.Combine(SimulatorConfigFolders().OrderBy(f => !f.Contains("Microsoft.FlightSimulator_")).First(), "Content.xml");
            XDocument doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("Content"));
            // Matched on the name attribute; other attributes of an existing element are kept, and
            // only active is set.
            XElement p = doc.Root.Elements("Package").FirstOrDefault(e => (string)e.Attribute("name") == package);
            if (p == null)
                doc.Root.Add(p = new XElement("Package", new XAttribute("name", package)));
            // The value is written as lowercase text, not the .NET bool text "True"/"False".
            p.SetAttributeValue("active", active ? "true" : "false");
            doc.Save(file);
        }
        #endregion

        #region XInput
        /// <summary>
        /// Collects vendor and product ids of the XInput game pads present: their device ids carry "IG_".
        /// </summary>
        public void InitXInputCheck()
        {
            // Cleared first, so each call reflects the devices present now rather than adding to
            // an earlier scan.
            xInputDevices.Clear();
            try
            {
                // VID and PID are each four hex digits. For example, ...VID_1234&PID_ABCD&IG_00...
                // gives the key 1234ABCD.
                Regex vidPid = new Regex(@"VID_([0-9A-F]{4}).*PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                // In WQL's LIKE, _ matches any one character, so [_] is needed to match a literal
                // underscore after IG.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_PNPEntity WHERE DeviceID LIKE '%IG[_]%'"))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        // Device ids without both VID_ and PID_ are skipped; a null id becomes an
                        // empty string and fails the match.
                        Match m = vidPid.Match(device["DeviceID"] as string ?? "");
                        if (m.Success)
                            xInputDevices.Add((m.Groups[1].Value + m.Groups[2].Value).ToUpper());
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed query only logs. The set keeps what was added before the failure, so
                // later checks answer false for devices not collected.
                logIt("XInput device check failed: " + ex.Message);
            }
        }

        public bool IsXInputDevice(ushort vendorId, ushort productId)
        {
            // X4 pads to four uppercase hex digits, matching the keys' form. Vendor 0x12 and
            // product 0xAB give 001200AB.
            return xInputDevices.Contains(vendorId.ToString("X4") + productId.ToString("X4"));
        }
        #endregion
    }
}
