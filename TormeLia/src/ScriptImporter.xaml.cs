/*
 * Asks for a script file as soon as the window is shown, reads it as a ScriptList and lists each
 * script as "group - label". Import then hands every checked script to the profile.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Win32;
using TormeLia.Scripting;

namespace TormeLia
{
    /// <summary>
    /// Reads a script file written by ScriptExporter, lists its scripts (all checked) and adds the
    /// checked ones to the user's scripts; a script with an existing id replaces it.
    /// </summary>
    public partial class ScriptImporter : Window
    {
        public ScriptImporter()
        {
            InitializeComponent();
            // The file dialog opens from Loaded, not from the constructor, so the window already
            // exists as the owner of the messages that follow.
            Loaded += ScriptImporter_Loaded;
        }

        private void ScriptImporter_Loaded(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.FileName = "*.xml";
            openFileDlg.DefaultExt = ".xml";
            openFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openFileDlg.Filter = "AAO scripts (.xml)|*.xml";
            if (openFileDlg.ShowDialog() == true)
            {
                try
                {
                    ScriptList scriptList;
                    XmlSerializer xmlSer = new XmlSerializer(typeof(ScriptList));
                    using (StreamReader sr = new StreamReader(openFileDlg.FileName))
                    {
                        scriptList = (ScriptList)xmlSer.Deserialize(sr);
                    }
                    // A file with no scripts element adds nothing and ends in the "Nothing to
                    // import" message.
                    if (scriptList != null && scriptList.scripts != null)
                    {
                        foreach (Script script in scriptList.scripts)
                        {
                            CheckableItem ci = new CheckableItem();
                            ci.Value = script.group + " - " + script.label;
                            ci.IsChecked = true;
                            ci.Tag = script;
                            lbScripts.Items.Add(ci);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Deserialization fails before any item is added, so after this dialog closes,
                    // the "Nothing to import" message follows as well.
                    TimedMessageBox.ShowDialog(this, "Import failed: " + ex.Message, 3.0);
                }
            }
            // Also reached when the file dialog is cancelled.
            if (lbScripts.Items.Count == 0)
            {
                TimedMessageBox.Show(this, "Nothing to import", 3.0);
            }
        }

        private void BImport_Click(object sender, RoutedEventArgs e)
        {
            Definitions profile = Definitions.Instance;
            int count = 0;
            foreach (CheckableItem ci in lbScripts.Items)
            {
                if (ci.IsChecked)
                {
                    Script script = (Script)ci.Tag;
                    // Matching is by scriptId only; group and label play no part in whether a
                    // script is added or replaced.
                    if (profile.GetScript(script.scriptId) == null)
                        profile.AddNewScript(script, true, true);
                    else
                        profile.UpdateScript(script, true);
                    count++;
                }
            }
            // When nothing is checked, no change is flagged and the window stays open.
            if (count > 0)
            {
                profile.configChanged = true;
                TimedMessageBox.ShowDialog(this, "Import finished", 2.0);
                Close();
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
