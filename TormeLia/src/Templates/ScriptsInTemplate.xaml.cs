/*
 * Takes a TemplateExport prepared by the caller and shows each of its scripts as a checked "group
 * - label" item. On Export it replaces tex.scripts with the checked ones and writes the whole
 * object as XML to a .tmpl file the user picks. Cancelling the file dialog leaves the window open
 * and tex unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace TormeLia.Templates
{
    /// <summary>
    /// Last step of a template export with scripts: lists the scripts the template uses, all
    /// checked, and writes the template file with the checked ones.
    /// </summary>
    public partial class ScriptsInTemplate : Window
    {
        private TemplateExport tex;

        public ScriptsInTemplate(TemplateExport tex)
        {
            InitializeComponent();
            this.tex = tex;
            foreach (Scripting.Script script in tex.scripts)
            {
                CheckableItem ci = new CheckableItem();
                ci.Value = script.group + " - " + script.label;
                ci.IsChecked = true;
                // The script object is kept in Tag, so checked items map straight back to scripts
                // without parsing the label text.
                ci.Tag = script;
                lbScripts.Items.Add(ci);
            }
        }

        private void BExport_Click(object sender, RoutedEventArgs e)
        {
            List<Scripting.Script> scripts = new List<Scripting.Script>();
            foreach (CheckableItem ci in lbScripts.Items)
            {
                if (ci.IsChecked)
                {
                    scripts.Add((Scripting.Script)ci.Tag);
                }
            }
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.FileName = tex.template.aircraftId + ".tmpl";
            saveFileDlg.DefaultExt = ".tmpl";
            saveFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDlg.Filter = "AAO template (.tmpl)|*.tmpl";
            if (saveFileDlg.ShowDialog() == true)
            {
                // tex.scripts is replaced only after a file was chosen, so a cancelled save keeps
                // the full list for another try.
                tex.scripts = scripts;
                // XmlSerializer writes the public fields and properties of TemplateExport. The
                // StreamWriter opened on a path overwrites any existing file of that name.
                XmlSerializer xmlSer = new XmlSerializer(typeof(TemplateExport));
                using (StreamWriter sw = new StreamWriter(saveFileDlg.FileName))
                {
                    xmlSer.Serialize(sw, tex);
                }
                TimedMessageBox.ShowDialog(this, "Export finished", 2.0);
                Close();
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
