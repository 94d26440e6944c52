/*
 * Dialog for managing saved layouts of desktop web windows held in the shared profile. It lists
 * templates sorted by title. It snapshots the caller's open windows into a new or overwritten
 * template, deletes templates, and exports selected ones to XML. Imports come back with positions
 * normalized and titles made unique. Applying a layout is left to the subscriber of OnApplyLayout,
 * and the profile's WriteXML runs when the window closes.
 */
using TormeLia.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// Interaction logic for DesktopWebTemplateManager.xaml
    /// </summary>
    public partial class DesktopWebTemplateManager : Window
    {
        /// <summary>
        /// Shared profile singleton; template edits below change its DesktopWebTemplates list in
        /// place and reach disk only through the WriteXML call on closing.
        /// </summary>
        private Definitions profile = Definitions.Instance;
        private bool lockedLayout;
        private bool canhide;
        /// <summary>
        /// The constructor replaces this list with the caller's, so Save and Overwrite read the
        /// definitions of whatever windows the caller has open at click time.
        /// </summary>
        private List<IDesktopWebWindow> activeFips = new List<IDesktopWebWindow>();

        public DesktopWebTemplateManager(List<IDesktopWebWindow> afi, bool lockedLayout, bool canhide)
        {
            InitializeComponent();

            // Closing runs both for Close() calls and for the title-bar close, so deletions,
            // imports and saves are written even when the dialog is cancelled.
            this.Closing += DesktopWebTemplateManager_Closing;
            this.activeFips = afi;
            this.lockedLayout = lockedLayout;
            this.canhide = canhide;

            PopulateListBox();
        }

        private void DesktopWebTemplateManager_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            profile.WriteXML();
        }

        /// <summary>
        /// Applies the selected template
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BLoad_Click(object sender, RoutedEventArgs e)
        {
            // The dialog does not apply the layout itself; it hands the template's guid to the
            // subscriber, and with no subscriber or no selection the click only closes.
            if (lbTemplates.SelectedItem != null)
            {
                if (OnApplyLayout != null)
                {
                    OnApplyLayout(((DesktopWebTemplate)lbTemplates.SelectedItem).guid);
                }
            }

            Close();
        }

        /// <summary>
        /// Saves a new template with current fip layout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BSave_Click(object sender, RoutedEventArgs e)
        {
            DesktopWebTemplate newTemplate = new DesktopWebTemplate();
            newTemplate.guid = Guid.NewGuid();
            newTemplate.title = new InputBox("Please enter name for layout").ShowDialog();
            newTemplate.fipslocked = lockedLayout;
            newTemplate.fipscanhide = canhide;

            // A cancelled or empty name leaves the profile untouched and the new template object
            // is dropped.
            if (newTemplate.title != null && newTemplate.title.Length > 0)
            {
                // serialize the FIPs
                newTemplate.FipsList = new List<DesktopWebDef>();
                foreach (IDesktopWebWindow ilfd in activeFips)
                {
                    // Cloning gives each stored definition a new Guid and no window references, so
                    // later moves of the live windows do not alter the saved layout.
                    newTemplate.FipsList.Add(ilfd.myDefinition.Clone());
                }

                profile.DesktopWebTemplates.Add(newTemplate);
                // Repopulating re-sorts by title so the new entry appears in its alphabetical
                // place.
                PopulateListBox();
            }
        }

        /// <summary>
        /// Cancels the form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Deletes a template
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbTemplates.SelectedItem != null)
            {
                DesktopWebTemplate s = (DesktopWebTemplate)lbTemplates.SelectedItem;
                if(AaoMessageBox.Show(this,"Do you really want to delete <" + s.title + ">?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The entry is removed from the profile and from the list box directly; no
                    // re-sort is needed because the remaining order is unchanged.
                    profile.DesktopWebTemplates.Remove(s);
                    lbTemplates.Items.Remove(s);
                }   
            }
        }

        /// <summary>
        /// Populates the list boox of temolates
        /// </summary>
        private void PopulateListBox()
        {
            lbTemplates.Items.Clear();

            // Sort uses DesktopWebTemplate.CompareTo, so the profile's own list is reordered by
            // title, not just the display.
            profile.DesktopWebTemplates.Sort();

            foreach (DesktopWebTemplate s in profile.DesktopWebTemplates)
            {
                lbTemplates.Items.Add(s);
            }
        }

        /// <summary>
        /// Overwrites the selected item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BOverwrite_Click(object sender, RoutedEventArgs e)
        {
            if (lbTemplates.SelectedItem != null)
            {
                DesktopWebTemplate s = (DesktopWebTemplate)lbTemplates.SelectedItem;
                if(AaoMessageBox.Show(this,"Do you really want to overwrite <" + s.title + ">?", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The template keeps its guid and title; only the flags and the window set are
                    // replaced with the current state.
                    s.fipslocked = lockedLayout;
                    s.fipscanhide = this.canhide;

                    s.FipsList.Clear();
                    foreach (IDesktopWebWindow ilfd in activeFips)
                    {
                        s.FipsList.Add(ilfd.myDefinition.Clone());
                    }
                    // Unlike Save, overwriting closes the dialog, which triggers the profile
                    // write.
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Subscribers receive the guid of the chosen template; the event is raised only from
        /// BLoad_Click.
        /// </summary>
        public delegate void ApplyLayoutDelegate(Guid guid);
        public event ApplyLayoutDelegate OnApplyLayout;

        private void bExport_Click(object sender, RoutedEventArgs e)
        {
            if (lbTemplates.SelectedItems != null)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                
                dialog.FileName = "AAO_AppWeb_Layout.xml";
                dialog.DefaultExt = ".xml";
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.Filter = "AAO AppWeb Layouts (.xml)|*.xml";
                if (dialog.ShowDialog() == true)
                {
                    DesktopWebTemplateList dfl = new DesktopWebTemplateList();
                    dfl.layouts = new List<DesktopWebTemplate>();
                    // Every selected template is written as it is, including its guid and absolute
                    // window positions, into one DesktopWebTemplateList document.
                    foreach (DesktopWebTemplate s in lbTemplates.SelectedItems)
                    {
                        dfl.layouts.Add(s);
                    }
                    
                    XmlSerializer serializer = new XmlSerializer(typeof(DesktopWebTemplateList));
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(dialog.FileName)) 
                    {
                            serializer.Serialize(writer, dfl);     
                    }
                    TimedMessageBox.ShowDialog(this,"Export finished", 3);
                }
            }
        }

        /// <summary>
        /// Import FIP layouts from a file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bImport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = "*.xml"; 
            dialog.DefaultExt = ".xml"; 
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.Filter = "AAO FIP Layouts (.xml)|*.xml";
            if (dialog.ShowDialog() == true)
            {
                List<DesktopWebTemplate> layouts = new List<DesktopWebTemplate>();

                // The file is first read as a list of templates, the format Export writes; any
                // error is swallowed and leaves the list empty.
                XmlSerializer ser = new XmlSerializer(typeof(DesktopWebTemplateList));
                using (System.IO.StreamReader reader = new System.IO.StreamReader(dialog.FileName)) 
                {
                    try
                    {
                        layouts = ((DesktopWebTemplateList)ser.Deserialize(reader)).layouts;
                    }
                    catch { }
                }
                // An empty result falls back to reading a single bare template; if that fails too,
                // nothing is imported and no message is shown.
                if (layouts.Count == 0)
                {
                    ser = new XmlSerializer(typeof(DesktopWebTemplate));
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(dialog.FileName)) 
                    {
                        try
                        {
                            DesktopWebTemplate dl = (DesktopWebTemplate)ser.Deserialize(reader);
                            layouts.Add(dl);
                        }
                        catch { }
                    }
                }

                foreach(DesktopWebTemplate dwt in layouts)
                {
                    // The minimums start high so the first definition sets them. The shift below
                    // moves the layout so its leftmost window sits at x 0 and its topmost at y 0:
                    // windows at (1920,100) and (2500,300) become (0,0) and (580,200).
                    int xmin = 1000000000;
                    int ymin = 1000000000;
                    foreach(DesktopWebDef fd in (dwt.FipsList))
                    {
                        if (fd.xPos < xmin)
                            xmin = fd.xPos;
                        if (fd.yPos < ymin)
                            ymin = fd.yPos;
                    }

                    foreach (DesktopWebDef fd in (dwt.FipsList))
                    {
                        fd.xPos = fd.xPos - xmin;
                        fd.yPos = fd.yPos - ymin;
                    }

                    // Finds a free title by appending _1, _2 and so on to the original title,
                    // using a case-sensitive comparison. The scan restarts after each clash
                    // because the new name may match an entry already passed: with Cockpit and
                    // Cockpit_1 present, Cockpit becomes Cockpit_1, then Cockpit_2, which is kept.
                    int iInc = 1;
                    string title = dwt.title;
                    bool bSearch = true;
                    while (bSearch)
                    {
                        bSearch = false;
                        foreach (DesktopWebTemplate s in profile.DesktopWebTemplates)
                        {
                            if (s.title.Equals(title))
                            {
                                title = dwt.title + "_" + iInc++;
                                bSearch = true;
                                break;
                            }

                        }
                    }
                    dwt.title = title;
                    // A fresh guid keeps an imported template distinct from the one it was
                    // exported from, even when the file came from this same profile.
                    dwt.guid = Guid.NewGuid();
                    profile.DesktopWebTemplates.Add(dwt);
                    // Repopulating inside the loop re-sorts the profile after each add, and the
                    // next template's title check scans the updated list, so two templates in one
                    // file with the same title also get distinct names.
                    PopulateListBox();
                }
            }
        }
    }
}
