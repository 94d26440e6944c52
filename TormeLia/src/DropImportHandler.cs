/*
 * Routes each dropped path by its extension: .tmpl files go through ImportTemplate, .xml files
 * through ImportXml, and any other extension is ignored. Every file is read with Read, which turns
 * any read or deserialization failure into null. That lets ImportXml try one export type after
 * another in a fixed order and stop at the first that yields its required lists. All imports write
 * into the shared Definitions singleton, and the labels, names, titles or ids they add are
 * collected in a DropImportResult. ImportTemplate rewrites the template in place before storing
 * it: free id, MIDI channel shift, device remapping, cleared layout links, then its scripts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TormeLia.MsfsBvarHook;
using TormeLia.Scripting;
using TormeLia.Templates;
using TormeLia.VirtualGauges;

namespace TormeLia
{
    /// <summary>
    /// Imports files dropped on the main window without asking: templates (.tmpl), and .xml
    /// exports of scripts, BVar mappings, gauge (desktop FIP) layouts and app/web layouts. The
    /// kind of an .xml file is found by which export type it reads as. A template's devices are
    /// moved to the attached devices of the same name, as the template importer does, but
    /// bindings nothing matches are kept as they are. Unreadable files are skipped.
    /// </summary>
    public class DropImportHandler
    {
        private readonly Definitions profile = Definitions.Instance;
        /// <summary>
        /// The devices found now; exported device names are matched against these lists to find
        /// local MIDI ids and joystick guids.
        /// </summary>
        private readonly List<MidiDeviceInfo> midiInputDevices;
        private readonly List<MidiDeviceInfo> midiOutputDevices;
        private readonly List<ActiveJoystick> allJoysticks;

        public DropImportHandler(List<MidiDeviceInfo> midiInputDevices, List<MidiDeviceInfo> midiOutputDevices, List<ActiveJoystick> allJoysticks)
        {
            this.midiInputDevices = midiInputDevices;
            this.midiOutputDevices = midiOutputDevices;
            this.allJoysticks = allJoysticks;
        }

        /// <summary>
        /// An exception from one file is logged and the loop moves on, so files imported earlier in
        /// the same drop stay in the profile and in the result.
        /// </summary>
        public DropImportResult Process(string[] files)
        {
            DropImportResult result = new DropImportResult();
            foreach (string file in files)
            {
                try
                {
                    // Lower-casing makes the check case-insensitive, so ".TMPL" and ".Xml" are
                    // handled the same way.
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    if (ext.Equals(".tmpl"))
                    {
                        TemplateExport export = Read<TemplateExport>(file);
                        // A file that does not read as a TemplateExport, or that has no template,
                        // is skipped without a log entry because Read returned null.
                        if (export != null && export.template != null)
                            result.templates.Add(ImportTemplate(export));
                    }
                    else if (ext.Equals(".xml"))
                    {
                        ImportXml(file, result);
                    }
                }
                catch (Exception ex)
                {
                    profile.logIt("Drop import of " + file + " failed: " + ex.Message);
                }
            }
            // configChanged is raised only when the result's Count is above zero, so a drop of
            // unreadable files leaves the profile unmarked.
            if (result.Count > 0)
                profile.configChanged = true;
            return result;
        }

        /// <summary>
        /// A missing file, malformed XML, or a root element that does not match T all yield null
        /// instead of throwing; ImportXml relies on this to probe one type after another.
        /// </summary>
        private static T Read<T>(string file) where T : class
        {
            try
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(sr);
                }
            }
            catch
            {
                return null;
            }
        }

        private void ImportXml(string file, DropImportResult result)
        {
            // Types are tried in this order and the first match returns, so a file that reads as a
            // script list is never looked at as a mapping or a layout.
            ScriptList scriptList = Read<ScriptList>(file);
            if (scriptList != null && scriptList.scripts != null)
            {
                foreach (Script script in scriptList.scripts)
                {
                    AddScript(script);
                    // A script whose scriptId already exists is updated rather than added; its
                    // label goes into the result either way.
                    result.scripts.Add(script.label);
                }
                return;
            }

            BVarMappingProfile bvarMap = Read<BVarMappingProfile>(file);
            if (bvarMap != null && bvarMap.name != null && bvarMap.mappings != null)
            {
                // A profile with the same guid is replaced.
                profile.bvarMappingsDB.mappingProfiles.RemoveAll(p => p.guid.Equals(bvarMap.guid));
                // After the removal, the new profile ends up last in the list, keeping its own
                // guid and name.
                profile.bvarMappingsDB.mappingProfiles.Add(bvarMap);
                result.bvarmaps.Add(bvarMap.name);
                return;
            }

            // A gauge layout export can be a list or a single layout; the single form is tried
            // only when the list form fails or has no layouts.
            List<DesktopFipTemplate> fipLayouts = new List<DesktopFipTemplate>();
            DesktopFipTemplateList fipList = Read<DesktopFipTemplateList>(file);
            if (fipList != null && fipList.layouts != null)
                fipLayouts.AddRange(fipList.layouts);
            else
            {
                DesktopFipTemplate single = Read<DesktopFipTemplate>(file);
                if (single != null && single.FipsList != null)
                    fipLayouts.Add(single);
            }
            foreach (DesktopFipTemplate layout in fipLayouts)
            {
                // Example: with "Cockpit" and "Cockpit_1" taken, the title becomes "Cockpit_2".
                // Each layout is added before the next is checked, so two equal titles in one file
                // also end up with distinct names.
                layout.title = FreeTitle(layout.title, t => profile.DesktopFipTemplates.Exists(x => x.title.Equals(t)));
                // Every layout gets a new guid, so importing the same file twice adds two layouts
                // rather than replacing one.
                layout.guid = Guid.NewGuid();
                profile.DesktopFipTemplates.Add(layout);
                result.gaugelayouts.Add(layout.title);
            }
            // Only when no gauge layout was found is the file tried as an app/web layout.
            if (fipLayouts.Count > 0)
                return;

            List<DesktopWebTemplate> webLayouts = new List<DesktopWebTemplate>();
            DesktopWebTemplateList webList = Read<DesktopWebTemplateList>(file);
            if (webList != null && webList.layouts != null)
                webLayouts.AddRange(webList.layouts);
            else
            {
                DesktopWebTemplate single = Read<DesktopWebTemplate>(file);
                if (single != null && single.FipsList != null)
                    webLayouts.Add(single);
            }
            // These layouts get free titles and new guids in the same way as the gauge layouts
            // above.
            foreach (DesktopWebTemplate layout in webLayouts)
            {
                layout.title = FreeTitle(layout.title, t => profile.DesktopWebTemplates.Exists(x => x.title.Equals(t)));
                layout.guid = Guid.NewGuid();
                profile.DesktopWebTemplates.Add(layout);
                result.desklayouts.Add(layout.title);
            }
        }

        /// <summary>
        /// The title itself when unused, else the title with "_1", "_2" ... appended.
        /// </summary>
        private static string FreeTitle(string title, Predicate<string> taken)
        {
            // The suffix is always appended to the original title, so the tries run "A", "A_1",
            // "A_2" and never "A_1_2".
            string name = title;
            int counter = 1;
            while (taken(name))
                name = title + "_" + counter++;
            return name;
        }

        private void AddScript(Script script)
        {
            if (profile.GetScript(script.scriptId) == null)
                profile.AddNewScript(script, true, true);
            else
                profile.UpdateScript(script, true);
        }

        /// <summary>
        /// Stores the template under a free id and returns that id.
        /// </summary>
        private string ImportTemplate(TemplateExport export)
        {
            AircraftConfiguration template = export.template;
            // The id is changed in place on the template. Example: if "C172" and "C172_1" exist,
            // the template is stored as "C172_2".
            string id = template.aircraftId;
            int i = 1;
            while (profile.GetTemplate(template.aircraftId) != null)
                template.aircraftId = id + "_" + i++;

            // Files of MIDI version 0 number channels one lower.
            if (export.midiVersion == 0)
            {
                // Only bindings with a MIDI device id above zero are shifted, each combined key
                // included, so channel 3 in such a file becomes 4.
                foreach (GlobalHotkey ghk in template.buttons ?? new List<GlobalHotkey>())
                {
                    if (ghk.midiDeviceId > 0) ghk.midiChannel += 1;
                    if (ghk.combinedKey != null && ghk.combinedKey.midiDeviceId > 0) ghk.combinedKey.midiChannel += 1;
                }
                foreach (GlobalAxis ga in template.axis ?? new List<GlobalAxis>())
                {
                    if (ga.midiDeviceId > 0) ga.midiChannel += 1;
                    if (ga.combinedKey != null && ga.combinedKey.midiDeviceId > 0) ga.combinedKey.midiChannel += 1;
                }
            }

            // Joysticks by name, MIDI inputs by name when name and id don't both match already.
            Dictionary<string, Guid> joysticks = new Dictionary<string, Guid>();
            // Maps each exported joystick name to the instance guid of the first attached joystick
            // with that name. A name listed twice keeps its first entry.
            foreach (TemplateDevice td in export.JoysticksUsed ?? new List<TemplateDevice>())
            {
                ActiveJoystick aj = allJoysticks.Find(j => j.joystick != null && j.joystick.Information.InstanceName.Equals(td.name));
                if (aj != null && !joysticks.ContainsKey(td.name))
                    joysticks.Add(td.name, aj.joystick.Information.InstanceGuid);
            }
            Dictionary<int, int> midiIds = new Dictionary<int, int>();
            foreach (TemplateDevice td in export.midiInDevicesUsed ?? new List<TemplateDevice>())
            {
                // An input whose name and id already both match an attached device needs no remap
                // and is left out of the map.
                if (midiInputDevices.Exists(m => m.Name.Equals(td.name) && m.DeviceId == td.id))
                    continue;
                // Otherwise the first attached input with the same name supplies the new id; for
                // example, exported id 2 named like a local device with id 5 maps 2 to 5.
                // Unmatched names get no entry, so their bindings keep the old id.
                MidiDeviceInfo info = midiInputDevices.Find(m => m.Name.Equals(td.name));
                if (info != null && !midiIds.ContainsKey(td.id))
                    midiIds.Add(td.id, info.DeviceId);
            }

            // Each button is remapped for its own binding and for its combined key; Remap returns
            // at once when the key is null.
            foreach (GlobalHotkey ghk in template.buttons ?? new List<GlobalHotkey>())
            {
                Remap(ghk, joysticks, midiIds);
                Remap(ghk.combinedKey, joysticks, midiIds);
            }
            foreach (GlobalAxis ga in template.axis ?? new List<GlobalAxis>())
            {
                Remap(ga.combinedKey, joysticks, midiIds);
                // MIDI axes take their new id from the map. Other axes switch guid only when the
                // stored guid isn't attached now and their name has a match.
                if (ga.AxisType == AXIS_TYPE.MIDI)
                {
                    if (midiIds.ContainsKey(ga.midiDeviceId))
                        ga.midiDeviceId = midiIds[ga.midiDeviceId];
                }
                else if (!Attached(ga.joystickGuid) && ga.joystickName != null && joysticks.ContainsKey(ga.joystickName))
                    ga.joystickGuid = joysticks[ga.joystickName];
            }

            // Layout links of the exporting machine mean nothing here.
            template.desktopGaugesTemplateGuid = Guid.Empty;
            template.virtualGaugesTemplateGuid = Guid.Empty;
            template.webGaugesTemplateGuid = Guid.Empty;
            template.desktopWebsTemplateGuid = Guid.Empty;

            if (export.scripts != null)
            {
                // Output devices are matched by name alone, unlike inputs, so every matched id is
                // rewritten even when it already equals the local id.
                Dictionary<int, int> midiOutIds = new Dictionary<int, int>();
                foreach (TemplateDevice td in export.midiOutDevicesUsed ?? new List<TemplateDevice>())
                {
                    MidiDeviceInfo info = midiOutputDevices.Find(m => m.Name.Equals(td.name));
                    if (info != null && !midiOutIds.ContainsKey(td.id))
                        midiOutIds.Add(td.id, info.DeviceId);
                }
                profile.WriteTempScriptsDatabase();
                foreach (Script script in export.scripts)
                {
                    foreach (KeyValuePair<int, int> kv in midiOutIds)
                        script.script = script.script.Replace(">MIDI:" + kv.Key + ":", ">MIDI:" + kv.Value + ":");
                    AddScript(script);
                }
            }
            // The template is stored only after all rewrites, under the id chosen at the start,
            // and that id is what the result lists.
            profile.configDb.templates.Add(template);
            return template.aircraftId;
        }

        /// <summary>
        /// Bindings to a device attached now stay as they are.
        /// </summary>
        private bool Attached(Guid guid)
        {
            // A guid counts as attached if it equals a joystick's instance guid or a gamepad's
            // guid.
            return allJoysticks.Exists(j => (j.joystick != null && j.joystick.Information.InstanceGuid.Equals(guid)) || (j.gamepad != null && j.gamePadGuid.Equals(guid)));
        }

        private void Remap(GlobalHotkey ghk, Dictionary<string, Guid> joysticks, Dictionary<int, int> midiIds)
        {
            if (ghk == null)
                return;
            // MIDI buttons take the mapped id when their exported id is in the map. Joystick
            // buttons switch guid only when the stored guid is not attached now and their name has
            // a match. Other button types are left untouched.
            if (ghk.ButtonType == BUTTON_TYPE.MIDI && midiIds.ContainsKey(ghk.midiDeviceId))
                ghk.midiDeviceId = midiIds[ghk.midiDeviceId];
            else if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK && !Attached(ghk.joystickGuid) && ghk.joystickName != null && joysticks.ContainsKey(ghk.joystickName))
                ghk.joystickGuid = joysticks[ghk.joystickName];
        }
    }
}
