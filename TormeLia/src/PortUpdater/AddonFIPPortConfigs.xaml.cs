/*
 * Shows a WPF window that lists addon folders named like "*lorbysi*" under the simulator's
 * Community folder. Each list item is tagged with the config-file object parsed from that folder's
 * first .js file. The buttons change the IP or port of checked items in memory only, and Save
 * first stores the port in Definitions.Instance and then writes every checked item. A one-second
 * timer unchecks and disables items whose process is running, so Save skips them. SetIpLabel runs
 * after most edits to refresh the address label and colour items whose port differs from the box.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TormeLia.PortUpdater
{
    /// <summary>
    /// Interaction logic for AddonFIPPortConfigs.xaml
    /// </summary>
    public partial class AddonFIPPortConfigs : Window
    {
        /// <summary>
        /// Set by SetIpLabel; while it is null, the three update buttons change nothing.
        /// </summary>
        private string localIP;
        /// <summary>
        /// This is the list bound to tvItems; each item's Tag holds its AddonConfigFile.
        /// </summary>
        private List<CheckableItem> treeContent = new List<CheckableItem>();
        private System.Windows.Threading.DispatcherTimer procTime;

        public AddonFIPPortConfigs()
        {
            InitializeComponent();
            this.Loaded += AddonPortConfigs_Loaded;
            this.Closing += AddonPortConfigs_Closing;
            this.procTime = new System.Windows.Threading.DispatcherTimer();
            this.procTime.Interval = new TimeSpan(0, 0, 0, 1);
            this.procTime.Tick += this.procTime_Tick;
        }

        /// <summary>
        /// Stopping the timer keeps Tick from running on items after the window closes.
        /// </summary>
        private void AddonPortConfigs_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.procTime.Stop();
        }

        /// <summary>
        /// When the process stops, the item is re-enabled but stays unchecked, so the user must
        /// check it again before saving.
        /// </summary>
        private void procTime_Tick(object sender, EventArgs e)
        {
            foreach (CheckableItem checkableItem in this.treeContent)
            {
                AddonConfigFile tag = (AddonConfigFile)checkableItem.Tag;
                if (Definitions.isProcessRunning(tag.processName))
                {
                    checkableItem.IsChecked = false;
                    checkableItem.IsEnabled = false;
                    checkableItem.ToolTip = new ToolTip() { Content = tag.processName + " must be stopped first!" };
                }
                else if (!checkableItem.IsEnabled)
                {
                    checkableItem.IsEnabled = true;
                    checkableItem.ToolTip = null;
                }
            }
        }

        /// <summary>
        /// The port box is filled first because SetIpLabel builds the label from it and compares
        /// item ports against it; Tick is called directly so items are disabled before the first
        /// timer tick.
        /// </summary>
        private void AddonPortConfigs_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbWebFipPort.Text = Definitions.Instance.WebFipPort.ToString("F0") ?? "";
            this.PopulateTreeView();
            this.SetIpLabel();
            this.procTime_Tick(null, null);
            this.procTime.Start();
        }

        /// <summary>
        /// Any exception while parsing one addon is swallowed, so that addon is skipped and the
        /// others are still listed; parsed files with no IP are not listed.
        /// </summary>
        private void PopulateTreeView()
        {
            this.treeContent.Clear();
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string communityPath = this.ReadSimulatorPaths();
            if (communityPath != null && Directory.Exists(communityPath))
            {
                DirectoryInfo communityFolder = new DirectoryInfo(communityPath);
                foreach (DirectoryInfo addonFolder in communityFolder.GetDirectories("*lorbysi*"))
                {
                    string jsFile = this.FindJsFileREcursively(addonFolder);
                    if (jsFile != null)
                    {
                        try
                        {
                            MsfsAddonConfigCfgWebAPI acfg = new MsfsAddonConfigCfgWebAPI("FlightSimulator", addonFolder.Name, jsFile);
                            if (acfg.ipAddress != null && acfg.ipAddress.Length > 0)
                            {
                                this.AddElementToTree(acfg);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            this.tvItems.ItemsSource = this.treeContent;
        }

        private void AddElementToTree(AddonConfigFile acfg)
        {
            CheckableItem checkableItem = new CheckableItem();
            checkableItem.Value = acfg.ToString();
            checkableItem.Tag = acfg;
            checkableItem.IsChecked = true;
            checkableItem.IsEnabled = true;
            this.treeContent.Add(checkableItem);
        }

        /// <summary>
        /// The search is depth first: a folder's own .js files win over its subfolders, the first
        /// file found is used, and the result is null when the tree has none.
        /// </summary>
        private string FindJsFileREcursively(DirectoryInfo folder)
        {
            FileInfo[] files = folder.GetFiles("*.js");
            if (files.Length != 0)
            {
                return files[0].FullName;
            }
            foreach (DirectoryInfo subfolder in folder.GetDirectories())
            {
                string jsFile = this.FindJsFileREcursively(subfolder);
                if (jsFile != null)
                {
                    return jsFile;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks for UserCfg.opt in the roaming "Microsoft Flight Simulator" folder and then under
        /// LocalAppData Packages; a match in a package folder overrides the roaming one. Any
        /// exception gives null.
        /// </summary>
        private string ReadSimulatorPaths()
        {
            try
            {
                string userCfgFolder = null;
                string userCfgPath = null;
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (Directory.Exists(folderPath))
                {
                    folderPath = Path.Combine(folderPath, "Microsoft Flight Simulator");
                    if (Directory.Exists(folderPath))
                    {
                        string userCfgFile = Path.Combine(folderPath, "UserCfg.opt");
                        if (File.Exists(userCfgFile))
                        {
                            userCfgPath = userCfgFile ?? "";
                            userCfgFolder = folderPath;
                        }
                    }
                }
                DirectoryInfo packagesFolder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages"));
                if (packagesFolder.Exists)
                {
                    DirectoryInfo[] directories = packagesFolder.GetDirectories("Microsoft.FlightSimulator_*");
                    foreach (DirectoryInfo packageFolder in directories)
                    {
                        string localCachePath = Path.Combine(packageFolder.FullName, "LocalCache");
                        string userCfgFile = Path.Combine(localCachePath, "UserCfg.opt");
                        if (File.Exists(userCfgFile))
                        {
                            userCfgPath = userCfgFile ?? "";
                            userCfgFolder = localCachePath;
                            // The first package folder that holds the file is used.
                            break;
                        }
                    }
                }
                if (userCfgFolder != null && userCfgPath != null)
                {
                    using (StreamReader streamReader = new StreamReader(userCfgPath))
                    {
                        string line;
                        while ((line = streamReader.ReadLine()) != null)
                        {
                            if (line.Trim().StartsWith("InstalledPackagesPath "))
                            {
                                // For the line InstalledPackagesPath "C:\Sim" this yields C:\Sim,
                                // which becomes C:\Sim\Community; only the first non-empty match
                                // is used.
                                string packagesPath = line.Substring("InstalledPackagesPath ".Length).Replace("\"", "");
                                if (packagesPath.Length > 0)
                                {
                                    return Path.Combine(packagesPath.Trim(), "Community");
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        private void BClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }
        
        /// <summary>
        /// Connecting a UDP socket sends no packet; it only makes the OS choose the local interface
        /// that would route to that address, which gives the machine's network IP. If this fails,
        /// localIP keeps its earlier value.
        /// </summary>
        private void SetIpLabel()
        {
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, ProtocolType.IP))
                {
                    socket.Connect("8.8.8.8", 65530);
                    IPEndPoint ipEndPoint = socket.LocalEndPoint as IPEndPoint;
                    this.localIP = ipEndPoint.Address.ToString();
                }
            }
            catch
            {
            }
            if (this.localIP != null)
            {
                this.tbIpAddr.Text = "http://" + this.localIP + ":" + this.tbWebFipPort.Text;
            }
            this.UpdateTreeView();
        }

        private void bUpdateIP_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing ItemsSource and setting the same list again makes the tree re-read the
            // items, because a List raises no change notifications.
            this.tvItems.ItemsSource = null;
            if (this.localIP != null)
            {
                foreach (CheckableItem checkableItem in this.treeContent)
                {
                    if (checkableItem.IsChecked)
                    {
                        AddonConfigFile addonConfigFile = (AddonConfigFile)checkableItem.Tag;
                        // Only the in-memory value changes; the file is written on Save.
                        addonConfigFile.ipAddress = this.localIP;
                        checkableItem.Value = addonConfigFile.ToString();
                    }
                }
            }
            this.tvItems.ItemsSource = this.treeContent;
            this.SetIpLabel();
        }

        private void bUpdatePort_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.tvItems.ItemsSource = null;
            if (this.localIP != null)
            {
                foreach (CheckableItem checkableItem in this.treeContent)
                {
                    if (checkableItem.IsChecked)
                    {
                        AddonConfigFile addonConfigFile = (AddonConfigFile)checkableItem.Tag;
                        // The port is copied as text exactly as it is in the box.
                        addonConfigFile.port = this.tbWebFipPort.Text;
                        checkableItem.Value = addonConfigFile.ToString();
                    }
                }
            }
            this.tvItems.ItemsSource = this.treeContent;
            this.SetIpLabel();
        }

        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            // Throws inside the try if the box is empty or out of int range, so nothing is
            // written and the error is shown.
            try
            {
                // The port is stored before any file is written; if one Write throws, files
                // written before it stay changed and the rest are not written.
                Definitions.Instance.WebFipPort = int.Parse(this.tbWebFipPort.Text);
                foreach (CheckableItem checkableItem in this.treeContent)
                {
                    if (checkableItem.IsChecked)
                    {
                        ((AddonConfigFile)checkableItem.Tag).Write();
                    }
                }
                AaoMessageBox.Show(this, "Saved all changes - make sure to restart the modules!", "AAO", MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                if (AaoMessageBox.Show(this, "Error when saving changes: " + ex.Message, "AAO", MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    // Reloading from disk drops any unsaved edits, so the list shows what the
                    // files now contain.
                    this.PopulateTreeView();
                }
            }
        }

        private void bUpdateLocalhost_Click(object sender, RoutedEventArgs e)
        {
            this.tvItems.ItemsSource = null;
            if (this.localIP != null)
            {
                foreach (CheckableItem checkableItem in this.treeContent)
                {
                    if (checkableItem.IsChecked)
                    {
                        AddonConfigFile addonConfigFile = (AddonConfigFile)checkableItem.Tag;
                        // The string "localhost" is stored as the host, so the addon is set to
                        // reach the web API on the same machine.
                        addonConfigFile.ipAddress = "localhost";
                        checkableItem.Value = addonConfigFile.ToString();
                    }
                }
            }
            this.tvItems.ItemsSource = this.treeContent;
            this.SetIpLabel();
        }

        private void cbCheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckableItem checkableItem in this.treeContent)
            {
                // This also checks disabled items; the next timer tick unchecks any whose process
                // is still running.
                checkableItem.IsChecked = this.cbCheckAll.IsChecked.Value;
            }
        }

        /// <summary>
        /// Over the left 40 pixels of the box the wheel steps by 100, elsewhere by 10. Scrolling
        /// down stops at 10, so "15" stepped down by 10 becomes 10. Scrolling up has no upper
        /// limit.
        /// </summary>
        private void TbPort_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            Point position = System.Windows.Input.Mouse.GetPosition((TextBox)sender);
            // Does nothing if the box is empty or not a number.
            int port;
            if (!int.TryParse(this.tbWebFipPort.Text, out port))
            {
                return;
            }
            if (e.Delta > 0)
            {
                if (position.X < 40.0)
                {
                    port += 100;
                }
                else
                {
                    port += 10;
                }
            }
            else
            {
                if (position.X < 40.0)
                {
                    port -= 100;
                }
                else
                {
                    port -= 10;
                }
                if (port < 10)
                {
                    port = 10;
                }
            }
            this.tbWebFipPort.Text = port.ToString("F0") ?? "";
            this.SetIpLabel();
        }

        private void TbPort_TextChanged(object sender, KeyEventArgs e)
        {
            string digits = "";
            if (this.tbWebFipPort.Text != null)
            {
                for (int i = 0; i < this.tbWebFipPort.Text.Length; i++)
                {
                    char c = this.tbWebFipPort.Text[i];
                    if (c >= '0' && c <= '9')
                    {
                        digits += c.ToString();
                    }
                }
            }
            // Setting Text to other text moves the caret to the start, so it is put back behind
            // the same digits.
            if (!digits.Equals(this.tbWebFipPort.Text))
            {
                // For "43a280" with the caret at 3, one character is removed, so the caret moves
                // to 2 and stays right after "43".
                int caret = this.tbWebFipPort.CaretIndex - (this.tbWebFipPort.Text.Length - digits.Length);
                this.tbWebFipPort.Text = digits;
                this.tbWebFipPort.CaretIndex = Math.Max(caret, 0);
            }
            this.SetIpLabel();
        }

        /// <summary>
        /// An item whose port differs from the box turns red; an item with no port, or with the
        /// same port, stays black.
        /// </summary>
        private void UpdateTreeView()
        {
            foreach (object item in this.tvItems.Items)
            {
                CheckableItem checkableItem = (CheckableItem)item;
                if (checkableItem.Tag != null)
                {
                    AddonConfigFile addonConfigFile = (AddonConfigFile)checkableItem.Tag;
                    if(addonConfigFile.port == null || addonConfigFile.port.Equals(this.tbWebFipPort.Text))
                    {
                        checkableItem.Foreground = Brushes.Black;
                    }
                    else
                    {
                        checkableItem.Foreground = Brushes.Red;
                    }
                }
            }
        }

        private void bDefault_Click(object sender, RoutedEventArgs e)
        {
            // This sets only the text; nothing is stored until Save.
            this.tbWebFipPort.Text = 43280.ToString() ?? "";
        }
    }
}
