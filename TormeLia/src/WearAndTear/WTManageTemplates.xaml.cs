/*
 * Lists the stored wear-and-tear templates and lets the user create, edit, duplicate, delete,
 * export and import them. All operations work directly on the templates list held in the shared
 * Definitions instance, and the list box holds those same template objects. Editing opens a modal
 * WTEditTemplate on the stored object itself, so an Apply there changes the stored template in
 * place. Every change is followed by PopulateListBox, which sorts the stored list before
 * redisplaying it.
 */
namespace TormeLia.WearAndTear {
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using TormeLia;
    using System.Windows.Input;
    using Microsoft.Win32;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for WTManageTemplates.xaml
    /// </summary>
    public partial class WTManageTemplates : Window {

        /// <summary>
        /// Shared singleton holding the template database and the configChanged flag.
        /// </summary>
        private Definitions profile = Definitions.Instance;


        public WTManageTemplates() {
            InitializeComponent();
            PopulateListBox();
            
        }

        private void BCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// The Sort rearranges the stored list itself, not only the display, using WTConfig's own
        /// ordering.
        /// </summary>
        private void PopulateListBox() {
            this.lbTemplates.Items.Clear();
            profile.wtTemplatesDB.templates.Sort();


            foreach (WTConfig c in profile.wtTemplatesDB.templates) {

                this.lbTemplates.Items.Add(c);
                

            }
        }

        private void BDelete_Click(object sender, RoutedEventArgs e) {
            if (this.lbTemplates.SelectedItem == null) {
                return;
            }

            WTConfig c = (WTConfig)this.lbTemplates.SelectedItem;

            string msg = "Do you really want to delete <" + c.description + ">?";
            // The list is refreshed whichever button is pressed; only Yes removes the template and
            // marks the configuration as changed.
            MessageBoxResult result = AaoMessageBox.Show(this,msg, "Delete Template", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes) {
                profile.wtTemplatesDB.templates.Remove(c);
                profile.configChanged = true;
            }

            this.PopulateListBox();
        }

        private void bEdit_Click(object sender, RoutedEventArgs e) {
            if (this.lbTemplates.SelectedItem == null) {
                return;
            }

            // Edit and double-click behave alike. The editor works on the stored template object,
            // and Tedit_Closing refreshes the list so a renamed description shows up.
            WTEditTemplate t = new WTEditTemplate((WTConfig)this.lbTemplates.SelectedItem);


            t.Closing += Tedit_Closing;
            t.Owner = this;

            t.ShowDialog();
        }

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (this.lbTemplates.SelectedItem == null) {
                return;
            }

            WTEditTemplate t = new WTEditTemplate((WTConfig)this.lbTemplates.SelectedItem);


            t.Closing += Tedit_Closing;
            t.Owner = this;

            t.ShowDialog();
        }

        private void bDuplicate_Click(object sender, RoutedEventArgs e) {
            if (this.lbTemplates.SelectedItem == null) {
                return;
            }

            WTConfig temp = (WTConfig)this.lbTemplates.SelectedItem;
            // The clone is added as a separate template. For example, "Base" becomes "Base - Copy"
            // next to the original.
            WTConfig template = temp.clone();
            template.description = temp.description + " - Copy";
            profile.wtTemplatesDB.templates.Add(template);
            profile.configChanged = true;
           
            this.PopulateListBox();
        }

        private void bExport_Click(object sender, RoutedEventArgs e) {
            if (this.lbTemplates.SelectedItem == null) {
                return;
            }

            WTConfig template = (WTConfig)this.lbTemplates.SelectedItem;
            // Saves the selected template as XML to a file the user picks, starting in the user's
            // documents folder. File or serialization errors are not caught here.
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.FileName = "AAOWearAndTearTemplate.xml";
            dialog.DefaultExt = ".xml";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.Filter = "W+T Template (.xml)|*.xml";

            if (dialog.ShowDialog() == true) {
                var serializer = new XmlSerializer(typeof(WTConfig));

                using (var sw = new StreamWriter(dialog.FileName)) {
                    serializer.Serialize(sw, template);
                }
                TimedMessageBox.Show(this,"Export finished", 3);
            }

            
        }

        

        private void bImport_Click(object sender, RoutedEventArgs e) {

            var dialog = new OpenFileDialog();
            dialog.FileName = "*.xml";
            dialog.DefaultExt = ".xml";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.Filter = "W+T Template (.xml)|*.xml";
            if (dialog.ShowDialog() == true) {
                // Any failure in opening or deserializing the file is shown in a timed message
                // instead of propagating.
                try {

                    var serializer = new XmlSerializer(typeof(WTConfig));
                    using (var sw = new StreamReader(dialog.FileName)) {
                        WTConfig t = (WTConfig)serializer.Deserialize(sw);
                        // Definitions.Instance is the same object as profile, so the import lands
                        // in the list this window shows.
                        Definitions.Instance.wtTemplatesDB.templates.Add(t);
                        this.PopulateListBox();
                        TimedMessageBox.Show(this, "Imported: " + t.description, 3);
                    }
                }
                catch (Exception ex) {
                    TimedMessageBox.Show(this, "Import failed: " + ex.Message, 3);
                }
            }
        }

        private void bNewTempl_Click(object sender, RoutedEventArgs e) {
            
            WTConfig template = new WTConfig();
            template.description = "<enter new name>";
            template.systems = new List<WTSystem>();
            // The template is added to the database before editing starts, so it stays with its
            // placeholder name and empty systems list even if the editor is closed without Apply.
            profile.wtTemplatesDB.templates.Add(template);
            WTEditTemplate tedit = new WTEditTemplate(template);


            tedit.Closing += Tedit_Closing;
            tedit.Owner = this;

            tedit.ShowDialog();

            

        }

        private void Tedit_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            this.PopulateListBox();
        }
    }
}
