/*
 * Keeps named snapshots of the desktop FIP window arrangement in the shared profile. Save and
 * Overwrite copy each active FIP's definition into a template, along with the lock and hide flags
 * passed to the constructor. Load only raises OnApplyLayout with the template's guid and leaves
 * applying it to the subscriber. Export and Import move templates through XML files. Every change
 * goes to lists held by Definitions.Instance and reaches disk only through the Closing handler.
 */
using TormeLia.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace TormeLia.VirtualGauges {
   public partial class DesktopFIPTemplateManager : Window {

      /// <summary>
      /// Subscribers receive only the guid and must look the template up in the profile themselves.
      /// </summary>
      public delegate void ApplyLayoutDelegate(Guid guid);
      public event ApplyLayoutDelegate OnApplyLayout;

      /// <summary>
      /// State of the live FIP windows as passed in when the manager opens; written into every
      /// template saved or overwritten here.
      /// </summary>
      bool lockedLayout;
      bool canhide;

      /// <summary>
      /// Shared singleton, so the template lists and default changed here are the same objects the
      /// rest of the program reads.
      /// </summary>
      Definitions profile = Definitions.Instance;
      List<DesktopFIP> activeFips = new List<DesktopFIP>();

      public DesktopFIPTemplateManager(List<DesktopFIP> afi, bool lockedLayout, bool canhide) {
         InitializeComponent();
         Closing += DesktopFIPTemplateManager_Closing;

         activeFips = afi;
         this.lockedLayout = lockedLayout;
         this.canhide = canhide;

         PopulateListBox();
      }

      private void DesktopFIPTemplateManager_Closing(object sender, CancelEventArgs e) {
         // Save, delete, import and default changes stay in memory until this write when the
         // window closes.
         profile.WriteXML();
      }

      private void BLoad_Click(object sender, RoutedEventArgs e) {

         // With no selection or no subscriber nothing is applied, but the window still closes.
         if (lbTemplates.SelectedItem != null && OnApplyLayout != null) {
            OnApplyLayout(((DesktopFipTemplate)lbTemplates.SelectedItem).guid);
         }

         Close();
      }

      private void BSave_Click(object sender, RoutedEventArgs e) {
         DesktopFipTemplate dft = new DesktopFipTemplate();
         dft.guid = Guid.NewGuid();
         // A null or empty name from the input box abandons the save, and the guid generated above
         // is dropped.
         dft.title = new InputBox("Please enter name for layout").ShowDialog();
         dft.fipslocked = this.lockedLayout;
         dft.fipscanhide = this.canhide;
         if (dft.title != null && dft.title.Length > 0) {
            dft.FipsList = new List<DesktopFipDef>();
            foreach (var webfip in activeFips) {
               // Stores the result of Clone() for each live definition rather than the definition
               // object itself.
               dft.FipsList.Add(webfip.myDefinition.Clone());
            }
            profile.DesktopFipTemplates.Add(dft);
            PopulateListBox();
         }
      }

      private void BCancel_Click(object sender, RoutedEventArgs e) {
         Close();
      }

      private void BDelete_Click(object sender, RoutedEventArgs e) {
         if (lbTemplates.SelectedItem != null) {
            DesktopFipTemplate desktopFipTemplate = (DesktopFipTemplate)lbTemplates.SelectedItem;
            if (AaoMessageBox.Show(this, "Do you really want to delete <" + desktopFipTemplate.title + ">?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
               profile.DesktopFipTemplates.Remove(desktopFipTemplate);
               // Removes from the profile and the listbox separately instead of repopulating; both
               // hold the same object reference.
               lbTemplates.Items.Remove(lbTemplates.SelectedItem);
            }
         }
      }

      private void PopulateListBox() {
         lbTemplates.Items.Clear();

         // Sorts the profile's own list in place, so its stored order changes too; the default
         // button's tooltip is set only if the default's guid matches a listed template.
         profile.DesktopFipTemplates.Sort();
         foreach (DesktopFipTemplate desktopFipTemplate in profile.DesktopFipTemplates) {
            lbTemplates.Items.Add(desktopFipTemplate);
            if (profile.DefaultDesktopTemplate != null) {
               if (profile.DefaultDesktopTemplate.guid.Equals(desktopFipTemplate.guid)) {
                  bDefault.ToolTip = profile.DefaultDesktopTemplate.title;
               }
            }
         }
      }

      private void BOverwrite_Click(object sender, RoutedEventArgs e) {
         if (lbTemplates.SelectedItem != null) {
            DesktopFipTemplate desktopFipTemplate = (DesktopFipTemplate)lbTemplates.SelectedItem;
            if (AaoMessageBox.Show(this, "Do you really want to overwrite <" + desktopFipTemplate.title + ">?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
               // Mutates the selected object, the same instance held in
               // profile.DesktopFipTemplates, so no re-add is needed; guid and title stay, so a
               // default pointing at it still matches.
               desktopFipTemplate.fipslocked = this.lockedLayout;
               desktopFipTemplate.fipscanhide = this.canhide;

               desktopFipTemplate.FipsList.Clear();
               foreach (var webfip in activeFips) {
                  desktopFipTemplate.FipsList.Add(webfip.myDefinition.Clone());
               }
               Close();
            }
         }
      }

      private void bExport_Click(object sender, RoutedEventArgs e) {
         if (lbTemplates.SelectedItems != null) {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "AAO_DesktopFips_Layout.xml";
            saveFileDialog.DefaultExt = ".xml";
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.Filter = "AAO FIP Layouts (.xml)|*.xml";
            if ((bool)saveFileDialog.ShowDialog()) {
               // Wraps the selection in DesktopFipTemplateList, the format Import tries first, so
               // a multi-selection travels as one file.
               DesktopFipTemplateList AAOConfig = new DesktopFipTemplateList();
               AAOConfig.layouts = new List<DesktopFipTemplate>();
               foreach (DesktopFipTemplate examp in lbTemplates.SelectedItems) {
                  AAOConfig.layouts.Add(examp);
                  
               }

               XmlSerializer x = new XmlSerializer(AAOConfig.GetType());
               using (System.IO.StreamWriter writer = new System.IO.StreamWriter(saveFileDialog.FileName)) {
                  x.Serialize(writer, AAOConfig);
               }

               TimedMessageBox.ShowDialog(this, "Export finished", 3);
            }
         }
      }

      private void bImport_Click(object sender, RoutedEventArgs e) {
         OpenFileDialog openFileDialog = new OpenFileDialog();
         openFileDialog.FileName = "*.xml";
         openFileDialog.DefaultExt = ".xml";
         openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
         openFileDialog.Filter = "AAO FIP Layouts (.xml)|*.xml";
         if ((bool)openFileDialog.ShowDialog()) {
            List<DesktopFipTemplate> importedLayouts = new List<DesktopFipTemplate> ();
            XmlSerializer x = new XmlSerializer(typeof(DesktopFipTemplateList));
            using (System.IO.StreamReader reader = new System.IO.StreamReader(openFileDialog.FileName)) {
               try {
                  // Reads the list format written by Export; any failure leaves importedLayouts
                  // empty.
                  importedLayouts = ((DesktopFipTemplateList)x.Deserialize(reader)).layouts;
               } catch {
                  // ok probably not a deskop fips backup file
               }
            }
            if (importedLayouts.Count == 0) {
               //maybe webfips layout
               x = new XmlSerializer(typeof(DesktopFipTemplate));
               using (System.IO.StreamReader reader = new System.IO.StreamReader(openFileDialog.FileName)) {
                  try {
                     DesktopFipTemplate dftemp = (DesktopFipTemplate)x.Deserialize(reader);
                     importedLayouts.Add(dftemp);
                  } catch {

                  }
               }
            }
            foreach (DesktopFipTemplate desktopFip in importedLayouts) {
               // Shifts the layout so its leftmost FIP sits at x 0 and topmost at y 0: FIPs at
               // (300,200) and (500,150) give minimums 300 and 150 and become (0,50) and (200,0).
               double smallestX = 1000000000;
               double smallestY = 1000000000;
               foreach (var newfip in desktopFip.FipsList) {
                  if (newfip.xPos < smallestX)
                     smallestX = newfip.xPos;
                  if (newfip.yPos < smallestY)
                     smallestY = newfip.yPos;
               }
               foreach (var newfip in desktopFip.FipsList) {
                  newfip.xPos = newfip.xPos - smallestX;
                  newfip.yPos = newfip.yPos - smallestY;
               }

               int counter = 1;
               string name = desktopFip.title;

               bool nameExists = true;
               // Rescans the whole list after each rename, always suffixing the original title:
               // with "Cockpit" taken the name becomes "Cockpit_1", and if that is taken too,
               // "Cockpit_2", not "Cockpit_1_2".
               while (nameExists) {
                  nameExists = false;
                  foreach (DesktopFipTemplate dft in profile.DesktopFipTemplates) {
                     if (dft.title.Equals(name)) {
                        name = desktopFip.title + "_" + counter++;
                        nameExists = true;
                        break;
                     }
                  }
               }

               desktopFip.title = name;
               // A fresh guid keeps the imported copy from sharing an id with an existing
               // template, since loading and default matching go by guid.
               desktopFip.guid = Guid.NewGuid();

               profile.DesktopFipTemplates.Add(desktopFip);
            }
            PopulateListBox();
         }
      }

      private void bDefault_Click(object sender, RoutedEventArgs e) {
         if (lbTemplates.SelectedItem != null) {
            DesktopFipTemplate desktopFipTemplate = (DesktopFipTemplate)lbTemplates.SelectedItem;
            // Stored by object; PopulateListBox later finds it again by guid to set the tooltip.
            profile.DefaultDesktopTemplate = desktopFipTemplate;
            bDefault.ToolTip = profile.DefaultDesktopTemplate.title;
         }

      }
   }
}
