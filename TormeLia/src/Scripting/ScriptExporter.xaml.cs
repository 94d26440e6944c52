/*
 * A window that exports chosen user scripts to an XML file. The constructor copies and sorts the
 * scripts. Loaded builds a two-level tree of CheckableItem: group nodes have a null Tag, and their
 * script children carry the Script in Tag. Export serializes the checked children as a ScriptList
 * and shows a timed message; closing that message closes the window. Shift-click on a group node
 * checks a run of groups.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Interaction logic for ScriptExporter.xaml
    /// </summary>
    public partial class ScriptExporter : Window
    {
        /// <summary>
        /// True while left Shift is held with the tree receiving key events. OnItemMouseUp reads
        /// it.
        /// </summary>
        private bool shiftOn = false;
        /// <summary>
        /// A separate list, so sorting it does not reorder Definitions.UserScripts.
        /// </summary>
        public List<Script> scriptList = new List<Script>();
        public ScriptExporter()
        {
            this.InitializeComponent();
            this.Loaded += this.ScriptExporter_Loaded;

            scriptList.AddRange(Definitions.Instance.UserScripts);
            scriptList.Sort();
        }

        private void ScriptExporter_Loaded(object sender, RoutedEventArgs e)
        {
            List<CheckableItem> root = new List<CheckableItem>();

            foreach(Script script in scriptList)
            {
                CheckableItem group = null;
                // Linear search for an existing group node, so the scripts of a group need not be
                // next to each other.
                foreach(CheckableItem item in root)
                {
                    if (item.Value.Equals(script.group))
                    {
                        group = item;
                        break;
                    }
                }
                if (group==null)
                {
                    group = new CheckableItem();
                    group.Value = script.group;
                    group.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
                    root.Add(group);
                }

                CheckableItem scr = new CheckableItem();
                scr.Value = script.label;
                // Only script nodes get a Tag. The export and shift-click code use a null Tag to
                // recognise group nodes.
                scr.Tag = script;
                group.Children.Add(scr);
            }

            this.tvItems.ItemsSource = root;        
        }

        private void BExport_Click(object sender, RoutedEventArgs e)
        {
            ScriptList scriptlist = new ScriptList();
            scriptlist.scripts = new List<Script>();

            foreach(CheckableItem item in this.tvItems.ItemsSource)
            {
                if (item.Children != null)
                {
                    foreach (CheckableItem child in item.Children)
                    {
                        // Only checked child nodes are exported. A group node's own check state is
                        // not read here.
                        if (child.IsChecked && child.Tag!=null)
                        {
                            if (cbEdition.IsChecked == true)
                            {
                                // The edition is cleared on a copy, so the script held in
                                // Definitions keeps its edition.
                                Script clone = ((Script)(child.Tag)).Clone();
                                clone.edition = null;
                                scriptlist.scripts.Add(clone);
                            }
                            else
                            {
                                scriptlist.scripts.Add((Script)child.Tag);
                            }
                        }
                    }
                }
            }

            // Nothing is written and no dialog appears when no script is checked.
            if (scriptlist.scripts.Count > 0)
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog1.FileName = "AxisAndOhsScripts.xml";
                saveFileDialog1.DefaultExt = ".xml";
                saveFileDialog1.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                saveFileDialog1.Filter = "AAO scripts (.xml)|*.xml";
                // GetValueOrDefault turns a null dialog result into false, which is treated like
                // Cancel.
                if (saveFileDialog1.ShowDialog().GetValueOrDefault())
                {
                    System.Xml.Serialization.XmlSerializer serializer1 = new System.Xml.Serialization.XmlSerializer(typeof(ScriptList));
                    // StreamWriter with only a path overwrites an existing file.
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(saveFileDialog1.FileName))
                    {
                        serializer1.Serialize(writer, scriptlist);
                    }

                    TimedMessageBox tmb = new TimedMessageBox("Export finished", 3);
                    tmb.Owner = this;
                    // Closing the message box closes the exporter through Tmb_Closed.
                    tmb.Closed += Tmb_Closed;
                    tmb.ShowDialog();
                }
            }
        }

        private void Tmb_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void tvItems_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only left Shift is tracked; right Shift does not set the flag.
            if (e.Key == Key.LeftShift)
            {
                shiftOn = true;
            }
        }

        private void tvItems_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift)
            {
                shiftOn = false;
            }
        }

        /// <summary>
        /// A Shift-click on an unchecked node checks it. For a group node, every group node from
        /// the first checked one above down to the clicked one is also checked. Example: with
        /// groups A, B, C, D and B checked, clicking D checks C and D.
        /// </summary>
        private void OnItemMouseUp(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton==MouseButton.Left)
            {
                CheckableItem item = (CheckableItem)((TreeViewItem)sender).Header;
                if (!item.IsChecked && shiftOn)
                {
                    item.IsChecked = true;
                    if (item.Tag == null)
                    {
                        bool start = false;
                        foreach (CheckableItem citem in this.tvItems.Items)
                        {
                            // The clicked node is already checked at this point. If no node above
                            // it is checked, the loop reaches it first and returns without
                            // checking anything more.
                            if(citem.IsChecked)
                            { start = true; }
                            if(citem==item)
                            {
                                return;
                            }
                            if (start)
                            {
                                citem.IsChecked = true;
                            }
                        }
                    }
                }
            }
        }
        private void cbCheckAll_Click(object sender, RoutedEventArgs e)
        {
            // Only top-level group nodes are set here.
            foreach (CheckableItem item in this.tvItems.Items)
            {
                item.IsChecked = cbCheckAll.IsChecked.Value;
            }
        }
    }
}
