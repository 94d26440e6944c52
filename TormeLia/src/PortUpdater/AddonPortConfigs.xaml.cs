/*
 * Shows a window that finds the configuration files of installed companion add-ons, lists them as
 * checkable items, and rewrites the IP address and port stored in the checked ones to match this
 * application's web API. On load it looks at fixed paths under the roaming and local application
 * data folders, plus the simulator's Community folder found through its UserCfg.opt, and wraps
 * each readable file in an AddonConfigFile subtype. The update buttons change only the in-memory
 * objects of checked items; nothing reaches disk until Save calls Write on each. A one-second
 * timer disables items whose process is running. Items whose port is neither the main port nor the
 * one above it are shown in red.
 */
namespace TormeLia.PortUpdater {
   using System;
   using System.Collections.Generic;
   using System.Windows.Threading;
   using System.IO;
   using System.Windows.Input;
   using TormeLia;
   using System.Windows;
   using System.Windows.Media;
   using System.Windows.Controls;

   public partial class AddonPortConfigs : Window {
      /// <summary>
      /// Used as the tree's ItemsSource; each item's Tag holds its AddonConfigFile, which the
      /// handlers cast back.
      /// </summary>
      List<CheckableItem> treeContent = new List<CheckableItem>();
      /// <summary>
      /// Stays null when the address lookup fails, and then every update button changes nothing.
      /// </summary>
      String localIP;
      DispatcherTimer procTime;
      /// <summary>
      /// The main web API port; everywhere in this window the secondary port is currentPort + 1.
      /// </summary>
      int currentPort;

      public AddonPortConfigs() {
         InitializeComponent();
         this.Loaded += AddonPortConfigs_Loaded;
         Closing += AddonPortConfigs_Closing;
         // Started in Loaded and stopped in Closing.
         procTime = new DispatcherTimer();
         procTime.Interval = new TimeSpan(0, 0, 0, 1);
         procTime.Tick += procTime_Tick;
         currentPort = Definitions.Instance.WebAPIPort;
         tbWebAPIPort.Text = currentPort.ToString("F0");
         tbWebAPISecPort.Text = (currentPort + 1).ToString("F0");
      }

      private void AddonPortConfigs_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
         procTime.Stop();
      }

      /// <summary>
      /// A running process makes its item unchecked and disabled, so Save skips its file. When the
      /// process stops, the item is enabled again but stays unchecked.
      /// </summary>
      private void procTime_Tick(object sender, EventArgs e) {
         foreach (CheckableItem ci in treeContent) {
            AddonConfigFile acfg = (AddonConfigFile)ci.Tag;
            if (Definitions.isProcessRunning(acfg.processName)) {
               ci.IsChecked = false;
               ci.IsEnabled = false;
               ci.ToolTip = new ToolTip() { Content = acfg.processName + " must be stopped first!" };
            } else {
               if (ci.IsEnabled == false) {
                  ci.IsEnabled = true;
                  ci.ToolTip = null;
               }
            }
         }
      }

      private void AddonPortConfigs_Loaded(object sender, RoutedEventArgs e) {
         PopulateTreeView();
         SetIpLabel();
         // One tick runs at once, so running add-ons are disabled before the first timer interval
         // has passed.
         procTime_Tick(null, null);
         procTime.Start();
      }

      /// <summary>
      /// Rebuilds the list from scratch. Each known file is wrapped in its own try, so a file that
      /// cannot be read is left out without affecting the others.
      /// </summary>
      private void PopulateTreeView() {
         treeContent.Clear();
         string strRoaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
         string strLocal = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
         string sFile = Path.Combine(strRoaming, "Elgato\\StreamDeck\\Plugins\\com.lorbysi.aao.sdPlugin\\settings.js");
         if (File.Exists(sFile)) {
            try {
               AddonConfigCfgWebAPI acfg = new AddonConfigCfgWebAPI("StreamDeck", "StreamDeck Plugin", sFile);
               AddElementToTree(acfg);
            } catch { }
         }
         sFile = Path.Combine(strLocal, "MELBETRA_SI\\CortanaBridge\\CortanaBridgeProfile.xml");
         if (File.Exists(sFile)) {
            try {
               AddonConfigXml acfg = new AddonConfigXml("AaoCortanaBridge", "Cortana voice recognition Bridge", sFile);
               AddElementToTree(acfg);
            } catch { }
         }
         sFile = Path.Combine(strLocal, "MELBETRA_SI\\VRIBridge\\MelbetraVriBridgeProfile.xml");
         if (File.Exists(sFile)) {
            try {
               AddonConfigXml acfg = new AddonConfigXml("VRItoMelbetraAAOBridge", "VRI Boeing Bridge", sFile);
               AddElementToTree(acfg);
            } catch { }
         }
         sFile = Path.Combine(strLocal, "MELBETRA_SI\\KnobsterBridge\\MelbetraKnobsterBridgeConfig.xml");
         if (File.Exists(sFile)) {
            try {
               AddonConfigXml acfg = new AddonConfigXml("KnobsterToMelbetraAaoBridge", "Knobster Bridge", sFile);
               AddElementToTree(acfg);
            } catch { }
         }
         sFile = Path.Combine(strLocal, "MELBETRA_SI\\ArduinoBridge\\MelbetraArduinoBridgeProfile.xml");
         if (File.Exists(sFile)) {
            try {
               AddonConfigXml acfg = new AddonConfigXml("ArduinoToMelbetraAAOBridge", "Arduino Bridge", sFile);
               AddElementToTree(acfg);
            } catch { }
         }
         sFile = Path.Combine(strLocal, "MELBETRA_SI\\HIDBridge\\MelbetraHidBridgeProfile.xml");
         if (File.Exists(sFile)) {
            try {
               AddonConfigXml acfg = new AddonConfigXml("HIDtoMelbetraAAOBridge", "HID Bridge", sFile);
               AddElementToTree(acfg);
            } catch { }
         }
         String simPath = ReadSimulatorPaths();
         if (simPath != null && Directory.Exists(simPath)) {
            DirectoryInfo dInfo = new DirectoryInfo(simPath);
            // Only Community subfolders matching the *lorbysi* pattern are searched, and one of
            // them is listed only when its file yields a non-empty ipAddress.
            DirectoryInfo[] subdirs = dInfo.GetDirectories("*lorbysi*");
            foreach (DirectoryInfo di in subdirs) {
               sFile = FindJsFileREcursively(di);
               if (sFile != null) {
                  try {
                     MsfsAddonConfigCfgWebAPI acfg = new MsfsAddonConfigCfgWebAPI("FlightSimulator", di.Name, sFile);
                     if (acfg.ipAddress != null && acfg.ipAddress.Length > 0) {
                        AddElementToTree(acfg);
                     }
                  } catch {
                  }
               }
            }
         }
         // Bound only after the list is filled.
         tvItems.ItemsSource = treeContent;
      }

      private void AddElementToTree(AddonConfigFile acfg) {
         CheckableItem ci = new CheckableItem();
         ci.Value = acfg.ToString();
         ci.Tag = acfg;
         ci.IsChecked = true;
         ci.IsEnabled = true;
         ci.Foreground = Brushes.Black;
         treeContent.Add(ci);
      }

      /// <summary>
      /// Depth-first search: the first .js file that GetFiles returns in the folder itself wins;
      /// otherwise subfolders are searched in order. Returns null when none is found.
      /// </summary>
      private string FindJsFileREcursively(DirectoryInfo folder) {
         FileInfo[] files = folder.GetFiles("*.js");
         foreach (FileInfo fi in files) {
            return fi.FullName;
         }
         DirectoryInfo[] dirs = folder.GetDirectories();
         foreach (DirectoryInfo di in dirs) {
            string rc = FindJsFileREcursively(di);
            if (rc != null) {
               return rc;
            }
         }
         return null;
      }

      /// <summary>
      /// Checks two candidate locations for UserCfg.opt, and the packaged one replaces the roaming
      /// one when both exist. Returns null on any failure, or when no non-empty
      /// InstalledPackagesPath line is found.
      /// </summary>
      private string ReadSimulatorPaths() {
         const string sQV = "InstalledPackagesPath ";

         try {
            String simPath = null;
            String cfgPath = null;
            String strRoaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (Directory.Exists(strRoaming)) {
               strRoaming = Path.Combine(strRoaming, "Microsoft Flight Simulator");
               if (Directory.Exists(strRoaming)) {
                  string sFile = Path.Combine(strRoaming, "UserCfg.opt");
                  if (File.Exists(sFile)) {
                     cfgPath = sFile;
                     simPath = strRoaming;
                  }
               }
            }
            DirectoryInfo dInfo = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages"));
            if (dInfo.Exists) {
               DirectoryInfo[] subdirs = dInfo.GetDirectories("Microsoft.FlightSimulator_*");
               foreach (DirectoryInfo di in subdirs) {
                  String local = Path.Combine(di.FullName, "LocalCache");
                  String sFile = Path.Combine(local, "UserCfg.opt");
                  if (File.Exists(sFile)) {
                     cfgPath = sFile;
                     simPath = local;
                     break;
                  }
               }
            }
            if (simPath != null && cfgPath != null) {
               using (StreamReader sr = new StreamReader(cfgPath)) {
                  string line;
                  while ((line = sr.ReadLine()) != null) {
                     if (line.Trim().StartsWith(sQV)) {
                        // Quotes are removed and "Community" is appended: a line
                        // InstalledPackagesPath "D:\Sim" gives D:\Sim\Community.
                        String path = line.Substring(sQV.Length).Replace("\"", "");
                        if (path.Length > 0) {
                           return Path.Combine(path.Trim(), "Community");
                        }
                     }
                  }
               }
            }
         } catch {
         }
         return null;
      }

      private void BClose_Click(object sender, RoutedEventArgs e) {
         this.Close();
      }

      private void SetIpLabel() {
         try {
            // Connecting a UDP socket sends no packet; it only makes the OS pick the outgoing
            // interface, whose address becomes localIP. The label then shows the URL with the main
            // port, and the tree is recoloured.
            using (System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.IP)) {
               socket.Connect("8.8.8.8", 65530);
               System.Net.IPEndPoint endPoint = socket.LocalEndPoint as System.Net.IPEndPoint;
               localIP = endPoint.Address.ToString();
            }
         } catch { }
         if (localIP != null) {
            tbIpAddr.Text = "http://" + localIP + ":" + currentPort.ToString();
         }
         UpdateTreeView();
      }

      private void bUpdateIP_Click(object sender, RoutedEventArgs e) {
         // ItemsSource is detached and then reattached so the tree re-reads each changed Value
         // text.
         tvItems.ItemsSource = null;
         if (localIP != null) {
            foreach (CheckableItem ci in treeContent) {
               if (ci.IsChecked == true) {
                  AddonConfigFile acfg = (AddonConfigFile)ci.Tag;
                  acfg.ipAddress = localIP;
                  ci.Value = acfg.ToString();
               }
            }
         }
         tvItems.ItemsSource = treeContent;
         SetIpLabel();
      }

      private void bUpdatePort_Click(object sender, RoutedEventArgs e) {
         tvItems.ItemsSource = null;
         if (localIP != null) {
            foreach (CheckableItem ci in treeContent) {
               if (ci.IsChecked == true) {
                  AddonConfigFile acfg = (AddonConfigFile)ci.Tag;
                  // Writes the main port into each checked file object.
                  acfg.port = currentPort.ToString();
                  ci.Value = acfg.ToString();
               }
            }
         }
         tvItems.ItemsSource = treeContent;
         SetIpLabel();
      }

      private void bUpdateSecPort_Click(object sender, RoutedEventArgs e) {
         tvItems.ItemsSource = null;
         if (localIP != null) {
            foreach (CheckableItem ci in treeContent) {
               if (ci.IsChecked == true) {
                  AddonConfigFile acfg = (AddonConfigFile)ci.Tag;
                  // Writes the secondary port, one above the main port, into each checked file
                  // object.
                  acfg.port = (currentPort + 1).ToString();
                  ci.Value = acfg.ToString();
               }
            }
         }
         tvItems.ItemsSource = treeContent;
         SetIpLabel();
      }

      private void bSave_Click(object sender, RoutedEventArgs e) {
         try {
            // The main port is stored before any file is written. Each file is written in its own
            // try, so one failure does not stop the others, and the success message is shown
            // only if every file was written.
            Definitions.Instance.WebAPIPort = currentPort;
            string failed = "";
            foreach (CheckableItem ci in treeContent) {
               if (ci.IsChecked == true) {
                  try {
                     AddonConfigFile acfg = (AddonConfigFile)ci.Tag;
                     acfg.Write();
                  } catch (Exception we) {
                     failed += ci.Value + ": " + we.Message + "\n";
                  }
               }
            }
            if (failed.Length > 0) {
               AaoMessageBox.Show(this, "Error when saving changes: " + failed, "AAO", MessageBoxButton.OK);
            } else {
               AaoMessageBox.Show(this, "Saved all changes - make sure to restart the modules!", "AAO", MessageBoxButton.OK);
            }
         } catch (Exception ee) {
            // The outer catch discards unsaved edits: after OK, the list is rebuilt from disk.
            if (AaoMessageBox.Show(this, "Error when saving changes: " + ee.Message, "AAO", MessageBoxButton.OK) == MessageBoxResult.OK) {
               PopulateTreeView();
            }
         }
      }

      private void bUpdateLocalhost_Click(object sender, RoutedEventArgs e) {
         tvItems.ItemsSource = null;
         if (localIP != null) {
            foreach (CheckableItem ci in treeContent) {
               if (ci.IsChecked == true) {
                  AddonConfigFile acfg = (AddonConfigFile)ci.Tag;
                  // Like the other update buttons, this runs only when localIP was found.
                  acfg.ipAddress = "localhost";
                  ci.Value = acfg.ToString();
               }
            }
         }
         tvItems.ItemsSource = treeContent;
         SetIpLabel();
      }

      private void cbCheckAll_Click(object sender, RoutedEventArgs e) {
         foreach (CheckableItem ci in treeContent) {
            // Disabled items are set too; the next tick unchecks any whose process is still
            // running.
            ci.IsChecked = (bool)cbCheckAll.IsChecked;
         }
      }

      /// <summary>
      /// The text is parsed first so a typed value is respected. Scrolling right of x = 40 changes
      /// the port by 10 and left of it by 100: 43380 scrolled down on the left gives 43280. Only a
      /// downward change is clamped at 10.
      /// </summary>
      private void TbAPIPort_MouseWheel(object sender, MouseWheelEventArgs e) {
         int parsedPort;
         if (int.TryParse(tbWebAPIPort.Text, out parsedPort)) {
            currentPort = parsedPort;
         }
         System.Windows.Point curMouseDownPoint = Mouse.GetPosition(sender as TextBox);
         if (e.Delta > 0) {
            if (curMouseDownPoint.X > 40) {
               currentPort += 10;
            } else {
               currentPort += 100;
            }
         } else {
            if (curMouseDownPoint.X > 40) {
               currentPort -= 10;
            } else {
               currentPort -= 100;
            }
            if (currentPort < 10) {
               currentPort = 10;
            }
         }
         tbWebAPIPort.Text = currentPort.ToString("F0");
         tbWebAPISecPort.Text = (currentPort + 1).ToString("F0");
         SetIpLabel();
      }

      private void TbAPIPort_TextChanged(object sender, System.Windows.Input.KeyEventArgs e) {
         if (tbWebAPIPort.Text != null) {
            try {
               // Text that is not numeric throws, and currentPort keeps its old value. Rewriting
               // the text normalizes input, so "043380" becomes "43380".
               currentPort = int.Parse(tbWebAPIPort.Text);
               tbWebAPIPort.Text = currentPort.ToString("F0");
               tbWebAPISecPort.Text = (currentPort + 1).ToString("F0");
               SetIpLabel();
            } catch {
            }
         }
      }

      private void UpdateTreeView() {
         // Walks tvItems.Items, so nothing is recoloured while ItemsSource is detached; the update
         // buttons call this only after reattaching. With currentPort 43380, ports "43380",
         // "43381" and null stay black, and "8080" turns red.
         foreach (CheckableItem treeElem in tvItems.Items) {
            if (treeElem.Tag != null) {
               AddonConfigFile acfg = (AddonConfigFile)treeElem.Tag;
               if (acfg.port == null || acfg.port.Equals(currentPort.ToString()) || acfg.port.Equals((currentPort + 1).ToString())) {
                  treeElem.Foreground = Brushes.Black;
               } else {
                  treeElem.Foreground = Brushes.Red;
               }
            }
         }
      }

      private void bDefault_Click(object sender, RoutedEventArgs e) {
         // Resets only the displayed value; it is stored only when Save runs.
         currentPort = 43380;
         tbWebAPIPort.Text = currentPort.ToString("F0");
         tbWebAPISecPort.Text = (currentPort + 1).ToString("F0");
         SetIpLabel();
      }
   }
}
