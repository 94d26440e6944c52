/*
 * Manages named layouts for web FIPs, with the cbWebTemp checkbox choosing whether the list shows
 * the profile's web templates or its desktop templates. In web mode templates can be saved from
 * the active FIPs, overwritten, deleted and applied by guid through OnApplyLayout. In desktop mode
 * the editing buttons are disabled, and loading a desktop template converts a copy of it into a
 * new web template before applying it. Import adds templates to whichever list is shown, and
 * Export writes the selected ones to XML. All changes live in Definitions.Instance and are written
 * to disk when the window closes.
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
   public partial class WebFIPTemplateManager : Window {

      /// <summary>
      /// Subscribers get only a guid and resolve it themselves; a loaded desktop template is passed
      /// as the guid of its new web copy.
      /// </summary>
      public delegate void ApplyLayoutDelegate(Guid guid);
      public event ApplyLayoutDelegate OnApplyLayout;

      Definitions profile = Definitions.Instance;
      /// <summary>
      /// FIPs currently on screen; their definitions are copied into templates by Save and
      /// Overwrite.
      /// </summary>
      List<WebFip> activeFips = new List<WebFip>();

      public WebFIPTemplateManager(List<WebFip> afi) {
         InitializeComponent();
         Closing += WebFIPTemplateManager_Closing;

         activeFips = afi;

         PopulateListBox();
      }

      private void WebFIPTemplateManager_Closing(object sender, CancelEventArgs e) {
         // Persists every list change made in this window; nothing here is written to disk
         // earlier.
         profile.WriteXML();
      }

      private void BLoad_Click(object sender, RoutedEventArgs e) {

         if (lbTemplates.SelectedItem != null && OnApplyLayout != null) {
            // In web mode the template's own guid is passed on; otherwise a web template is first
            // built from the selected desktop template.
            if ((bool)cbWebTemp.IsChecked) {
               OnApplyLayout(((DesktopFipTemplate)lbTemplates.SelectedItem).guid);
            } else {
               // Works on a clone with a new guid so the desktop template itself stays unchanged.
               DesktopFipTemplate clone = ((DesktopFipTemplate)lbTemplates.SelectedItem).Clone();
               clone.guid = Guid.NewGuid();
               // Moves the layout so its leftmost and topmost FIPs sit at 0: FIPs at (300,200) and
               // (500,150) become (0,50) and (200,0).
               double smallestX = 1000000000;
               double smallestY = 1000000000;
               foreach (var newfip in clone.FipsList) {
                  if (newfip.xPos < smallestX)
                     smallestX = newfip.xPos;
                  if (newfip.yPos < smallestY)
                     smallestY = newfip.yPos;
               }
               foreach (var newfip in clone.FipsList) {
                  newfip.xPos = newfip.xPos - smallestX;
                  newfip.yPos = newfip.yPos - smallestY;
               }

               int counter = 1;
               string name = clone.title;

               // Checks only WebFipTemplates; each clash restarts the scan with the next suffix on
               // the original title, e.g. "Cockpit", then "Cockpit_1", "Cockpit_2".
               bool nameExists = true;
               while (nameExists) {
                  nameExists = false;
                  foreach (DesktopFipTemplate dft in profile.WebFipTemplates) {
                     if (dft.title.Equals(name)) {
                        name = clone.title + "_" + counter++;
                        nameExists = true;
                        break;
                     }
                  }
               }

               clone.title = name;
               // Added before the event fires so the subscriber can find the clone's guid in
               // WebFipTemplates.
               profile.WebFipTemplates.Add(clone);
               OnApplyLayout(clone.guid);
            }
         }

         Close();
      }

      private void BSave_Click(object sender, RoutedEventArgs e) {
         // Saving acts only in web mode; no lock or hide flags are recorded here.
         if ((bool)cbWebTemp.IsChecked) {
            DesktopFipTemplate dft = new DesktopFipTemplate();
            dft.guid = Guid.NewGuid();
            dft.title = new InputBox("Please enter name for layout").ShowDialog();
            // A null or empty name from the input box abandons the save.
            if (dft.title != null && dft.title.Length > 0) {
               dft.FipsList = new List<DesktopFipDef>();
               foreach (var webfip in activeFips) {
                  dft.FipsList.Add(webfip.myDefinition.Clone());
               }
               profile.WebFipTemplates.Add(dft);
               PopulateListBox();
            }
         }
      }

      private void BCancel_Click(object sender, RoutedEventArgs e) {
         Close();
      }

      private void BDelete_Click(object sender, RoutedEventArgs e) {
         if (lbTemplates.SelectedItem != null) {
            DesktopFipTemplate desktopFipTemplate = (DesktopFipTemplate)lbTemplates.SelectedItem;
            if (AaoMessageBox.Show(this, "Do you really want to delete <" + desktopFipTemplate.title + ">?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
               // The checkbox decides which profile list loses the template; the listbox entry is
               // removed directly rather than repopulated.
               if ((bool)cbWebTemp.IsChecked) {
                  profile.WebFipTemplates.Remove((DesktopFipTemplate)lbTemplates.SelectedItem);
               } else {
                  profile.DesktopFipTemplates.Remove((DesktopFipTemplate)lbTemplates.SelectedItem);
               }
               lbTemplates.Items.Remove(lbTemplates.SelectedItem);
            }
         }
      }


      private void PopulateListBox() {
         lbTemplates.Items.Clear();

         // The checkbox state decides the source list; sorting happens in place on the profile's
         // list.
         if ((bool)cbWebTemp.IsChecked) {
            profile.WebFipTemplates.Sort();
            foreach (DesktopFipTemplate desktopFipTemplate in profile.WebFipTemplates) {
               lbTemplates.Items.Add(desktopFipTemplate);
               if (profile.DefaultWebTemplate != null) {
                  if (profile.DefaultWebTemplate.guid.Equals(desktopFipTemplate.guid)) {
                     bDefault.ToolTip = profile.DefaultWebTemplate.title;
                  }
               }
            }
         } else {
            profile.DesktopFipTemplates.Sort();
            foreach (DesktopFipTemplate desktopFipTemplate in profile.DesktopFipTemplates) {
               lbTemplates.Items.Add(desktopFipTemplate);
               if (profile.DefaultWebTemplate != null) {
                  if (profile.DefaultWebTemplate.guid.Equals(desktopFipTemplate.guid)) {
                     bDefault.ToolTip = profile.DefaultWebTemplate.title;
                  }
               }
            }
         }
      }

      private void BOverwrite_Click(object sender, RoutedEventArgs e) {
         // Acts only in web mode and replaces the FIP definitions of the selected object in place,
         // keeping its title and guid.
         if ((bool)cbWebTemp.IsChecked) {
            if (lbTemplates.SelectedItem != null) {
               DesktopFipTemplate desktopFipTemplate = (DesktopFipTemplate)lbTemplates.SelectedItem;
               if (AaoMessageBox.Show(this, "Do you really want to overwrite <" + desktopFipTemplate.title + ">?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                  desktopFipTemplate.FipsList.Clear();
                  foreach (var webfip in activeFips) {
                     desktopFipTemplate.FipsList.Add(webfip.myDefinition.Clone());
                  }
                  Close();
               }
            }
         }
      }

      private void cbWebTemp_Click(object sender, RoutedEventArgs e) {
         PopulateListBox();
         // Web mode allows editing, so the editing buttons are re-enabled after the list is
         // refilled.
         bDelete.IsEnabled = true;
         bSave.IsEnabled = true;
         bOverwrite.IsEnabled = true;
      }

      private void cbDeskTemp_Click(object sender, RoutedEventArgs e) {
         PopulateListBox();
         // Desktop templates are read-only here; loading and importing stay available.
         bDelete.IsEnabled = false;
         bSave.IsEnabled = false;
         bOverwrite.IsEnabled = false;
      }

      private void bDefault_Click(object sender, RoutedEventArgs e) {
         if (lbTemplates.SelectedItem != null) {
            DesktopFipTemplate desktopFipTemplate = (DesktopFipTemplate)lbTemplates.SelectedItem;
            // Stored by object; PopulateListBox finds it again by guid to set the tooltip.
            profile.DefaultWebTemplate = desktopFipTemplate;
            bDefault.ToolTip = profile.DefaultWebTemplate.title;
         }

      }

      private void bExport_Click(object sender, RoutedEventArgs e) {
         if (lbTemplates.SelectedItems != null) {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = "AAO_WebFips_Layout.xml";
            saveFileDialog.DefaultExt = ".xml";
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveFileDialog.Filter = "AAO FIP Layouts (.xml)|*.xml";
            if ((bool)saveFileDialog.ShowDialog()) {
               // Wraps the selection in DesktopFipTemplateList, the format Import tries first.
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
            List<DesktopFipTemplate> layouts;
            // layouts is a reference to the profile's own list, so the Add below changes the
            // profile directly and name clashes are checked only within the list being shown.
            if ((bool)cbWebTemp.IsChecked) {
               layouts = profile.WebFipTemplates;
            } else {
               layouts = profile.DesktopFipTemplates;
            }

            List<DesktopFipTemplate> importedLayouts = new List<DesktopFipTemplate>();
            XmlSerializer x = new XmlSerializer(typeof(DesktopFipTemplateList));
            using (System.IO.StreamReader reader = new System.IO.StreamReader(openFileDialog.FileName)) {
               try {
                  // Any failure of the list format leaves importedLayouts empty and triggers the
                  // single-template fallback.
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
                     // If this read fails too, the loop below runs on an empty list and only the
                     // listbox refreshes.
                     DesktopFipTemplate dftemp = (DesktopFipTemplate)x.Deserialize(reader);
                     importedLayouts.Add(dftemp);
                  } catch {

                  }
               }
            }
            foreach (DesktopFipTemplate desktopFip in importedLayouts) {
               // Same origin shift as for loading; the large start value only needs to exceed any
               // real coordinate.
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
               while (nameExists) {
                  nameExists = false;
                  foreach (DesktopFipTemplate dft in layouts) {
                     if (dft.title.Equals(name)) {
                        // The suffix always goes on the original title, so the second clash gives
                        // "_2", not "_1_1".
                        name = desktopFip.title + "_" + counter++;
                        nameExists = true;
                        break;
                     }
                  }
               }

               desktopFip.title = name;
               // New guid so imported templates never collide with ids already in the profile.
               desktopFip.guid = Guid.NewGuid();

               layouts.Add(desktopFip);
            }
            PopulateListBox();
         }
      }
   }
}
