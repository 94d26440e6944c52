/*
 * Shows the .txt files under the configured scripts folder as a checkable tree and acts on the
 * checked files. Run sends one bracketed tag per checked file to
 * ScriptHandler.ExecuteRemoteScriptCode, Syntax check loads each checked file into one shared
 * ScriptFileValidator window, and double-clicking a file opens it with the shell. The tree is
 * built once on Loaded, so files added afterwards appear only when the window is opened again.
 * Both recursive walks visit items in tree order, where a folder's subfolders come before its own
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.ComponentModel;
using System.Resources;
using TormeLia.Properties;
using Microsoft.FlightSimulator.SimConnect;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace TormeLia.Scripting
{
    // Interaction logic for ScriptFileRunner.xaml
    public partial class ScriptFileRunner : Window
    {
        public ScriptFileRunner()
        {
            InitializeComponent();
            // Whether the window stays above others follows the BringToFront setting, read once at
            // construction.
            Topmost = Definitions.Instance.BringToFront;
            Loaded += ScriptRunner_Loaded;
        }

        /// <summary>
        /// Validator window shared by every syntax check; Sfv_Closing sets it back to null so the
        /// next check opens a new one.
        /// </summary>
        ScriptFileValidator sfv = null;

        private void ScriptRunner_Loaded(object sender, RoutedEventArgs e)
        {
            List<CheckableItem> checkableItems = new List<CheckableItem>();
            DirectoryInfo dInf = new DirectoryInfo(Definitions.Instance.scriptsPath);
            // Top-level folders become parent nodes with their own subtrees, and top-level files
            // are added after all folders, so folders are listed first.
            foreach (DirectoryInfo di in dInf.GetDirectories())
            {
                CheckableItem treeParent = new CheckableItem();
                // File nodes are given no Children collection here; the walks check Children for
                // null before descending.
                treeParent.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
                treeParent.Value = di.Name;
                // Tag keeps the DirectoryInfo or FileInfo; the walks tell folders from files by
                // its type and build script paths from its Name.
                treeParent.Tag = di;
                checkableItems.Add(treeParent);

                FillTreeRecursively(treeParent, di);
            }

            // Only files matching *.txt are listed; other files are ignored.
            foreach (FileInfo fi in dInf.GetFiles("*.txt"))
            {
                CheckableItem treeParent = new CheckableItem();
                treeParent.Value = fi.Name;
                treeParent.Tag = fi;
                checkableItems.Add(treeParent);
            }

            tvItems.ItemsSource = checkableItems;
        }

        /// <summary>
        /// Mirrors the top-level loop for one folder, recursing depth-first into each subfolder
        /// before adding that folder's own .txt files.
        /// </summary>
        private void FillTreeRecursively(CheckableItem treeParent, DirectoryInfo dirInf)
        {
            foreach (DirectoryInfo di in dirInf.GetDirectories())
            {
                CheckableItem treeItem = new CheckableItem();
                treeItem.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
                treeItem.Value = di.Name;
                treeItem.Tag = di;
                treeParent.Children.Add(treeItem);
                FillTreeRecursively(treeItem, di);
            }

            foreach (FileInfo fi in dirInf.GetFiles("*.txt"))
            {
                CheckableItem treeItem = new CheckableItem();
                treeItem.Value = fi.Name;
                treeItem.Tag = fi;
                treeParent.Children.Add(treeItem);
            }
        }


        private void BRun_Click(object sender, RoutedEventArgs e)
        {
            // The first checked of the three boxes picks the tag keyword; if none is checked the
            // header stays empty and the tag starts with the path.
            string scriptHeader = "";

            if (cbScritpfile.IsChecked.Value)
            {
                scriptHeader = "(SCRIPTFILE:";
            }
            else if (cbConversation.IsChecked.Value)
            {
                scriptHeader = "(CONVERSATION:";
            }
            else if (cbChecklist.IsChecked.Value)
            {
                scriptHeader = "(CHECKLIST:";
            }

            // Every root node is walked whether checked or not; only checked files produce a tag.
            foreach (CheckableItem rootTreeItems in tvItems.ItemsSource)
            {
                ExecuteRecursive(rootTreeItems, scriptHeader);
            }
        }

        private void ExecuteRecursive(CheckableItem parnt, string scriptHeader)
        {
            // Parsed on every call, including each recursive one; a value that does not parse
            // counts as 0.
            int line;
            int.TryParse(tbLine.Text, out line);

            string script_line = "";
            // A nonzero start line is appended after a pipe, so text 12 adds |12, while 0 or text
            // that does not parse adds nothing.
            if(line != 0)
            {
                script_line = "|" + tbLine.Text;
            }

            // A checked file at the root is sent by its name alone, and the walk for that node
            // ends there.
            if (parnt.IsChecked && parnt.Tag is FileInfo)
            {
                string scriptTag = scriptHeader + ((FileInfo)parnt.Tag).Name + script_line + ")";
                ScriptHandler.Instance.ExecuteRemoteScriptCode(scriptTag);
                return;
            }

            if (parnt.Children != null)
            {
                foreach (CheckableItem treeItemChildren in parnt.Children)
                {
                    if (treeItemChildren.Tag != null && treeItemChildren.Tag is FileInfo && treeItemChildren.IsChecked)
                    {
                        // The folder's name is put before each child file, and the header passed
                        // into the recursion already holds all folders above, so f.txt in B inside
                        // A yields (SCRIPTFILE:A\B\f.txt).
                        string scriptTag = scriptHeader + ((DirectoryInfo)parnt.Tag).Name + "\\" + ((FileInfo)treeItemChildren.Tag).Name + script_line + ")";
                        ScriptHandler.Instance.ExecuteRemoteScriptCode(scriptTag);
                    }

                    if (treeItemChildren.Tag != null && treeItemChildren.Tag is DirectoryInfo)
                    {
                        // Subfolders are walked whether or not they are checked; checking a folder
                        // alone sends nothing.
                        ExecuteRecursive(treeItemChildren, scriptHeader + ((DirectoryInfo)parnt.Tag).Name + "\\");
                    }
                }
            }
        }


        private void Tmb_Closed(object sender, EventArgs e)
        {
            Close();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The wheel steps the start line by one and stops at 0; text that does not parse
        /// counts as 0.
        /// </summary>
        private void TbDownValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            int val;
            int.TryParse(tbLine.Text, out val);
            if(e.Delta > 0)
            {
                val += 1;
            }
            else
            {
                if(val > 0)
                    val -= 1;
            }
            
            tbLine.Text = val.ToString();
        }

        /// <summary>
        /// Double-clicking unlocks the text box for typing; Return or leaving the box locks it
        /// again.
        /// </summary>
        private void tbValue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((TextBox)sender).IsReadOnly = false;
        }

        private void tbValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ((TextBox)sender).IsReadOnly = true;
                // Marking Return as handled stops the key from being processed further.
                e.Handled = true;
            }
        }

        private void tbValue_LostFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).IsReadOnly = true;
        }

        private void tbValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text that fails Definitions.intRegex is rejected before it reaches the box.
            e.Handled = !Definitions.intRegex.IsMatch(e.Text);
        }

        private void bSyntaxCheck_Click(object sender, RoutedEventArgs e)
        {
            
            // Only one validator window exists at a time; later checks reuse it and clear its
            // contents first.
            if(sfv == null)
            {
                sfv = new ScriptFileValidator();
                sfv.Closing += Sfv_Closing;
                sfv.Show();
            }
            sfv.ClearBox();


            foreach (CheckableItem checkableItems in tvItems.ItemsSource)
            {
                CheckRecursive(checkableItems);
            }

            
        }

        /// <summary>
        /// Same walk as ExecuteRecursive, but it passes each checked file's full path to the
        /// validator, so neither header nor start line is used.
        /// </summary>
        private void CheckRecursive(CheckableItem parnt)
        {
            if (parnt.IsChecked && parnt.Tag is FileInfo)
            {
                CallSyntaxChecker(((FileInfo)parnt.Tag).FullName);
            }

            if (parnt.Children != null)
            {
                foreach (CheckableItem treeItemChildren in parnt.Children)
                {
                    if (treeItemChildren.Tag != null && treeItemChildren.Tag is FileInfo && treeItemChildren.IsChecked)
                    {
                        CallSyntaxChecker(((FileInfo)treeItemChildren.Tag).FullName);
                    }

                    if (treeItemChildren.Tag != null && treeItemChildren.Tag is DirectoryInfo)
                    {
                        CheckRecursive(treeItemChildren);
                    }
                }
            }
        }

        private void CallSyntaxChecker(string fileName)
        {
            sfv.LoadFile(fileName);
        }



        private void Sfv_Closing(object sender, CancelEventArgs e)
        {
            sfv = null;
        }



        
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the TreeViewItem, whose Header is the bound CheckableItem.
            CheckableItem item = (CheckableItem)((TreeViewItem)sender).Header;
            if(item.Tag is FileInfo)
            {
                // Opens the file with the program the system associates with it; folder nodes are
                // ignored.
                System.Diagnostics.Process.Start(((FileInfo)item.Tag).FullName);
            }
            
        }

        
    }
}
