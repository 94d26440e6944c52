/*
 * Reads, writes, backs up and restores the profile's XML databases, and answers lookups into them.
 * ReadDatabaseXML loads each file through ReadXml, which gives null for a missing, empty or
 * unreadable file, and then puts empty lists in place of null ones, so the lookup methods can
 * assume non-null collections. WriteXML writes every file through WriteXmlFile under saveLock.
 * Script edits go to a temporary file first and are taken in by the next full save, and cached
 * script code is dropped whenever a script changes. Once RestoreDBBackup has run, full saves write
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using TormeLia.AircraftInterfaces;
using TormeLia.MsfsBvarHook;
using TormeLia.SaitekPanels;
using TormeLia.SaitekPanels.XmlConfiguration;
using TormeLia.Scripting;
using TormeLia.SimConnectDefinitions;
using TormeLia.VirtualGauges;
using TormeLia.WearAndTear;

namespace TormeLia
{
    /// <summary>
    /// The databases the profile holds and hands out, each kept as an XML file in configPath.
    /// </summary>
    public partial class Definitions
    {
        private const string configDbFile = "ConfigurationDatabase.xml";
        private const string scriptsDbFile = "UserScripts.xml";
        private const string tempScriptsDbFile = "UserScripts.tmp.xml";
        private const string customEventsDbFile = "CustomEventDatabase.xml";
        private const string blacklistFile = "DeviceBlacklist.xml";
        private const string bvarMappingsFile = "BVarMappingDatabase.xml";
        private const string wtTemplatesFile = "WTTemplateDb.xml";
        private const string desktopWebsFile = "DesktopWebList.xml";
        private const string desktopWebTemplatesFile = "DesktopWebTemplateList.xml";
        private const string acSdkModulesFile = "AircraftSdkDb.xml";
        /// <summary>
        /// The files CreateDBBackup zips; neither the temporary scripts file nor AircraftSdkDb.xml,
        /// which is read from the program folder, is among them.
        /// </summary>
        private static readonly string[] databaseFiles = { settingsFileName, configDbFile, scriptsDbFile, customEventsDbFile, blacklistFile,
            bvarMappingsFile, wtTemplatesFile, desktopWebsFile, desktopWebTemplatesFile };

        public ConfigurationDatabase configDb;
        public UserScripts scriptDB;
        public CustomEventDatabase custEvtDb;
        public DeviceBlacklist deviceBlacklist;
        public BVarMappingDatabase bvarMappingsDB;
        public WTTemplateDb wtTemplatesDB;
        public AircraftSdkDb acSdkModulesDb;
        public DesktopWebList DesktopWebs;
        public List<DesktopWebTemplate> DesktopWebTemplates;
        /// <summary>
        /// Built on first use by axisDefinitions.
        /// </summary>
        private List<GlobalAxis> _axisDefinitions;
        public GaugesDefinitionFile melbetraGauges;
        public GaugesDefinitionFile saitekGauges;
        public GaugesDefinitionFile userGauges;

        /// <summary>
        /// Script code by script id; every method that touches it locks on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, string> scriptCache = new Dictionary<string, string>();
        /// <summary>
        /// Taken by WriteXML and RestoreDBBackup, so a save cannot write files while a backup is
        /// being extracted over them.
        /// </summary>
        private readonly object saveLock = new object();
        /// <summary>Set by RestoreDBBackup: the restored files are not written over.</summary>
        private bool restored;

        #region Read / write
        /// <summary>
        /// (Re)reads every database from its file; a missing or unreadable file gives an empty one.
        /// </summary>
        public void ReadDatabaseXML()
        {
            configDb = ReadXml<ConfigurationDatabase>(configDbFile);
            if (configDb == null)
                configDb = new ConfigurationDatabase() { midiVersion = MidiVersion };
            if (configDb.acConfigs == null) configDb.acConfigs = new List<AircraftConfiguration>();
            if (configDb.templates == null) configDb.templates = new List<AircraftConfiguration>();
            // Configurations and templates from a file with an older MIDI version get their MIDI
            // channels raised once, and the stored version is then set to MidiVersion so the next
            // read does not raise them again. A new database starts at MidiVersion and is never
            // raised.
            if (configDb.midiVersion < MidiVersion)
            {
                foreach (AircraftConfiguration ac in configDb.acConfigs.Concat(configDb.templates))
                    RaiseMidiChannels(ac);
                configDb.midiVersion = MidiVersion;
            }

            // The temporary scripts file holds script edits written since the last full save.
            scriptDB = ReadXml<UserScripts>(tempScriptsDbFile) ?? ReadXml<UserScripts>(scriptsDbFile) ?? new UserScripts();
            // A scripts database without a user script list is one from before scripts had their
            // own file: the lists still held by the settings are moved over, each only where the
            // database has none.
            if (scriptDB.userScripts == null)
            {
                scriptDB.userScripts = parameters.userScripts ?? new List<Script>();
                if (scriptDB.globalScripts == null) scriptDB.globalScripts = parameters.globalScripts;
                if (scriptDB.userScriptGroups == null) scriptDB.userScriptGroups = parameters.userScriptGroups;
            }
            if (scriptDB.globalScripts == null) scriptDB.globalScripts = new List<AutoScript>();
            if (scriptDB.userScriptGroups == null) scriptDB.userScriptGroups = new List<string>();
            // Scripts live in their own database; the settings file no longer carries them.
            parameters.userScripts = null;
            parameters.globalScripts = null;
            parameters.userScriptGroups = null;
            // The cache may hold code from the scripts read before, so it is cleared once the new
            // database is in place.
            ResetScriptCache();

            // The other databases follow the same pattern: an empty object when the file gives
            // nothing, then null lists replaced by empty ones.
            custEvtDb = ReadXml<CustomEventDatabase>(customEventsDbFile) ?? new CustomEventDatabase();
            if (custEvtDb.customEvents == null) custEvtDb.customEvents = new List<FlightSimEvent>();
            if (custEvtDb.customVariables == null) custEvtDb.customVariables = new List<FlightSimVariable>();

            deviceBlacklist = ReadXml<DeviceBlacklist>(blacklistFile) ?? new DeviceBlacklist();
            if (deviceBlacklist.devices == null) deviceBlacklist.devices = new List<DisabledJoystick>();

            bvarMappingsDB = ReadXml<BVarMappingDatabase>(bvarMappingsFile) ?? new BVarMappingDatabase();
            if (bvarMappingsDB.mappingProfiles == null) bvarMappingsDB.mappingProfiles = new List<BVarMappingProfile>();

            wtTemplatesDB = ReadXml<WTTemplateDb>(wtTemplatesFile) ?? new WTTemplateDb();
            if (wtTemplatesDB.templates == null) wtTemplatesDB.templates = new List<WTConfig>();

            DesktopWebs = ReadXml<DesktopWebList>(desktopWebsFile) ?? new DesktopWebList();
            if (DesktopWebs.FipsList == null) DesktopWebs.FipsList = new List<DesktopWebDef>();
            DesktopWebTemplateList dwt = ReadXml<DesktopWebTemplateList>(desktopWebTemplatesFile);
            // The file stores the templates inside a DesktopWebTemplateList, but only the bare
            // list is kept; WriteDatabases wraps it again.
            DesktopWebTemplates = dwt != null && dwt.layouts != null ? dwt.layouts : new List<DesktopWebTemplate>();

            // The aircraft SDK modules ship with the program.
            acSdkModulesDb = ReadXmlFile<AircraftSdkDb>(Path.Combine(loadedDir, acSdkModulesFile)) ?? new AircraftSdkDb();
            if (acSdkModulesDb.Modules == null) acSdkModulesDb.Modules = new List<AircraftSdkModule>();

            // The MIDI channel raise above leaves configChanged false as well.
            configChanged = false;
        }

        /// <summary>
        /// Writes the settings and every database; the temporary scripts file is then no longer needed.
        /// </summary>
        public void WriteXML()
        {
            // Held for the whole write, so RestoreDBBackup cannot extract files midway through a
            // save.
            lock (saveLock)
            {
                WriteDatabases();
            }
        }

        /// <summary>
        /// Each file is written on its own: one that fails is logged and the others are still
        /// written; configChanged is cleared only when all of them were.
        /// </summary>
        private void WriteDatabases()
        {
            // After a restore nothing is written, so the restored files are not replaced by the
            // older profile still in memory; configChanged is left as it was.
            if (restored)
                return;
            // With &= the Save call on the right always runs, so every file is still attempted
            // after an earlier one fails.
            bool ok = Save(settingsFileName, WriteParameters);
            ok &= Save(configDbFile, () => WriteXmlFile(configDbFile, configDb));
            // The temporary scripts file is deleted only after the full scripts file has been
            // written, so a failed write keeps the pending edits for the next ReadDatabaseXML.
            if (Save(scriptsDbFile, () => WriteXmlFile(scriptsDbFile, scriptDB)))
            {
                string tmp = Path.Combine(configPath, tempScriptsDbFile);
                if (File.Exists(tmp))
                    File.Delete(tmp);
            }
            else
            {
                ok = false;
            }
            ok &= Save(customEventsDbFile, () => WriteXmlFile(customEventsDbFile, custEvtDb));
            ok &= Save(blacklistFile, () => WriteXmlFile(blacklistFile, deviceBlacklist));
            ok &= Save(bvarMappingsFile, () => WriteXmlFile(bvarMappingsFile, bvarMappingsDB));
            ok &= Save(wtTemplatesFile, () => WriteXmlFile(wtTemplatesFile, wtTemplatesDB));
            ok &= Save(desktopWebsFile, () => WriteXmlFile(desktopWebsFile, DesktopWebs));
            // The bare template list is wrapped again to get the layout of its file.
            ok &= Save(desktopWebTemplatesFile, () => WriteXmlFile(desktopWebTemplatesFile, new DesktopWebTemplateList() { layouts = DesktopWebTemplates }));
            if (ok)
                configChanged = false;
        }

        /// <summary>
        /// Runs one write and reports whether it got through. The inner exception's message is
        /// logged when there is one, because XmlSerializer wraps the cause of a serialization error
        /// in an InvalidOperationException.
        /// </summary>
        private bool Save(string name, Action write)
        {
            try
            {
                write();
                return true;
            }
            catch (Exception ex)
            {
                logIt("Could not write " + name + ": " + (ex.InnerException ?? ex).Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the scripts database to its temporary file, so script edits survive until the
        /// next full save.
        /// </summary>
        public void WriteTempScriptsDatabase()
        {
            // Unlike the writes in WriteDatabases, this one is not wrapped in Save, so an
            // exception from it reaches the caller.
            WriteXmlFile(tempScriptsDbFile, scriptDB);
        }

        /// <summary>
        /// Writes the profile as it stands (script edits held in the temporary scripts file too),
        /// then zips the settings and databases into the documents folder and returns the zip's path.
        /// </summary>
        public string CreateDBBackup()
        {
            // Written first so the zip holds the current state; after a restore WriteXML writes
            // nothing, and the restored files are zipped as they are.
            WriteXML();
            // Named by local time down to the second; ZipArchiveMode.Create fails when a file of
            // that name already exists.
            string backup = Path.Combine(documentsPath, "TormeLia_Backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip");
            using (ZipArchive zip = ZipFile.Open(backup, ZipArchiveMode.Create))
            {
                foreach (string name in databaseFiles)
                {
                    string file = Path.Combine(configPath, name);
                    // Files not written yet are left out, and each entry is named by the bare file
                    // name, so extracting puts it straight into configPath.
                    if (File.Exists(file))
                        zip.CreateEntryFromFile(file, name);
                }
            }
            return backup;
        }

        /// <summary>
        /// Extracts a backup over the settings and databases and drops the temporary scripts file
        /// of the old profile. The profile in memory is then older than its files: it is no longer
        /// written, and the program ends.
        /// </summary>
        public void RestoreDBBackup(string fileName)
        {
            lock (saveLock)
            {
                using (FileStream zipToOpen = new FileStream(fileName, FileMode.Open))
                {
                    using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Read, false))
                    {
                        // Set before any file is touched, so even a restore that fails partway
                        // blocks later saves over the half-restored files.
                        restored = true;
                        // Otherwise the temporary scripts file would be read instead of the
                        // restored UserScripts.xml on the next ReadDatabaseXML.
                        File.Delete(Path.Combine(configPath, tempScriptsDbFile));
                        foreach (ZipArchiveEntry e1 in archive.Entries)
                        {
                            // A failure on one entry is swallowed and the next entry is still
                            // extracted, so a restore can end with only some of the files
                            // replaced.
                            try
                            {
                                // The trailing separator keeps a sibling folder from passing the
                                // prefix test: with configPath ...\Cfg, an entry resolving to
                                // ...\CfgOld\a.xml fails against ...\Cfg\.
                                string baseDir = Path.GetFullPath(Path.Combine(configPath, "."));
                                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                {
                                    baseDir += Path.DirectorySeparatorChar;
                                }
                                string zipDest = Path.GetFullPath(Path.Combine(configPath, e1.FullName));
                                // Entries whose full path resolves outside configPath, such as
                                // names with ..\ segments, are skipped; the comparison ignores
                                // case, as Windows paths do.
                                if (!zipDest.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }
                                FileInfo fi = new FileInfo(zipDest);
                                if (fi.Exists)
                                {
                                    fi.Delete();
                                }
                                e1.ExtractToFile(zipDest, true);
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a database by file name from configPath.
        /// </summary>
        private T ReadXml<T>(string name) where T : class
        {
            return ReadXmlFile<T>(Path.Combine(configPath, name));
        }

        private T ReadXmlFile<T>(string file) where T : class
        {
            try
            {
                // A missing or zero-length file gives null without a log line; the callers put an
                // empty database in its place.
                if (!File.Exists(file) || new FileInfo(file).Length == 0)
                    return null;
                XmlSerializer xs = new XmlSerializer(typeof(T));
                using (StreamReader sr = new StreamReader(file))
                {
                    return (T)xs.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                // An unreadable file is logged and also gives null, so one broken database leaves
                // the others loading.
                logIt("Could not read " + file + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>Writes through a temporary file, so a failed write leaves the old file in place.</summary>
        private void WriteXmlFile<T>(string name, T data)
        {
            // A null database writes nothing and leaves its file as it is.
            if (data == null)
                return;
            string file = Path.Combine(configPath, name);
            // The data is serialized to name.new first, and the old file is deleted only after
            // that has finished; then the new file takes its name. Between Delete and Move only
            // the .new file exists.
            string tmp = file + ".new";
            XmlSerializer xs = new XmlSerializer(typeof(T));
            using (StreamWriter sw = new StreamWriter(tmp, false, System.Text.Encoding.UTF8))
            {
                xs.Serialize(sw, data);
            }
            if (File.Exists(file))
                File.Delete(file);
            File.Move(tmp, file);
        }

        /// <summary>Files of MIDI version 0 count channels one lower (see the template importer).</summary>
        private static void RaiseMidiChannels(AircraftConfiguration ac)
        {
            // Only bindings on a MIDI device (id above 0) and their combined keys are raised, each
            // by one: channel 3 becomes 4. Bindings with a device id of 0 or less keep their
            // channel.
            if (ac.buttons != null)
            {
                foreach (GlobalHotkey ghk in ac.buttons)
                {
                    if (ghk.midiDeviceId > 0)
                        ghk.midiChannel += 1;
                    if (ghk.combinedKey != null && ghk.combinedKey.midiDeviceId > 0)
                        ghk.combinedKey.midiChannel += 1;
                }
            }
            if (ac.axis != null)
            {
                foreach (GlobalAxis ga in ac.axis)
                {
                    if (ga.midiDeviceId > 0)
                        ga.midiChannel += 1;
                    if (ga.combinedKey != null && ga.combinedKey.midiDeviceId > 0)
                        ga.combinedKey.midiChannel += 1;
                }
            }
        }
        #endregion

        /// <summary>One unassigned axis binding per simulator axis, built when first asked for (it is only shown by the axis dialogs).</summary>
        public List<GlobalAxis> axisDefinitions
        {
            get
            {
                // Built from FlightSimAxisList.Axis once and then reused, so later changes to that
                // list do not show here.
                if (_axisDefinitions == null)
                {
                    List<GlobalAxis> list = new List<GlobalAxis>();
                    foreach (FlightSimAxis axis in FlightSimAxisList.Axis)
                        list.Add(new GlobalAxis(axis, "", Guid.Empty, "", -1, -1, -1, null, 1, null));
                    _axisDefinitions = list;
                }
                return _axisDefinitions;
            }
        }

        #region Aircraft configurations and templates
        public AircraftConfiguration GetConfig(string aircraftId)
        {
            if (aircraftId == null)
                return null;
            // The first configuration whose id matches exactly (Equals on strings is
            // case-sensitive); null for a null id or no match.
            return configDb.acConfigs.Find(c => aircraftId.Equals(c.aircraftId));
        }

        /// <summary>The master configuration of an air file: one that does not itself load from a master.</summary>
        public AircraftConfiguration GetConfigByAirfileId(string airFileId)
        {
            if (string.IsNullOrEmpty(airFileId))
                return null;
            // Configurations that load from a master are skipped, so this returns the master
            // itself, the first one when several match.
            return configDb.acConfigs.Find(c => !c.loadFromMaster && airFileId.Equals(c.airFileId));
        }

        public AircraftConfiguration GetTemplate(string templateId)
        {
            if (templateId == null)
                return null;
            return configDb.templates.Find(c => templateId.Equals(c.aircraftId));
        }

        public void DeleteTemplate(string templateId)
        {
            // Removes every template with the id and sets configChanged only when at least one
            // went; a null id removes nothing.
            if (configDb.templates.RemoveAll(c => templateId != null && templateId.Equals(c.aircraftId)) > 0)
                configChanged = true;
        }

        public DesktopWebTemplate GetAppWebTemplate(Guid guid)
        {
            return DesktopWebTemplates.Find(t => t.guid.Equals(guid));
        }
        #endregion

        #region Scripts
        public List<Script> UserScripts { get { return scriptDB.userScripts; } }
        public List<AutoScript> GlobalScripts { get { return scriptDB.globalScripts; } }
        public List<string> UserScriptGroups { get { return scriptDB.userScriptGroups; } }
        /// <summary>
        /// Built anew on each call by filtering the user scripts.
        /// </summary>
        public List<Script> BipScripts { get { return GetScriptsInGroup(BIP_SCRIPT_GROUP); } }

        /// <summary>The declared groups and every group a script uses, sorted.</summary>
        public List<string> AllScriptGroups
        {
            get
            {
                // The SortedSet drops duplicates, and null groups are skipped: declared {"B","A"}
                // plus a script in "A" give ["A","B"].
                SortedSet<string> groups = new SortedSet<string>(UserScriptGroups.Where(g => g != null));
                foreach (Script s in UserScripts)
                {
                    if (s.group != null)
                        groups.Add(s.group);
                }
                return groups.ToList();
            }
        }

        public Script GetScript(string scriptId)
        {
            if (scriptId == null)
                return null;
            return UserScripts.Find(s => scriptId.Equals(s.scriptId));
        }

        public bool IsScript(string scriptId)
        {
            return GetScript(scriptId) != null;
        }

        /// <summary>The code of a script, "" if there is none; kept in a cache until ResetScriptCache.</summary>
        public string GetScriptCode(string scriptId)
        {
            // A null id gives "" without touching the cache.
            if (scriptId == null)
                return "";
            lock (scriptCache)
            {
                if (scriptCache.TryGetValue(scriptId, out string code))
                    return code;
                Script s = GetScript(scriptId);
                code = s != null && s.script != null ? s.script : "";
                // Code is cached only for scripts that exist, so an id asked for before its script
                // is added is looked up again later; an existing script with null code is cached
                // as "".
                if (s != null)
                    scriptCache[scriptId] = code;
                return code;
            }
        }

        public void ResetScriptCache()
        {
            lock (scriptCache)
            {
                scriptCache.Clear();
            }
        }

        public List<Script> GetScriptsInGroup(string group)
        {
            // A null group matches nothing; it does not select the scripts that have no group.
            return UserScripts.FindAll(s => group != null && group.Equals(s.group));
        }

        /// <summary>Adds a script unless its id is taken (then false); addGroup declares its group too.</summary>
        public bool AddNewScript(Script script, bool addGroup, bool writeDatabase)
        {
            // A null script or an id already taken adds nothing and gives false.
            if (script == null || IsScript(script.scriptId))
                return false;
            UserScripts.Add(script);
            if (addGroup && script.group != null && !UserScriptGroups.Contains(script.group))
                UserScriptGroups.Add(script.group);
            // Drops any code cached under the id, so the next GetScriptCode reads the new script.
            ForgetScriptCode(script.scriptId);
            if (writeDatabase)
                WriteTempScriptsDatabase();
            return true;
        }

        /// <summary>Replaces the script with the same id, or adds it.</summary>
        public void UpdateScript(Script script, bool writeDatabase)
        {
            UpdateScript(script.scriptId, script, writeDatabase);
        }

        /// <summary>Replaces the script stored under oldId; a new name moves the references to it.</summary>
        public void UpdateScript(string oldId, Script script, bool writeDatabase)
        {
            // Looked up by oldId, so a renamed script replaces its old entry in place; when oldId
            // is not found the script is appended.
            int index = UserScripts.FindIndex(s => oldId != null && oldId.Equals(s.scriptId));
            if (index >= 0)
                UserScripts[index] = script;
            else
                UserScripts.Add(script);
            // Only a real rename moves the references; the old id's cached code is dropped there,
            // the new id's just below.
            if (oldId != null && !oldId.Equals(script.scriptId))
                UpdateScriptId(oldId, script);
            ForgetScriptCode(script.scriptId);
            if (writeDatabase)
                WriteTempScriptsDatabase();
        }

        /// <summary>A script got a new id: auto scripts that start it follow it.</summary>
        public void UpdateScriptId(string oldId, Script script)
        {
            ForgetScriptCode(oldId);
            // The global auto scripts belong to the scripts database and do not set configChanged;
            // those in configurations and templates do, since they are saved with the
            // configuration database.
            foreach (AutoScript a in GlobalScripts)
            {
                if (oldId.Equals(a.scriptId))
                    a.scriptId = script.scriptId;
            }
            foreach (AircraftConfiguration ac in configDb.acConfigs.Concat(configDb.templates))
            {
                if (ac.autoScripts == null)
                    continue;
                foreach (AutoScript a in ac.autoScripts)
                {
                    if (oldId.Equals(a.scriptId))
                    {
                        a.scriptId = script.scriptId;
                        configChanged = true;
                    }
                }
            }
        }

        public void DeleteScript(string scriptId, bool writeDatabase)
        {
            // Every script with the id is removed; a null id removes nothing.
            UserScripts.RemoveAll(s => scriptId != null && scriptId.Equals(s.scriptId));
            ForgetScriptCode(scriptId);
            if (writeDatabase)
                WriteTempScriptsDatabase();
        }

        private void ForgetScriptCode(string scriptId)
        {
            if (scriptId == null)
                return;
            lock (scriptCache)
            {
                scriptCache.Remove(scriptId);
            }
        }
        #endregion

        #region Custom events and variables
        public void AddCustomEvent(FlightSimEvent evt)
        {
            // An event with the same simulator name is replaced, so the list holds one entry per
            // name, and the custom events file is written at once instead of waiting for WriteXML.
            custEvtDb.customEvents.RemoveAll(e => e.SimulatorEventName != null && e.SimulatorEventName.Equals(evt.SimulatorEventName));
            custEvtDb.customEvents.Add(evt);
            WriteXmlFile(customEventsDbFile, custEvtDb);
        }

        public void AddCustomVariable(FlightSimVariable var)
        {
            // Variables are matched by name and Header together, so one name can be held once for
            // each header.
            custEvtDb.customVariables.RemoveAll(v => v.SimulatorVariableName != null && v.SimulatorVariableName.Equals(var.SimulatorVariableName)
                && v.Header == var.Header);
            custEvtDb.customVariables.Add(var);
            WriteXmlFile(customEventsDbFile, custEvtDb);
        }

        /// <summary>The groups of the custom events and variables, sorted.</summary>
        public List<string> GetCustomGroups()
        {
            // Events and variables share one sorted set, so a group used by both is listed once;
            // null groups are skipped.
            SortedSet<string> groups = new SortedSet<string>();
            foreach (FlightSimEvent e in custEvtDb.customEvents)
                if (e.Group != null) groups.Add(e.Group);
            foreach (FlightSimVariable v in custEvtDb.customVariables)
                if (v.Group != null) groups.Add(v.Group);
            return groups.ToList();
        }
        #endregion

        #region Device blacklist
        public bool IsOnBlacklist(Guid instanceGuid)
        {
            // Matched by instance guid alone; the stored name is not compared.
            return deviceBlacklist.devices.Exists(d => d.InstanceGuid.Equals(instanceGuid));
        }

        /// <summary>MIDI devices have no guid: they are matched by id and name.</summary>
        public bool IsOnBlacklist(int midiDeviceId, string name)
        {
            // Only entries with an empty guid are MIDI entries, and they must match both the id
            // and the exact name.
            return deviceBlacklist.devices.Exists(d => d.InstanceGuid == Guid.Empty && d.MidiDeviceId == midiDeviceId && d.InstanceName == name);
        }

        public void BlacklistDevice(Guid instanceGuid, string name)
        {
            // A guid already listed is not added twice, and the file is then not written again.
            if (IsOnBlacklist(instanceGuid))
                return;
            deviceBlacklist.devices.Add(new DisabledJoystick() { InstanceGuid = instanceGuid, InstanceName = name });
            WriteXmlFile(blacklistFile, deviceBlacklist);
        }
        #endregion

        #region Saitek configurations
        public SaitekHardwareConfiguration GetSaitekConfiguration(string devicePath)
        {
            if (devicePath == null)
                return null;
            return SaitekConfigurations.Find(c => devicePath.Equals(c.DevicePath));
        }

        public void AddOrUpdateSaitekConfiguration(SaitekHardwareConfiguration shc)
        {
            // A configuration with the same device path is replaced in place, otherwise shc is
            // appended; a null path in shc never matches, so it is always appended.
            int index = SaitekConfigurations.FindIndex(c => c.DevicePath != null && c.DevicePath.Equals(shc.DevicePath));
            if (index >= 0)
                SaitekConfigurations[index] = shc;
            else
                SaitekConfigurations.Add(shc);
        }

        /// <summary>
        /// Before a scan: marks every stored configuration as not connected and returns the first
        /// channel no stored configuration uses.
        /// </summary>
        public int PrepSaitekConfigurations()
        {
            // Starts at 1 and ends one above the highest stored channel: channels 1, 4 and 2 give
            // 5, and with nothing stored it stays 1.
            int channel = 1;
            foreach (SaitekHardwareConfiguration c in SaitekConfigurations)
            {
                c.deviceIsConnected = false;
                if (c.channel >= channel)
                    channel = c.channel + 1;
            }
            return channel;
        }

        /// <summary>
        /// After a scan: drops configurations without a device path and repeats of a device path
        /// (a connected one is kept); configurations of unplugged panels stay.
        /// </summary>
        public void CleanSaitekConfigurations()
        {
            List<SaitekHardwareConfiguration> keep = new List<SaitekHardwareConfiguration>();
            // Sorting connected configurations first makes the connected one the one kept for a
            // repeated path; LINQ's sort is stable, so among equals the earlier stored entry wins.
            foreach (SaitekHardwareConfiguration c in SaitekConfigurations.OrderByDescending(c => c.deviceIsConnected))
            {
                if (string.IsNullOrEmpty(c.DevicePath) || keep.Exists(k => k.DevicePath.Equals(c.DevicePath)))
                    continue;
                keep.Add(c);
            }
            // Removes whatever was not chosen above; the rest keep their stored order.
            SaitekConfigurations.RemoveAll(c => !keep.Contains(c));
        }
        #endregion

        #region Gauges
        /// <summary>
        /// The gauge sets shipped with the program are extracted once (from FipGauges.zip in the
        /// program folder) into the application data folder; deleting that folder resets them.
        /// </summary>
        private void LoadGauges()
        {
            try
            {
                string zip = Path.Combine(loadedDir, "FipGauges.zip");
                // Extraction runs only while the gauges folder does not exist, so an existing
                // folder, even a partly filled one, is left as it is.
                if (!Directory.Exists(gaugesPath) && File.Exists(zip))
                    ZipFile.ExtractToDirectory(zip, gaugesPath);
            }
            catch (Exception ex)
            {
                logIt("Could not extract the FIP gauges: " + ex.Message);
            }
            // melbetraGauges stays null when DesktopGauges.xml cannot be read, while saitekGauges
            // falls back to an empty list in gaugesPath, so WriteSaitekGauges has a list to write.
            melbetraGauges = ReadGaugeList(gaugesPath, "DesktopGauges.xml");
            saitekGauges = ReadGaugeList(gaugesPath, "SaitekGauges.xml") ?? new GaugesDefinitionFile(gaugesPath, new LogiFlightSim() { GaugeList = new List<FlightSimGauge>() });
        }

        /// <summary>A list with the definitions of its gauges read, so that they show by name.</summary>
        private GaugesDefinitionFile ReadGaugeList(string folder, string name)
        {
            LogiFlightSim list = ReadXmlFile<LogiFlightSim>(Path.Combine(folder, name));
            if (list != null && list.GaugeList != null)
                foreach (FlightSimGauge g in list.GaugeList)
                    g.gaugeDef = ReadXmlFile<GaugeDefinition>(g.RootFolder == "Relative" ? Path.Combine(folder, g.File) : g.File);
            return list != null ? new GaugesDefinitionFile(folder, list) : null;
        }

        /// <summary>Writes the FIP page list (SaitekGauges.xml), which the FIP handler pages through.</summary>
        public void WriteSaitekGauges()
        {
            // WriteXmlFile combines this path with configPath, and Path.Combine returns a rooted
            // second path unchanged, so a rooted base folder is written to directly.
            WriteXmlFile(Path.Combine(EnsureDir(saitekGauges.baseFolder), "SaitekGauges.xml"), saitekGauges.config);
        }

        /// <summary>The user's own gauges: every definition file in the UserGauges folder, with its definition read.</summary>
        public void LoadUserGauges()
        {
            string folder = userGaugesPath;
            LogiFlightSim list = new LogiFlightSim() { GaugeList = new List<FlightSimGauge>() };
            // Only files directly in the folder are listed, each as an Absolute entry with no
            // buttons; a file that cannot be read is still listed, with a null definition.
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                list.GaugeList.Add(new FlightSimGauge() { RootFolder = "Absolute", File = file, buttons = new List<FlightSimGaugeButton>(), gaugeDef = ReadXmlFile<GaugeDefinition>(file) });
            }
            // Replaced as a whole on each call, so gauges removed from the folder drop out.
            userGauges = new GaugesDefinitionFile(folder, list);
        }
        #endregion
    }
}
