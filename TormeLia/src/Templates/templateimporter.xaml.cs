/*
 * Imports one ".tmpl" XML file into the profile's templates and maps its devices onto those
 * present on this machine. Loading the window immediately asks for a file and deserializes it into
 * `toImport`. The Import button then resolves id clashes, shifts MIDI channels for files with
 * midiVersion 0, and remaps MIDI ids and joystick guids by device name. Entries it cannot resolve
 * are shown one by one in ChangeButton or ChangeAxis dialogs. `changingButton`/`changingAxis`
 * carry the entry being edited into the dialogs' event handlers, and the cancel flags suppress
 * further dialogs. Scripts are then added or updated with rewritten MIDI output ids, and the
 * template is appended to the profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Microsoft.Win32;
using TormeLia.SimConnectDefinitions;
using System.Xml.Serialization;

namespace TormeLia.Templates
{
    /// <summary>
    /// Interaction logic for TemplateImporter.xaml
    /// </summary>
    public partial class TemplateImporter : Window
    {
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// Stays null until a file deserializes; BImport_Click does nothing but report when it is
        /// null.
        /// </summary>
        private TemplateExport toImport = null;
        private List<ActiveJoystick> allJoysticks = new List<ActiveJoystick>();
        private List<MidiDeviceInfo> midiInputDevices = new List<MidiDeviceInfo>();
        private List<MidiDeviceInfo> midiOutputDevices = new List<MidiDeviceInfo>();

        public TemplateImporter(List<MidiDeviceInfo> midiInputDevices, List<MidiDeviceInfo> midiOutputDevices, List<ActiveJoystick> allJoysticks)
        {
            InitializeComponent();
            Loaded += TemplateImporter_Loaded;
            this.allJoysticks.AddRange(allJoysticks);
            this.midiInputDevices.AddRange(midiInputDevices);
            this.midiOutputDevices.AddRange(midiOutputDevices);
        }

        private void TemplateImporter_Loaded(object sender, RoutedEventArgs e)
        {
            // The file dialog opens as soon as the window loads; there is no separate open button.
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.FileName = "*.tmpl";
            openFileDlg.DefaultExt = ".tmpl";
            openFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openFileDlg.Filter = "AAO templates (.tmpl)|*.tmpl";
            if (openFileDlg.ShowDialog() == true)
            {
                try
                {
                    XmlSerializer xmlSer = new XmlSerializer(typeof(TemplateExport));
                    using (StreamReader sw = new StreamReader(openFileDlg.FileName))
                    {
                        toImport = (TemplateExport)xmlSer.Deserialize(sw);
                    }
                    // Only a file with a template is listed; that template becomes the single,
                    // selected list entry.
                    if (toImport != null && toImport.template != null)
                    {
                        lbTemplates.Items.Add(toImport.template);
                        lbTemplates.SelectedIndex = 0;
                        return;
                    }
                }
                catch (Exception ex)
                {
                    TimedMessageBox.ShowDialog(this, "Import failed: " + ex.Message, 3.0);
                }
            }
            // Reached on cancel, on a file without a template, and also after the failure message,
            // so two messages appear in that case.
            TimedMessageBox.Show(this, "Nothing to import", 3.0);
        }

        private void BImport_Click(object sender, RoutedEventArgs e)
        {
            if (toImport != null)
            {
                try
                {
                    // Suffix counter for clashing ids. For "A320", declining gives "A320_1"; if
                    // that exists too, the suffix is appended to the changed id, giving
                    // "A320_1_2".
                    int i = 1;
                    AircraftConfiguration cfg = profile.GetTemplate(toImport.template.aircraftId);
                    if (cfg != null)
                    {
                        MessageBoxResult res = MessageBox.Show("Template <" + toImport.template.aircraftId + "> already exists. Overwrite?",
                            "AxisAndOhs", MessageBoxButton.YesNoCancel);
                        // Only Yes deletes the existing template; No and Cancel both keep it and
                        // rename the import.
                        if (res == MessageBoxResult.Yes)
                            profile.DeleteTemplate(toImport.template.aircraftId);
                        else
                        {
                            while (cfg != null)
                            {
                                toImport.template.aircraftId = toImport.template.aircraftId + "_" + i++;
                                cfg = profile.GetTemplate(toImport.template.aircraftId);
                            }
                        }
                    }
                    // Files written with midiVersion 0 have every channel shifted up by one, e.g.
                    // 0 becomes 1. This covers combined keys too, but only entries whose device id
                    // is greater than 0.
                    if (toImport.midiVersion == 0)
                    {
                        if (toImport.template.buttons != null)
                        {
                            foreach (GlobalHotkey ghk in toImport.template.buttons)
                            {
                                if (ghk.midiDeviceId > 0)
                                    ghk.midiChannel += 1;
                                if (ghk.combinedKey != null && ghk.combinedKey.midiDeviceId > 0)
                                    ghk.combinedKey.midiChannel += 1;
                            }
                        }
                        if (toImport.template.axis != null)
                        {
                            foreach (GlobalAxis ga in toImport.template.axis)
                            {
                                if (ga.midiDeviceId > 0)
                                    ga.midiChannel += 1;
                                if (ga.combinedKey != null && ga.combinedKey.midiDeviceId > 0)
                                    ga.combinedKey.midiChannel += 1;
                            }
                        }
                    }
                    // Guids of all joysticks and gamepads attached here; a template guid found in
                    // this list is kept unchanged.
                    List<Guid> systemJoysticks = new List<Guid>();
                    foreach (ActiveJoystick item in allJoysticks)
                    {
                        if (item.joystick != null)
                            systemJoysticks.Add(item.joystick.Information.InstanceGuid);
                        if (item.gamepad != null)
                            systemJoysticks.Add(item.gamePadGuid);
                    }
                    // Maps an exported joystick name to the first local joystick whose
                    // InstanceName equals it; the ContainsKey check keeps a repeated name from
                    // adding a second key.
                    Dictionary<string, Guid> replaceJoysticks = new Dictionary<string, Guid>();
                    if (toImport.JoysticksUsed != null)
                    {
                        foreach (TemplateDevice td in toImport.JoysticksUsed)
                        {
                            foreach (ActiveJoystick item in allJoysticks)
                            {
                                if (item.joystick != null && item.joystick.Information.InstanceName.Equals(td.name)
                                    && !replaceJoysticks.ContainsKey(td.name))
                                {
                                    replaceJoysticks.Add(td.name, item.joystick.Information.InstanceGuid);
                                    break;
                                }
                            }
                        }
                    }
                    // Old-to-new MIDI input ids. A device whose name and id both match locally
                    // needs no entry. Otherwise the first local device with the same name supplies
                    // the new id, e.g. exported "Pad" id 2 with local "Pad" id 4 gives 2→4.
                    // Devices without a name match get no entry.
                    Dictionary<int, int> replaceMidiIds = new Dictionary<int, int>();
                    if (toImport.midiInDevicesUsed != null)
                    {
                        foreach (TemplateDevice tmd in toImport.midiInDevicesUsed)
                        {
                            string key = tmd.name + "_" + tmd.id;
                            bool midiFound = false;
                            foreach (MidiDeviceInfo info in midiInputDevices)
                            {
                                string key2 = info.Name + "_" + info.DeviceId;
                                if (key.Equals(key2))
                                {
                                    midiFound = true;
                                    break;
                                }
                            }
                            if (!midiFound)
                            {
                                foreach (MidiDeviceInfo info in midiInputDevices)
                                {
                                    if (tmd.name.Equals(info.Name))
                                    {
                                        replaceMidiIds.Add(tmd.id, info.DeviceId);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Once the user cancels a ChangeButton dialog, no further button dialogs open
                    // during this import.
                    chbcancelled = false;
                    foreach (GlobalHotkey ghk in toImport.template.buttons ?? Enumerable.Empty<GlobalHotkey>())
                    {
                        // Voice and unknown buttons are skipped before their combined key is
                        // touched.
                        if (ghk.ButtonType == BUTTON_TYPE.VOICE || ghk.ButtonType == BUTTON_TYPE.UNKNOWN)
                            continue;
                        // The combined key is remapped without prompting, whatever happens to the
                        // main button.
                        HandleComboKey(ghk.combinedKey, replaceMidiIds, systemJoysticks, replaceJoysticks);
                        if (ghk.ButtonType == BUTTON_TYPE.MIDI)
                        {
                            // A remapped MIDI button continues to the ChangeButton dialog below; a
                            // MIDI button without a mapping keeps its id and is skipped.
                            if (ghk.midiDeviceId >= 0 && replaceMidiIds.ContainsKey(ghk.midiDeviceId))
                                ghk.midiDeviceId = replaceMidiIds[ghk.midiDeviceId];
                            else
                                continue;
                        }
                        if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK)
                        {
                            // A joystick that is present here, or that maps by name, needs no
                            // dialog. An unresolved joystick, like any button of another type,
                            // reaches the dialog.
                            if (systemJoysticks.Contains(ghk.joystickGuid))
                                continue;
                            if (replaceJoysticks.ContainsKey(ghk.joystickName))
                            {
                                ghk.joystickGuid = replaceJoysticks[ghk.joystickName];
                                continue;
                            }
                        }
                        if (!chbcancelled)
                        {
                            // Set before the modal dialog so Chb_OnButtonChange knows which hotkey
                            // to merge the user's choice into.
                            changingButton = ghk;
                            ChangeButton dlg = new ChangeButton(allJoysticks, midiInputDevices, ghk);
                            dlg.Cancelled += Chb_Cancelled;
                            dlg.OnButtonChange += Chb_OnButtonChange;
                            dlg.Owner = this;
                            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            dlg.ShowDialog();
                        }
                    }
                    chacancelled = false;
                    foreach (GlobalAxis ga in toImport.template.axis ?? Enumerable.Empty<GlobalAxis>())
                    {
                        HandleComboKey(ga.combinedKey, replaceMidiIds, systemJoysticks, replaceJoysticks);
                        // Axes follow the same split as in export: a channel of 0 or more means
                        // MIDI. A mapped MIDI axis still reaches the ChangeAxis dialog, while an
                        // unmapped one is left alone.
                        if (ga.midiChannel >= 0)
                        {
                            if (ga.midiDeviceId >= -1 && replaceMidiIds.ContainsKey(ga.midiDeviceId))
                                ga.midiDeviceId = replaceMidiIds[ga.midiDeviceId];
                            else
                                continue;
                        }
                        else
                        {
                            // Joystick axes with device id below -1, or with a guid present here,
                            // are kept. A name match swaps the guid; only the remaining axes
                            // prompt.
                            if (ga.midiDeviceId < -1 || systemJoysticks.Contains(ga.joystickGuid))
                                continue;
                            if (replaceJoysticks.ContainsKey(ga.joystickName))
                            {
                                ga.joystickGuid = replaceJoysticks[ga.joystickName];
                                continue;
                            }
                        }
                        if (!chacancelled)
                        {
                            changingAxis = ga;
                            ChangeAxis dlg = new ChangeAxis(allJoysticks, midiInputDevices, ga);
                            dlg.Cancelled += Cha_Cancelled;
                            dlg.OnAxisChange += Cha_OnAxisChange;
                            dlg.Owner = this;
                            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            dlg.ShowDialog();
                        }
                    }
                    // The four gauge and web template links from the file are dropped, so the
                    // imported template starts with none.
                    toImport.template.desktopGaugesTemplateGuid = Guid.Empty;
                    toImport.template.virtualGaugesTemplateGuid = Guid.Empty;
                    toImport.template.webGaugesTemplateGuid = Guid.Empty;
                    toImport.template.desktopWebsTemplateGuid = Guid.Empty;
                    if (toImport.scripts != null)
                    {
                        // Output devices are remapped by name only. An id is replaced only when an
                        // output device of the same name exists here.
                        replaceMidiIds.Clear();
                        if (toImport.midiOutDevicesUsed == null) toImport.midiOutDevicesUsed = new List<TemplateDevice>();
                        foreach (TemplateDevice tmd in toImport.midiOutDevicesUsed)
                        {
                            foreach (MidiDeviceInfo info in midiOutputDevices)
                            {
                                if (info.Name.Equals(tmd.name))
                                    replaceMidiIds.Add(tmd.id, info.DeviceId);
                            }
                        }
                        profile.WriteTempScriptsDatabase();
                        foreach (Scripting.Script script in toImport.scripts)
                        {
                            // Each ">MIDI:old:" becomes ">\0MIDI:new:" so later replacements
                            // cannot match text already rewritten. With 1→2 and 2→3, a reference
                            // to 1 ends as 2, not 3, once the marker is removed below.
                            foreach (TemplateDevice tmd in toImport.midiOutDevicesUsed)
                            {
                                if (replaceMidiIds.ContainsKey(tmd.id))
                                    script.script = script.script.Replace(">MIDI:" + tmd.id + ":", ">\u0000MIDI:" + replaceMidiIds[tmd.id] + ":");
                            }
                            script.script = script.script.Replace(">\u0000MIDI:", ">MIDI:");
                            // A script whose id already exists is updated in place; otherwise it
                            // is added as new.
                            if (profile.GetScript(script.scriptId) == null)
                                profile.AddNewScript(script, true, true);
                            else
                                profile.UpdateScript(script, true);
                        }
                    }
                    FlightSimEventList.Instance.SortLists();
                    // The template is appended only after all remapping and dialogs, and
                    // configChanged marks the profile as modified.
                    profile.configDb.templates.Add(toImport.template);
                    profile.configChanged = true;
                    TimedMessageBox tmb = new TimedMessageBox("Import finished", 3.0);
                    tmb.Owner = this;
                    // Tmb_Closed closes the importer once the finish message goes away.
                    tmb.Closed += Tmb_Closed;
                    tmb.ShowDialog();
                    Close();
                    return;
                }
                catch (Exception ex)
                {
                    TimedMessageBox.ShowDialog(this, "Import failed: " + ex.Message, 3.0);
                }
            }
            // Reached when nothing was loaded and also after an import failure message, since only
            // success returns early.
            TimedMessageBox.ShowDialog(this, "Nothing to import", 3.0);
        }

        /// <summary>
        /// Applies the import's remapping rules to a combined key without ever prompting. A MIDI id
        /// is replaced when it is mapped, and a joystick guid is swapped when it is absent here and
        /// its name maps. A null combo is ignored.
        /// </summary>
        private void HandleComboKey(GlobalHotkey combo, Dictionary<int, int> replaceMidiIds, 
            List<Guid> systemJoysticks, Dictionary<string, Guid> replaceJoysticks)
        {
            if (combo != null)
            {
                if (combo.ButtonType == BUTTON_TYPE.MIDI &&
                    combo.midiDeviceId >= 0 && replaceMidiIds.ContainsKey(combo.midiDeviceId))
                    combo.midiDeviceId = replaceMidiIds[combo.midiDeviceId];
                if (combo.ButtonType == BUTTON_TYPE.JOYSTICK && !systemJoysticks.Contains(combo.joystickGuid)
                    && replaceJoysticks.ContainsKey(combo.joystickName))
                    combo.joystickGuid = replaceJoysticks[combo.joystickName];
            }
        }

        GlobalAxis changingAxis = null;
        bool chacancelled = false;

        private void Cha_OnAxisChange(GlobalAxis _args)
        {
            // Relies on changingAxis having been set just before the dialog opened; it is cleared
            // after the merge.
            changingAxis.MergeAxis(_args);
            changingAxis = null;
            profile.configChanged = true;
        }

        private void Cha_Cancelled(object sender, EventArgs e)
        {
            // Stops any further ChangeAxis dialogs for the rest of this import.
            chacancelled = true;
        }

        GlobalHotkey changingButton = null;
        bool chbcancelled = false;
        
        private void Chb_OnButtonChange(GlobalHotkey _args)
        {
            // Merges the dialog's result into the hotkey recorded before the dialog opened, then
            // clears the reference.
            changingButton.MergeHotkey(_args);
            changingButton = null;
            profile.configChanged = true;
        }

        private void Chb_Cancelled(object sender, EventArgs e)
        {
            // Stops any further ChangeButton dialogs for the rest of this import.
            chbcancelled = true;
        }

        private void Tmb_Closed(object sender, EventArgs e)
        {
            Close();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
