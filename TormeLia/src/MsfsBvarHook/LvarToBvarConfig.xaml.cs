/*
 * Lets the user edit profiles of LVar-to-BVar mappings and turns them into a behaviour file plus a
 * hook in a shared input template. On load the window reads the package root from the user
 * configuration. It then finds the behaviour file inside the content-hooks package and the input
 * template inside the official base package, and sets the save, enable and disable buttons from
 * the template's current state. Editing handlers change the shared Definitions singleton in place.
 * Saving writes one component per profile and passes the package folder to CreateJson. Enabling
 * inserts two marker lines after keeping a one-time _orig copy, disabling moves that copy back,
 * and a background scan refills the shared lists in MsfsHTMLEvents.
 */
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using TormeLia.SimConnectDefinitions;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text;
using System.ComponentModel;


namespace TormeLia.MsfsBvarHook
{
    /// <summary>
    /// Interaction logic for LvarToBvarConfig.xaml
    /// </summary>
    public partial class LvarToBvarConfig : Window
    {
        /// <summary>
        /// Package root plus Community, parsed from the user configuration; it stays null when no
        /// InstalledPackagesPath line is found, and Loaded then ends in its error path when it
        /// combines this null path.
        /// </summary>
        private String CommunityFolder;
        /// <summary>
        /// Sibling of CommunityFolder under the same package root; Loaded walks two directory
        /// levels below it to find the input template.
        /// </summary>
        private String OfficialFolder;
        private DirectoryInfo melbetraPackageFolder;
        /// <summary>
        /// Target of CreateBehaviorDef; it stays null when the content-hooks package folder is
        /// absent, which also makes BSave_Click skip injection.
        /// </summary>
        private FileInfo melbetraTemplateFile;
        /// <summary>
        /// Input template that receives the two marker lines; when it is null, Loaded turns off
        /// save, enable and disable, which keeps the handlers that read it from running.
        /// </summary>
        private FileInfo InputTemplateFile;

        /// <summary>
        /// Shared singleton holding the mapping database, the log and the configChanged flag that
        /// the add, overwrite, profile and import handlers set.
        /// </summary>
        Definitions profile = Definitions.Instance;

        /// <summary>
        /// Mapping loaded into the editor by a double-click; bOverwrite_Click replaces it and
        /// bClear_Click forgets it.
        /// </summary>
        LVarBVarMapping oldMap;
        /// <summary>
        /// Profile picked in the combo box; mapping edits change its list in place, so they land in
        /// the database directly.
        /// </summary>
        BVarMappingProfile currentProfile;
        /// <summary>
        /// Text box the open variable picker writes into; the two picker buttons set it, and it is
        /// null until one of them is used.
        /// </summary>
        TextBox currentBox;
        /// <summary>
        /// Caret position saved when the focus leaves, used as the insertion point for a picked
        /// variable.
        /// </summary>
        int tbScriptCaret;
        /// <summary>
        /// Runs the package scan off the UI thread; bScan_Click checks IsBusy so a second scan
        /// cannot start while one runs.
        /// </summary>
        private readonly BackgroundWorker hvarWorker = new BackgroundWorker();
        /// <summary>
        /// Wait message shown during a scan and closed by the completion handler.
        /// </summary>
        TimedMessageBox lvarDefMsg;
        /// <summary>
        /// Currently open picker window, closed before another one opens and cleared when it
        /// closes.
        /// </summary>
        VariableTree varTree;
        /// <summary>
        /// Only changes the wording of the save message by adding a restart reminder.
        /// </summary>
        private bool simRunning;

        /// <summary>
        /// The worker handlers are attached once here, so repeated scans reuse them; all file
        /// system work waits for Loaded.
        /// </summary>
        public LvarToBvarConfig(bool simRunning)
        {
            InitializeComponent();
            Loaded += LvarToBvarConfig_Loaded;
            this.simRunning = simRunning;
            hvarWorker.DoWork += HvarWorker_DoWork;
            hvarWorker.RunWorkerCompleted += HvarWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Resolves folders and files in order, package root first, since both later lookups
        /// combine paths with it. Any exception, including one caused by a missing folder, is
        /// logged and shown, and the window closes once the user confirms.
        /// </summary>
        void LvarToBvarConfig_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ReadSimulatorPaths();
                //create the ModelBehaviorDefs folder inside the package if it does not exist
                melbetraPackageFolder = new DirectoryInfo(System.IO.Path.Combine(CommunityFolder, "lorbysi-content-hooks"));
                // The behaviour definition is only placed when the content-hooks package is
                // installed; otherwise melbetraTemplateFile stays null.
                if (melbetraPackageFolder.Exists)
                {
                    // Creating the folder here lets CreateBehaviorDef write its file later without
                    // checking the directory.
                    DirectoryInfo modelBehaviourDefFolder = new DirectoryInfo(Path.Combine(melbetraPackageFolder.FullName, "ModelBehaviorDefs"));
                    if (!modelBehaviourDefFolder.Exists)
                    {
                        modelBehaviourDefFolder.Create();
                    }

                    melbetraTemplateFile = new FileInfo(Path.Combine(modelBehaviourDefFolder.FullName, "MELBETRA_Lvar_To_Bvar.xml"));
                }
                //find input template file. We need to inject a reference to the melbetra template there
                DirectoryInfo officialLocation = new DirectoryInfo(OfficialFolder);
                // Searches Official/<store folder>/<package> for fs-base-aircraft-common. The
                // first match whose Templates.xml exists ends both loops, while a match without
                // the file lets the search continue in the next store folder.
                DirectoryInfo[] packageFolders = officialLocation.GetDirectories();
                foreach(DirectoryInfo pFolder in packageFolders)
                {
                    DirectoryInfo[] packages = pFolder.GetDirectories();
                    foreach(DirectoryInfo package in packages)
                    {
                        if (package.Name.Equals("fs-base-aircraft-common"))
                        {
                            FileInfo fInfo = new FileInfo(Path.Combine(Path.Combine(Path.Combine(Path.Combine(package.FullName, "ModelBehaviorDefs"),"Asobo"), "Inputs"), "Templates.xml"));
                            if (fInfo.Exists) {
                                InputTemplateFile = fInfo;
                            }
                            // Stops scanning this store folder at the first name match, whether or
                            // not the file was there.
                            break;
                        }
                    }
                    if (InputTemplateFile != null)
                    {
                        break;
                    }
                }
                // Without the input template activation cannot work, so the buttons are turned off.
                if (InputTemplateFile == null)
                {
                    bSave.IsEnabled = false;
                    bEnable.IsEnabled = false;
                    bDisable.IsEnabled = false;
                }
                // BVars already collected into the shared singleton count here; the colours match
                // what a finished scan sets and unlock the picker buttons.
                if (MsfsHTMLEvents.Instance.bvars.Count > 0)
                {
                    bScan.Background = Brushes.Black;
                    bBvarGet.Background = Brushes.DarkBlue;
                    bBvarSet.Background = Brushes.DarkBlue;
                }
                // Runs even without an input template, so profiles stay editable when activation
                // is unavailable.
                PopulateComboBox();
                if (InputTemplateFile != null)
                {
                    // Guarded because CheckHookEnabled reads the template file directly.
                    CheckHookEnabled();
                }
            }
            catch(Exception ex)
            {
                profile.logIt("Error in LvarToBvarConfig_Loaded: " + ex.Message);
                profile.logIt(ex.StackTrace);
                // The window closes only when the box returns OK.
                if (AaoMessageBox.Show(this, "Error in LvarToBvarConfig_Loaded: " + ex.Message, "AAO", MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Adds the Include line above and the UseTemplate line below the line that opens
        /// ASOBO_Interaction_Base_Template, skipping whichever marker the file already has; for
        /// example, a file with only the Include gets just the UseTemplate. When both markers
        /// exist, the file is untouched. When the anchor line is absent, the file is rewritten
        /// unchanged but a backup is still made.
        /// </summary>
        private void InjectInInputTemplate()
        {
            String temerPlateString = File.ReadAllText(InputTemplateFile.FullName, Encoding.UTF8);
            bool isIncluded = temerPlateString.Contains("<Include ModelBehaviorFile=\"MELBETRA_Lvar_To_Bvar.xml\" />");
            bool isUseTemplate = temerPlateString.Contains("<UseTemplate Name=\"AAO_Lvar_To_Bvar_Handler\" />");
            if (!(isIncluded && isUseTemplate))
            {
                String[] lines = File.ReadAllLines(InputTemplateFile.FullName, Encoding.UTF8);
                List<String> outLines = new List<String>();
                for(int i=0;i<lines.Length;i++)
                {
                    // This is a Contains match, so an anchor that appears on several lines gets
                    // markers at each of them.
                    if (lines[i].Contains("<Template Name=\"ASOBO_Interaction_Base_Template\">"))
                    {
                        if (!isIncluded)
                        {
                            outLines.Add("	<Include ModelBehaviorFile=\"MELBETRA_Lvar_To_Bvar.xml\" />");
                            outLines.Add("	");
                        }
                        outLines.Add(lines[i]);
                        if (!isUseTemplate)
                        {
                            outLines.Add("		<UseTemplate Name=\"AAO_Lvar_To_Bvar_Handler\" />");
                        }
                    }
                    else
                    {
                        outLines.Add(lines[i]);
                    }
                }
                // The backup is taken only once, so later injections keep the first copy;
                // bDisable_Click restores it and CheckHookEnabled deletes it when the hook is
                // found inactive.
                String originalFileName = InputTemplateFile.FullName + "_orig";
                if (!File.Exists(originalFileName))
                {
                    InputTemplateFile.CopyTo(originalFileName);
                }
                // Overwrites the template with a fresh file; WriteLine ends each line with the
                // platform newline, so the rewritten file uses that line ending throughout.
                using (StreamWriter sw = new StreamWriter(InputTemplateFile.FullName, false))
                {
                    foreach (String newLine in outLines)
                    {
                        sw.WriteLine(newLine);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole behaviour file from every profile in the database, one Component per
        /// profile keyed by ComponentId with a single UseTemplate. The file is overwritten, so a
        /// deleted profile disappears at the next save.
        /// </summary>
        private void CreateBehaviorDef()
        {
            BvarHookTemplate template = new BvarHookTemplate();
            template.component = new List<Component>();
            foreach(BVarMappingProfile prof in profile.bvarMappingsDB.mappingProfiles)
            {
                Component c = new Component();
                c.id = prof.ComponentId;
                c.useTemplate = new List<UseTemplate>();
                String initScript = "";
                // Input block: when the input action LVar is set, it is cleared first and then
                // every mapping's ToScript code runs, so each set action is handled by one pass.
                String script = "                   (L:AAO_INPUT_ACTION, Bool) if{ 0 (>L:AAO_INPUT_ACTION, Bool) \r\n ";
                String syncScript = "";
                // Init and sync lines both come from ToInit; they differ only in where they are
                // placed in the update code below.
                foreach(LVarBVarMapping map in prof.mappings)
                {
                    if (map.initializeVar)
                    {
                        initScript += "                   " + map.ToInit() + "\r\n";
                    }
                    script += "                    " + map.ToScript() + "\r\n";
                    if (map.synchronizeVar)
                    {
                        syncScript += "                   " + map.ToInit() + "\r\n";
                    }
                }
                UseTemplate t = new UseTemplate();
                t.frequency = 5;
                // Assembled as ActivationLVar if{ [init block] input-action if{ mapping scripts }
                // [sync lines] }, so sync lines run on each update while the profile is active,
                // after the input block.
                t.updateCode = prof.ActivationLVar + " if{\r\n ";
                if (initScript.Length > 0)
                {
                    // Substring(1) drops the leading character so the read form becomes a write:
                    // "(L:MY_INIT, Bool)" yields "(>L:MY_INIT, Bool)". The negated test plus the
                    // write of 1 makes the init lines run only while that LVar is still 0.
                    // InitializationLVar must therefore be non-null and non-empty.
                    initScript = "                    " + prof.InitializationLVar + " ! if{ 1 (>" + prof.InitializationLVar.Substring(1)+" \r\n " + initScript + "                   }  \r\n";
                    t.updateCode += initScript;
                }
                t.updateCode += script;
                t.updateCode += "                    }\r\n";
                if (syncScript.Length > 0)
                {
                    t.updateCode += syncScript;
                }
                t.updateCode += "                    }\r\n";
                c.useTemplate.Add(t);
                template.component.Add(c);
            }
            //now write the file
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true };
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });
            XmlSerializer serializer = new XmlSerializer(typeof(BvarHookTemplate));
            // Throws when melbetraTemplateFile is null; BSave_Click's catch reports that.
            using (StreamWriter streamWriter = new StreamWriter(melbetraTemplateFile.FullName, false))
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(streamWriter, settings))
                {
                    serializer.Serialize(xmlWriter, template, ns);
                }
            }
        }

        /// <summary>
        /// Finds the user configuration file and reads the package root from it. The store
        /// install's LocalCache wins over the roaming folder when both exist, because that search
        /// runs second and overwrites the result.
        /// </summary>
        private void ReadSimulatorPaths()
        {
            try
            {
                String userCfgLocation = null;
                String userCfgPath = null;

                //look for UserCfg.opt in the roaming application data folder
                string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (Directory.Exists(folder))
                {
                    folder = System.IO.Path.Combine(folder, "Microsoft Flight Simulator");
                    if (Directory.Exists(folder))
                    {
                        String ucpath = System.IO.Path.Combine(folder, "UserCfg.opt");
                        if (File.Exists(ucpath))
                        {
                            userCfgPath = ucpath != null ? ucpath : "";
                            userCfgLocation = folder;
                        }
                    }
                }

                DirectoryInfo packageFolder = new DirectoryInfo(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Packages"));
                if (packageFolder.Exists)
                {
                    // Wildcard match on the package family prefix; the first folder that holds the
                    // file wins.
                    DirectoryInfo[] packages = packageFolder.GetDirectories("Microsoft.FlightSimulator_*");
                    foreach (DirectoryInfo msstoreCommonFolder in packages)
                    {
                        String temp = System.IO.Path.Combine(msstoreCommonFolder.FullName, "LocalCache");
                        String ucpath = System.IO.Path.Combine(temp, "UserCfg.opt");
                        if (File.Exists(ucpath))
                        {
                            userCfgPath = ucpath != null ? ucpath : "";
                            userCfgLocation = temp;
                            break;
                        }
                    }
                }

                if (userCfgLocation != null && userCfgPath != null)
                {
                    string line;
                    using (StreamReader file = new StreamReader(userCfgPath))
                    {
                        while ((line = file.ReadLine()) != null)
                        {
                            // Example: the line InstalledPackagesPath "C:\Packages" has its quotes
                            // removed and is trimmed to C:\Packages, giving C:\Packages\Community
                            // and C:\Packages\Official. The first non-empty value ends the read.
                            if (line.Trim().StartsWith("InstalledPackagesPath "))
                            {
                                string s = line.Substring("InstalledPackagesPath ".Length).Replace("\"", "");
                                if (s.Length > 0)
                                {
                                    string path = s.Trim();
                                    CommunityFolder = System.IO.Path.Combine(path, "Community");
                                    OfficialFolder = System.IO.Path.Combine(path, "Official");
                                    break;
                                }
                            }
                        }
                    }
                }
                // Missing folders are only reported here; the caller continues and then fails when
                // it combines the null path.
                if (CommunityFolder == null)
                {
                    AaoMessageBox.Show(this, "Unable to find the Community folder!", "AAO", MessageBoxButton.OK);
                }
                if (OfficialFolder == null)
                {
                    AaoMessageBox.Show(this, "Unable to find the Official folder!", "AAO", MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown but not rethrown, so Loaded proceeds with whatever
                // folders were set.
                profile.logIt("Error when reading simulator paths: " + ex.Message);
                profile.logIt(ex.StackTrace);
                AaoMessageBox.Show(this, "Error when reading simulator paths: " + ex.Message, "AAO", MessageBoxButton.OK);
            }
        }

        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Any failure shows one activation-failed message, even after earlier steps have
        /// succeeded, so an injected template can stay in place when a later step throws.
        /// </summary>
        private void BSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Activation injects the hook only when it is not already enabled and the
                // behaviour file it includes can be written, then refreshes the button state
                // before writing the behaviour file.
                if (bEnable.IsEnabled && melbetraTemplateFile != null)
                {
                    InjectInInputTemplate();
                    CheckHookEnabled();
                }
                // Runs even when the hook is already enabled, so the behaviour file is rewritten
                // with the current profiles on every save.
                CreateBehaviorDef();
                CreateJson cJson = new CreateJson();
                // Needs melbetraPackageFolder, which stays null when the content-hooks package is
                // missing; the resulting exception is reported by the catch below.
                cJson.CreateFiles(melbetraPackageFolder.FullName);
                AaoMessageBox.Show(this, "BVar hook enabled\nProfiles activated." + (simRunning ? "\n\nMake sure to restart the simulator!" : ""), "AAO", MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                AaoMessageBox.Show(this, "Profile activation failed!\n" + ex.Message + "\n make sure that \"lorbysi-content-hooks\" exists in your Community folder!", "AAO", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Sorts the database list in place with the profiles' own ordering, so the stored order
        /// changes too. The rebuilt combo box has no selection, and the name box and mapping list
        /// stay empty until a profile is chosen again.
        /// </summary>
        private void PopulateComboBox()
        {
            cmbProfiles.Items.Clear();
            profile.bvarMappingsDB.mappingProfiles.Sort();
            foreach(BVarMappingProfile prof in profile.bvarMappingsDB.mappingProfiles)
            {
                cmbProfiles.Items.Add(prof);
            }
            tbNewProfile.Text = "";
            lbMappings.Items.Clear();
        }

        /// <summary>
        /// Shows the current profile's mappings in stored order; with no profile selected, the list
        /// stays empty.
        /// </summary>
        private void PopulateListBox()
        {
            lbMappings.Items.Clear();
            if (currentProfile != null)
            {
                foreach (LVarBVarMapping v in currentProfile.mappings)
                {
                    lbMappings.Items.Add(v);
                }
            }
        }

        /// <summary>
        /// List.Remove uses LVarBVarMapping.Equals, so the first equal entry is removed; any
        /// exception is swallowed.
        /// </summary>
        private void bDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (currentProfile != null && lbMappings.SelectedItem != null)
                {
                    currentProfile.mappings.Remove((LVarBVarMapping)lbMappings.SelectedItem);
                    PopulateListBox();
                }
            }
            catch {
            }
        }

        /// <summary>
        /// All three text fields must be non-empty and a profile must be selected; otherwise the
        /// click does nothing.
        /// </summary>
        private void bAddNewMap_Click(object sender, RoutedEventArgs e)
        {
            if (currentProfile != null && tbLVar.Text!= null && tbLVar.Text.Length >0 && tbBVarGet.Text!= null && tbBVarGet.Text.Length >0 && tbBVarSet.Text!= null && tbBVarSet.Text.Length >0)
            {
                LVarBVarMapping map = new LVarBVarMapping();
                // Middle dots in the fields become spaces before the values are stored.
                map.LVarGetVariable = tbLVar.Text.Replace("·", " ");
                map.BVarGetVariable = tbBVarGet.Text.Replace("·", " ");
                map.BVarSetVariable = tbBVarSet.Text.Replace("·", " ");
                map.initializeVar=cbInitLvar.IsChecked.Value;
                map.synchronizeVar = cbSyncLvar.IsChecked.Value;
                bool found = false;
                // Duplicate check via Equals: an equal mapping is not added again, yet the fields
                // are still cleared and configChanged is set.
                foreach (LVarBVarMapping m in currentProfile.mappings)
                {
                    if (m.Equals(map))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    currentProfile.mappings.Add(map);
                }
                tbLVar.Text = "";
                tbBVarGet.Text = "";
                tbBVarSet.Text = "";
                cbInitLvar.IsChecked = false;
                profile.configChanged = true;
                PopulateListBox();
            }
        }

        /// <summary>
        /// Replaces the mapping loaded by a double-click. The old entry is removed before the
        /// duplicate check, so if the edited values equal another existing mapping, the list ends
        /// up one shorter. Without a prior double-click (oldMap null), nothing happens.
        /// </summary>
        private void bOverwrite_Click(object sender, RoutedEventArgs e)
        {
            if (currentProfile != null && oldMap != null && tbLVar.Text != null && tbLVar.Text.Length > 0 && tbBVarGet.Text != null && tbBVarGet.Text.Length > 0 && tbBVarSet.Text != null && tbBVarSet.Text.Length > 0)
            {
                currentProfile.mappings.Remove(oldMap);
                // Cleared so a second click cannot remove the same entry again.
                oldMap = null;
                LVarBVarMapping map = new LVarBVarMapping();
                map.LVarGetVariable = tbLVar.Text.Replace("·", " ");
                map.BVarGetVariable = tbBVarGet.Text.Replace("·", " ");
                map.BVarSetVariable = tbBVarSet.Text.Replace("·", " ");
                map.initializeVar = cbInitLvar.IsChecked.Value;
                map.synchronizeVar = cbSyncLvar.IsChecked.Value;
                bool found = false;
                foreach (LVarBVarMapping m in currentProfile.mappings)
                {
                    if (m.Equals(map))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    currentProfile.mappings.Add(map);
                }
                tbLVar.Text = "";
                tbBVarGet.Text = "";
                tbBVarSet.Text = "";
                cbInitLvar.IsChecked = false;
                profile.configChanged = true;
                PopulateListBox();
            }
        }

        /// <summary>
        /// Loads the selected mapping into the editor and remembers it as oldMap, the entry
        /// bOverwrite_Click replaces.
        /// </summary>
        private void lbMappings_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (lbMappings.SelectedItem != null)
            {
                oldMap = (LVarBVarMapping)lbMappings.SelectedItem;
                tbLVar.Text = oldMap.LVarGetVariable;
                tbBVarGet.Text = oldMap.BVarGetVariable;
                tbBVarSet.Text = oldMap.BVarSetVariable;
                cbInitLvar.IsChecked = oldMap.initializeVar;
                cbSyncLvar.IsChecked = oldMap.synchronizeVar;
            }
        }

        /// <summary>
        /// Dropping oldMap means a later overwrite does nothing until another double-click.
        /// </summary>
        private void bClear_Click(object sender, RoutedEventArgs e)
        {
            oldMap = null;
            tbLVar.Text = "";
            tbBVarGet.Text = "";
            tbBVarSet.Text = "";
            cbInitLvar.IsChecked = false;
            cbSyncLvar.IsChecked = false;
        }

        /// <summary>
        /// Creates an empty profile with a fresh Guid, the key that import matches on; names may
        /// repeat. The rebuilt combo box lists the new profile but does not select it.
        /// </summary>
        private void bAddNew_Click(object sender, RoutedEventArgs e)
        {
            if(tbNewProfile.Text!= null && tbNewProfile.Text.Length > 0)
            {
                BVarMappingProfile prof = new BVarMappingProfile();
                prof.guid = Guid.NewGuid();
                prof.name= tbNewProfile.Text;
                prof.mappings = new List<LVarBVarMapping>();
                profile.bvarMappingsDB.mappingProfiles.Add(prof);
                profile.configChanged = true;
                PopulateComboBox();
            }
        }

        /// <summary>
        /// Null selections, raised when PopulateComboBox clears the items, are ignored, so
        /// currentProfile keeps its last value.
        /// </summary>
        private void cmbProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbProfiles.SelectedItem != null)
            {
                currentProfile = (BVarMappingProfile)cmbProfiles.SelectedItem;
                tbNewProfile.Text = currentProfile.name;
                PopulateListBox();
            }
        }

        /// <summary>
        /// Removes the profile by reference from the database; the rebuilt combo box then has no
        /// selection.
        /// </summary>
        private void bDeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            if (currentProfile != null)
            {
                profile.bvarMappingsDB.mappingProfiles.Remove(currentProfile);
                profile.configChanged = true;
                PopulateComboBox();
            }
        }

        /// <summary>
        /// currentProfile is reset because the combo box is rebuilt without a selection.
        /// </summary>
        private void bRenameProfile_Click(object sender, RoutedEventArgs e)
        {
            if(currentProfile != null && tbNewProfile.Text != null && tbNewProfile.Text.Length > 0)
            {
                currentProfile.name = tbNewProfile.Text;
                currentProfile = null;
                profile.configChanged = true;
                PopulateComboBox();
            }
        }

        /// <summary>
        /// Serializes only the selected profile, including its guid, so importing the file later
        /// replaces this profile rather than adding a copy.
        /// </summary>
        private void bExport_Click(object sender, RoutedEventArgs e)
        {
            if(currentProfile != null)
            {
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.FileName = "BvarMappingExport.xml";
                sfd.DefaultExt = ".xml";
                sfd.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                sfd.Filter = "AAO BvarMappings (.xml)|*.xml";
                if (sfd.ShowDialog() == true)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(BVarMappingProfile));
                    using (StreamWriter sw = new StreamWriter(sfd.FileName))
                    {
                        serializer.Serialize(sw, currentProfile);
                    }
                    TimedMessageBox.ShowDialog(this, "Export finished", 3);
                }
            }
        }

        /// <summary>
        /// Reads one profile. A file that fails to deserialize, or that lacks a name or mapping
        /// list, is ignored without a message.
        /// </summary>
        private void bImport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.FileName = "*.xml";
            ofd.DefaultExt = ".xml";
            ofd.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            ofd.Filter = "AAO BvarMappings (.xml)|*.xml";
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(BVarMappingProfile));

                    BVarMappingProfile newProfile = null;
                    using (StreamReader sr = new StreamReader(ofd.FileName))
                    {
                        try
                        {
                            newProfile = (BVarMappingProfile)deserializer.Deserialize(sr);
                        }
                        catch
                        {
                        }
                    }

                    if (newProfile != null && newProfile.name != null && newProfile.mappings != null)
                    {
                        //replace an existing profile with the same id
                        foreach(BVarMappingProfile bProf in profile.bvarMappingsDB.mappingProfiles)
                        {
                            // Only the first profile with a matching guid is replaced. Breaking
                            // right after Remove is required, because changing the list would make
                            // the foreach throw on its next step.
                            if (bProf.guid.Equals(newProfile.guid))
                            {
                                profile.bvarMappingsDB.mappingProfiles.Remove(bProf);
                                break;
                            }
                        }

                        // Added at the end; PopulateComboBox then sorts it into place.
                        profile.bvarMappingsDB.mappingProfiles.Add(newProfile);
                        TimedMessageBox.ShowDialog(this, "Import complete.", 3);
                        profile.configChanged = true;
                        PopulateComboBox();
                    }
                }
                catch (Exception ex)
                {
                    TimedMessageBox.ShowDialog(this, "Import failed: "+ex.Message, 3);
                }
            }
        }

        /// <summary>
        /// Only edits the template, since the behaviour file is written by save; the buttons
        /// refresh only when the box returns OK.
        /// </summary>
        private void bEnable_Click(object sender, RoutedEventArgs e)
        {
            InjectInInputTemplate();
            if (AaoMessageBox.Show(this, "BVar hook enabled", "AAO", MessageBoxButton.OK) == MessageBoxResult.OK)
            {
                CheckHookEnabled();
            }
        }

        /// <summary>
        /// Restores the backup by deleting the current template and moving the _orig copy over it.
        /// Without a backup, the click does nothing and shows no message. After the move the backup
        /// is gone, so the next enable makes a new one.
        /// </summary>
        private void bDisable_Click(object sender, RoutedEventArgs e)
        {
            String originalFileName = InputTemplateFile.FullName + "_orig";
            if (File.Exists(originalFileName))
            {
                InputTemplateFile.Delete();
                File.Move(originalFileName, InputTemplateFile.FullName);
                if (AaoMessageBox.Show(this, "BVar hook disabled", "AAO", MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    CheckHookEnabled();
                }
            }
        }

        /// <summary>
        /// Both markers present means the hook is active: enable off, disable on. Otherwise it is
        /// the reverse, and any _orig copy is deleted so the next injection backs up the current
        /// file; a failed delete is ignored.
        /// </summary>
        private void CheckHookEnabled()
        {
            String temerPlateString = File.ReadAllText(InputTemplateFile.FullName, Encoding.UTF8);
            bool isIncluded = temerPlateString.Contains("<Include ModelBehaviorFile=\"MELBETRA_Lvar_To_Bvar.xml\" />");
            bool isUseTemplate = temerPlateString.Contains("<UseTemplate Name=\"AAO_Lvar_To_Bvar_Handler\" />");
            if (isIncluded && isUseTemplate)
            {
                bEnable.IsEnabled = false;
                bDisable.IsEnabled = true;
            }
            else
            {
                bEnable.IsEnabled = true;
                bDisable.IsEnabled = false;
                String originalFileName = InputTemplateFile.FullName + "_orig";
                if (File.Exists(originalFileName))
                {
                    try
                    {
                        File.Delete(originalFileName);
                    }
                    catch {
                    }
                }
            }
        }

        /// <summary>
        /// Puts the caret at the end of the edited box and clears varTree, so the next picker click
        /// does not close this window again.
        /// </summary>
        private void VarTree_Closed(object sender, EventArgs e)
        {
            currentBox.CaretIndex = currentBox.Text.Length;
            currentBox.Focus();
            varTree = null;
        }

        /// <summary>
        /// Tag ids look like "Tag NAME X": every #NAME# in the box is replaced by X with its first
        /// and last characters dropped, so "Tag T1 [abc]" turns #T1# into abc. Other ids are
        /// wrapped in parentheses as needed, so B:FOO becomes (B:FOO), and inserted at the saved
        /// caret. A caret past the text end or a short tag id throws and is swallowed.
        /// </summary>
        private void VarTree_OnItemSelected(EventTreeSelection _args)
        {
            try
            {
                if (_args.eventId.StartsWith("Tag"))
                {
                    string[] s = _args.eventId.Split(' ');
                    string tag = "#" + s[1] + "#";
                    string code = s[2].Substring(1, s[2].Length - 2);
                    currentBox.Text = currentBox.Text.Replace(tag, code);
                }
                else
                {
                    string s = _args.eventId.Trim();
                    if (!s.StartsWith("("))
                    {
                        s = "(" + s;
                    }
                    if (!s.EndsWith(")"))
                    {
                        s = s + ")";
                    }
                    currentBox.Text = currentBox.Text.Insert(tbScriptCaret, s);
                }
            }
            catch { }
        }

        /// <summary>
        /// Records the caret of currentBox rather than the sender, and only once a picker has set
        /// currentBox.
        /// </summary>
        private void tbLVar_LostFocus(object sender, RoutedEventArgs e)
        {
            if (currentBox != null)
            {
                tbScriptCaret = currentBox.CaretIndex;
            }
        }

        /// <summary>
        /// Needs the packages path and an idle worker. The shared BVar list is emptied first so
        /// scan results replace it, while the tag and variable lists only grow.
        /// </summary>
        private void bScan_Click(object sender, RoutedEventArgs e)
        {
            if (profile.MsfsPackagesPath != null && !hvarWorker.IsBusy)
            {
                lvarDefMsg = new TimedMessageBox("Collecting BVars, please wait", 0);
                lvarDefMsg.Owner = this;
                lvarDefMsg.Show();
                MsfsHTMLEvents.Instance.bvars.Clear();
                hvarWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the UI thread and sorts each result string without duplicates: B reads and
        /// writes go into bvars, Tag entries into htmlEvents, and other strings without # or a
        /// backslash into simVars.
        /// </summary>
        private void HvarWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && e.Result != null)
            {
                foreach (String s in (List<String>)e.Result)
                {
                    if (s.StartsWith("(B:") || s.StartsWith("(>B:"))
                    {
                        if (!MsfsHTMLEvents.Instance.bvars.Contains(s))
                        {
                            MsfsHTMLEvents.Instance.bvars.Add(s);
                        }
                    }
                    else if (s.StartsWith("Tag"))
                    {
                        if (!MsfsHTMLEvents.Instance.htmlEvents.Contains(s))
                        {
                            MsfsHTMLEvents.Instance.htmlEvents.Add(s);
                        }
                    }
                    else if (!s.Contains("#") && !s.Contains("\\"))
                    {
                        // The name sits after the first colon and ends at the next colon, else at
                        // the first comma, else at the first ')'. For "(A:PLANE ALTITUDE, feet)":
                        // c1 = 2, there is no second colon and the comma is at 17, so the name is
                        // PLANE ALTITUDE.
                        int c1 = s.IndexOf(":");
                        int c2 = s.IndexOf(":", c1 + 1);
                        if (c2 < 0)
                        {
                            c2 = s.IndexOf(",");
                        }

                        if (c2 < 0)
                        {
                            c2 = s.IndexOf(")");
                        }
                        String varName = s.Substring(c1 + 1, c2 - c1 - 1);
                        // Names FlightSimVariableList already knows are skipped, as are strings
                        // already in simVars.
                        if (!(FlightSimVariableList.Instance.IsSimVariable(varName) || MsfsHTMLEvents.Instance.simVars.Contains(s)))
                        {
                            MsfsHTMLEvents.Instance.simVars.Add(s);
                        }
                    }
                }
                MsfsHTMLEvents.Instance.bvars.Sort();
                lvarDefMsg.Close();
            }
            // On error the wait message is closed here; on success it was closed above, and the
            // picker buttons get the dark-blue colour that lets them open.
            if (e.Error != null)
            {
                lvarDefMsg.Close();
                TimedMessageBox.Show(this, "Error: " + e.Error.Message, 3);
            }
            else
            {
                bScan.Background = Brushes.Black;
                bBvarGet.Background = Brushes.DarkBlue;
                bBvarSet.Background = Brushes.DarkBlue;
                TimedMessageBox.Show(this, "BVars collected!", 3);
            }
        }

        /// <summary>
        /// Runs on a worker thread and touches no controls; its list becomes e.Result for the
        /// completion handler.
        /// </summary>
        private void HvarWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            MsfsBVarFinder finder = new MsfsBVarFinder();
            e.Result = finder.ScanForVars(profile.MsfsPackagesPath);
        }

        /// <summary>
        /// Opens only when bBvarGet is not black; Loaded and a finished scan set it to dark blue.
        /// This picker is filtered to BVar set entries and writes into tbBVarSet through
        /// VarTree_OnItemSelected while it is shown modally.
        /// </summary>
        private void bBvarSet_Click(object sender, RoutedEventArgs e)
        {
            if (bBvarGet.Background == Brushes.Black)
            {
                return;
            }

            if (varTree != null)
            {
                varTree.Close();
            }
            currentBox = tbBVarSet;
            varTree = new VariableTree(includeSimvars: false, includeHVars: false, includeTags: false, includeUndocumented: false, includeLVars: false, includeBVarGet: false, includeBVarSet: true, includeArrays: false);
            varTree.OnItemSelected += new VariableTree.ItemSelected(VarTree_OnItemSelected);
            varTree.Closed += VarTree_Closed;
            varTree.ShowDialog();
        }

        /// <summary>
        /// Same gate as the set picker; this one lists LVars and BVar reads and writes into
        /// tbBVarGet.
        /// </summary>
        private void bBvarGet_Click(object sender, RoutedEventArgs e)
        {
            if (bBvarGet.Background == Brushes.Black)
            {
                return;
            }

            if (varTree != null)
            {
                varTree.Close();
            }
            currentBox = tbBVarGet;
            varTree = new VariableTree(includeSimvars: false, includeHVars: false, includeTags: false, includeUndocumented: false, includeLVars: true, includeBVarGet: true, includeBVarSet: false, includeArrays: false);
            varTree.OnItemSelected += new VariableTree.ItemSelected(VarTree_OnItemSelected);
            varTree.Closed += VarTree_Closed;
            varTree.ShowDialog();
        }

        /// <summary>
        /// Checking init or sync unchecks the other. In CreateBehaviorDef, init lines run until the
        /// init LVar is set, while sync lines run on each active update.
        /// </summary>
        private void cbInitLvar_Click(object sender, RoutedEventArgs e)
        {
            if (cbInitLvar.IsChecked.Value)
            {
                cbSyncLvar.IsChecked = false;
            }
        }

        private void cbSyncLvar_Click(object sender, RoutedEventArgs e)
        {
            if (cbSyncLvar.IsChecked.Value) {
                cbInitLvar.IsChecked = false;
            }
        }
    }
}
