/*
 * Exports checked aircraft templates to XML ".tmpl" files so they can be loaded on another
 * machine. On load, the window lists every template id from the shared profile, sorted. Each
 * export wraps a template in a TemplateExport and records the MIDI input devices and joysticks its
 * buttons and axes use, plus the MIDI output devices its scripts address. It then either hands the
 * package to a scripts dialog or writes it to disk. `outputFolder` and `singleExport` are reset on
 * each export click and then read by every ExportToFile call of that run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Microsoft.Win32;
using TormeLia.SimConnectDefinitions;

namespace TormeLia.Templates
{
    /// <summary>
    /// Interaction logic for TemplateExporter.xaml
    /// </summary>
    public partial class TemplateExporter : Window
    {
        /// <summary>
        /// Shared profile singleton; template ids and template lookups both come from its template
        /// database.
        /// </summary>
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// Own list objects filled by the constructor's AddRange calls, so later changes to the
        /// caller's lists are not seen here.
        /// </summary>
        private List<ActiveJoystick> allJoysticks = new List<ActiveJoystick>();
        private List<MidiDeviceInfo> midiInputDevices = new List<MidiDeviceInfo>();
        private List<MidiDeviceInfo> midiOutputDevices = new List<MidiDeviceInfo>();
        /// <summary>
        /// Folder chosen at most once per multi-template run; null means the next ExportToFile call
        /// asks for one.
        /// </summary>
        private string outputFolder = null;
        /// <summary>
        /// True when exactly one template is checked; that template then gets a save-file dialog
        /// instead of a folder prompt.
        /// </summary>
        private bool singleExport = false; 

        public TemplateExporter(List<MidiDeviceInfo> midiInputDevices, List<MidiDeviceInfo> midiOutputDevices, List<ActiveJoystick> allJoysticks)
        {
            InitializeComponent();
            Loaded += TemplateExporter_Loaded;
            this.allJoysticks.AddRange(allJoysticks);
            this.midiInputDevices.AddRange(midiInputDevices);
            this.midiOutputDevices.AddRange(midiOutputDevices);
        }

        private void TemplateExporter_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps a repeated Loaded event from listing templates twice.
            lbTemplates.Items.Clear();
            List<string> sorted = new List<string>();
            foreach (AircraftConfiguration cfg in profile.configDb.templates)
            {
                sorted.Add(cfg.aircraftId);
            }
            // Ids are sorted before the CheckableItems are built, so the list shows templates
            // alphabetically and not in database order.
            sorted.Sort();
            foreach(string sortedId in sorted)
            {
                CheckableItem ci = new CheckableItem();
                ci.IsEnabled = true;
                ci.Value = sortedId;
                lbTemplates.Items.Add(ci);
            }
        }

        private void BExport_Click(object sender, RoutedEventArgs e)
        {
            List<string> selTempls = new List<string>();
            foreach (CheckableItem item in lbTemplates.Items)
            {
                if (item.IsChecked)
                    selTempls.Add(item.Value);
            }
            // Resetting per click makes a new multi-template export ask for its folder again.
            outputFolder = null;
            singleExport = (selTempls.Count == 1);
            foreach (string id in selTempls)
            {
                // Ids that no longer resolve to a template are skipped silently.
                AircraftConfiguration template = profile.GetTemplate(id);
                if (template != null)
                    ExportToFile(template);
            }
            // The finish message appears only when the scripts box is explicitly unchecked; with
            // it checked, each template goes to the ScriptsInTemplate dialog instead.
            if (cbIncludeScripts.IsChecked == false)
                TimedMessageBox.Show(this, "Export finished", 2.0);
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ExportToFile(AircraftConfiguration templ)
        {
            // Export-local joystick numbers start at 1000 and rise by one per distinct joystick,
            // e.g. the first is 1000 and the second 1001; MIDI devices keep their real device ids.
            int v = 1000;
            TemplateExport tex = new TemplateExport();
            tex.template = templ;
            tex.midiVersion = Definitions.MidiVersion;
            // Each button is matched to its first matching device: MIDI buttons by input DeviceId,
            // joystick buttons by the joystick's InstanceGuid. Unmatched devices are not recorded.
            foreach (GlobalHotkey ghk in templ.buttons)
            {
                if (ghk.ButtonType == BUTTON_TYPE.MIDI)
                {
                    foreach (MidiDeviceInfo midi in midiInputDevices)
                    {
                        if (midi.DeviceId == ghk.midiDeviceId)
                        {
                            if (tex.midiInDevicesUsed == null)
                                tex.midiInDevicesUsed = new List<TemplateDevice>();
                            TemplateDevice ti = new TemplateDevice(ghk.midiDeviceId, midi.Name);
                            // A device already listed is not added again; the loop breaks either
                            // way, because only the first match matters.
                            if (tex.midiInDevicesUsed.Contains(ti))
                                break;
                            tex.midiInDevicesUsed.Add(ti);
                            break;
                        }
                    }
                }
                if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK)
                {
                    foreach (ActiveJoystick joy in allJoysticks)
                    {
                        if (joy.joystick != null && joy.joystick.Information.InstanceGuid.Equals(ghk.joystickGuid))
                        {
                            if (tex.JoysticksUsed == null)
                                tex.JoysticksUsed = new List<TemplateDevice>();
                            TemplateDevice ti = new TemplateDevice(0, joy.joystick.Information.ProductName, joy.joystick.Information.InstanceGuid);
                            if (tex.JoysticksUsed.Contains(ti))
                                break;
                            // The number is assigned only after the duplicate check, so the
                            // counter advances only for newly added joysticks.
                            ti.id = v++;
                            tex.JoysticksUsed.Add(ti);
                            break;
                        }
                    }
                }
            }
            foreach (GlobalAxis ga in templ.axis)
            {
                // An axis with a channel of 0 or more is treated as MIDI; any other axis is looked
                // up among the joysticks.
                if (ga.midiChannel >= 0)
                {
                    foreach (MidiDeviceInfo midi in midiInputDevices)
                    {
                        if (midi.DeviceId == ga.midiDeviceId)
                        {
                            if (tex.midiInDevicesUsed == null)
                                tex.midiInDevicesUsed = new List<TemplateDevice>();
                            TemplateDevice ti = new TemplateDevice(ga.midiDeviceId, midi.Name);
                            if (tex.midiInDevicesUsed.Contains(ti))
                                break;
                            tex.midiInDevicesUsed.Add(ti);
                            break;
                        }
                    }
                }
                else
                {
                    foreach (ActiveJoystick joy in allJoysticks)
                    {
                        if (joy.joystick != null && joy.joystick.Information.InstanceGuid.Equals(ga.joystickGuid))
                        {
                            if (tex.JoysticksUsed == null)
                                tex.JoysticksUsed = new List<TemplateDevice>();
                            TemplateDevice ti = new TemplateDevice(0, joy.joystick.Information.ProductName, joy.joystick.Information.InstanceGuid);
                            if (tex.JoysticksUsed.Contains(ti))
                                break;
                            ti.id = v++;
                            tex.JoysticksUsed.Add(ti);
                            break;
                        }
                    }
                }
            }
            tex.scripts = templ.GetScriptsInUse();
            foreach(Scripting.Script scrt in tex.scripts)
            {
                // Scans each script for ">MIDI:<id>:" references. For example, in "a>MIDI:3:x" the
                // text between the prefix and the next colon, "3", is parsed as an output device
                // id.
                int inx = scrt.script.IndexOf(">MIDI:");
                while(inx >= 0)
                {
                    int inx2 = scrt.script.IndexOf(":", inx + 6);
                    // A missing closing colon or non-numeric id throws here, and the exception is
                    // swallowed, so that reference is ignored.
                    try
                    {
                        int iid = int.Parse(scrt.script.Substring(inx + 6, inx2 - inx - 6));
                        foreach(MidiDeviceInfo info in midiOutputDevices)
                        {
                            if (info.DeviceId == iid)
                            {
                                if (tex.midiOutDevicesUsed == null)
                                    tex.midiOutDevicesUsed = new List<TemplateDevice>();
                                TemplateDevice ti = new TemplateDevice(iid, info.Name);
                                if (tex.midiOutDevicesUsed.Contains(ti))
                                    break;
                                tex.midiOutDevicesUsed.Add(ti);
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                    // The search resumes one character past the last match, so every occurrence in
                    // the script is visited.
                    inx = scrt.script.IndexOf(">MIDI:", inx + 1);
                }
            }
            // With scripts included, the package goes to the ScriptsInTemplate dialog and this
            // method writes no file itself.
            if (cbIncludeScripts.IsChecked == true)
            {
                ScriptsInTemplate sit = new ScriptsInTemplate(tex);
                sit.Closed += SitDlg_Closed;
                sit.Owner = this;
                sit.ShowDialog();
                return;
            }
            if (singleExport)
            {
                // The suggested file name is "<aircraftId>.tmpl" in the user's Documents folder.
                // Cancelling writes nothing and shows no message.
                SaveFileDialog saveFileDlg = new SaveFileDialog();
                saveFileDlg.FileName = tex.template.aircraftId + ".tmpl";
                saveFileDlg.DefaultExt = ".tmpl";
                saveFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveFileDlg.Filter = "AAO template (.tmpl)|*.tmpl";
                if (saveFileDlg.ShowDialog() == true)
                {
                    // Scripts are cleared before serialization, so the written file holds the
                    // template and device lists but no script bodies.
                    tex.scripts.Clear();
                    System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(TemplateExport));
                    using (StreamWriter sw = new StreamWriter(saveFileDlg.FileName))
                    {
                        xmlSer.Serialize(sw, tex);
                    }
                    TimedMessageBox.Show(this, "Export finished", 2.0);
                }
                return;
            }
            if (outputFolder == null)
            {
                using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // Cancelling the folder browser skips only this template; outputFolder stays
                    // null, so the next template prompts again.
                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        outputFolder = fbd.SelectedPath;
                    else
                        return;
                }
            }
            tex.scripts.Clear();
            System.Xml.Serialization.XmlSerializer xmlSerial = new System.Xml.Serialization.XmlSerializer(typeof(TemplateExport));
            // The file is named "<aircraftId>.tmpl" in the chosen folder, and any existing file of
            // that name is overwritten without asking.
            using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(outputFolder, tex.template.aircraftId + ".tmpl")))
            {
                xmlSerial.Serialize(sw, tex);
            }
        }

        private void SitDlg_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Same selection and reset as BExport_Click, but each template first goes through an
        /// ExportDetails dialog. The export happens only when that dialog raises OnActionChosen.
        /// </summary>
        private void bSelectExport_Click(object sender, RoutedEventArgs e)
        {
            List<string> selTempls = new List<string>();
            foreach (CheckableItem item in lbTemplates.Items)
            {
                if (item.IsChecked)
                    selTempls.Add(item.Value);
            }
            outputFolder = null;
            singleExport = (selTempls.Count == 1);
            foreach (string id in selTempls)
            {
                AircraftConfiguration template = profile.GetTemplate(id);
                if (template != null)
                {
                    ExportDetails dlg = new ExportDetails(template);
                    dlg.OnActionChosen += CfgDlg_OnActionChosen;
                    dlg.Owner = this;
                    dlg.ShowDialog();
                }
            }
            if (cbIncludeScripts.IsChecked == false)
                TimedMessageBox.Show(this, "Export finished", 2.0);
        }

        private void CfgDlg_OnActionChosen(AircraftConfiguration ttm)
        {
            // Exports the configuration delivered by the ExportDetails dialog, which may differ
            // from the template that opened it.
            ExportToFile(ttm);
        }
    }
}
