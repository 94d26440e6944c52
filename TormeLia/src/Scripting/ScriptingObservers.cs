/*
 * Two WPF windows for inspecting script variables. VariableObserver keeps a list of watched keys.
 * A 100 ms timer refreshes each entry from a SimVarCache or from the RPNGlobal stack and hash-map
 * tables, and entries can be added by typing, by picking in a VariableTree dialog, or by loading a
 * text file. BVarMapTree lists the LVar-to-BVar mappings of every mapping profile, grouped by
 * profile and optionally filtered. Double-clicking an entry sends its get side to OnItemSelected
 * subscribers and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Input;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Microsoft.CognitiveServices.Speech;
using Microsoft.FlightSimulator.SimConnect;
using System.Windows.Controls.Primitives;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System.Windows.Data;

namespace TormeLia.Scripting
{
    public partial class VariableObserver : Window
    {
        /// <summary>
        /// Watched entries, bound to lbEvents through the collection's default view; the timer
        /// iterates it and the add, remove, clear and load handlers change it.
        /// </summary>
        public ItemsChangeObservableCollection<VariableCounter> variableList;
        List<string> ignoreList = new List<string>();
        /// <summary>
        /// Source of the current value of plain (non-array, non-map) entries, read on every timer
        /// tick.
        /// </summary>
        private SimVarCache myVarCache = new SimVarCache();
        /// <summary>
        /// Created and started in the Loaded handler, so the Closing handler's Stop relies on
        /// Loaded having run first.
        /// </summary>
        private DispatcherTimer updateTimer;

        /// <summary>
        /// The picker dialog while it is open; it is cleared in VarTree_Closed so Closing only
        /// closes a live dialog.
        /// </summary>
        private VariableTree varTree;

        public VariableObserver()
        {
            InitializeComponent();
            Loaded += EventObserver_Loaded;
            this.Closing += EventObserver_Closing;
        }

        /// <summary>
        /// Closes any open picker, stops refreshing and persists the window position; a settings
        /// failure is swallowed so closing never fails on it.
        /// </summary>
        private void EventObserver_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (varTree != null)
                varTree.Close();

            updateTimer.Stop();

            try
            {
                Properties.Settings.Default.VariableObserverWindowLocationLeft = Left;
                Properties.Settings.Default.VariableObserverWindowLocationTop = Top;
                Properties.Settings.Default.Save();
            }
            catch
            { }
        }

        /// <summary>
        /// Restores the saved position, falling back to centring on the owner if reading settings
        /// throws, then builds the bound list and starts the refresh timer.
        /// </summary>
        private void EventObserver_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = Properties.Settings.Default.VariableObserverWindowLocationLeft;
                Top = Properties.Settings.Default.VariableObserverWindowLocationTop;
            }
            catch
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // Binding through the default collection view instead of the raw collection lets the
            // view layer handle sorting or filtering without touching variableList.
            variableList = new ItemsChangeObservableCollection<VariableCounter>();
            ICollectionView view = CollectionViewSource.GetDefaultView(variableList);
            lbEvents.ItemsSource = view;

            updateTimer = new DispatcherTimer();
            // 100 ms interval: entries refresh about ten times per second on the UI thread, so
            // each tick must stay cheap.
            updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            updateTimer.Tick += updateTimer_Tick;
            updateTimer.Start();
            tbScript.Focus();
        }

        /// <summary>
        /// For stack and hash-map entries, the tick keeps one child row per element. It rebuilds
        /// the children only when the element count changes and otherwise reuses them in place.
        /// Plain entries read a single value from the cache.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            foreach (VariableCounter vc in variableList)
            {
                if (vc.variableType == WATCHVAR_TYPE.STACK)
                {
                    InternalStack stack;
                    if (RPNGlobal.internalStacks.TryGetValue(vc.arrayName, out stack))
                    {
                        int vcCount = vc.Children.Count;
                        int stackCount = stack.count();
                        // Rebuild only on a size change, e.g. a stack going from 2 to 3 items
                        // clears both children and creates rows "0", "1", "2". Equal counts just
                        // refresh values, which avoids recreating rows every 100 ms.
                        bool childrenChange = vcCount != stackCount;
                        if (childrenChange)
                        {
                            vc.Children.Clear();
                        }

                        // Children are addressed by position, so row i always shows stack element
                        // i; when counts match, vc.Children[i] is valid because both lists have
                        // stackCount items.
                        for (int i = 0; i < stackCount; i++)
                        {
                            VariableCounter vcChild = null;
                            if (childrenChange)
                            {
                                vcChild = new VariableCounter(i.ToString() ?? "", WATCHVAR_TYPE.VARIABLE);
                                vc.Children.Add(vcChild);
                            }
                            else
                            {
                                vcChild = vc.Children[i];
                            }

                            if (vcChild != null)
                            {
                                // The stack's concrete type decides which typed get overload
                                // supplies the value shown.
                                if (stack is StringStack)
                                {
                                    vcChild.UpdateValue(((StringStack)stack).get(i));
                                }
                                else
                                {
                                    vcChild.UpdateValue(((NumericalStack)stack).get(i));
                                }
                            }
                        }
                    }
                }
                else if (vc.variableType == WATCHVAR_TYPE.HASHMAP)
                {
                    Dictionary<string, string> hashMap;
                    if (RPNGlobal.internalHashMaps.TryGetValue(vc.arrayName, out hashMap))
                    {
                        int vcCount = vc.Children.Count;
                        int hashMapCount = hashMap.Values.Count;
                        // Keys are copied into a list so that position i picks a key; each child
                        // row shows "key value" for that key, so a reused row still displays the
                        // right key even if the map's keys changed while the count stayed the
                        // same.
                        List<string> keys = new List<string>();
                        keys.AddRange(hashMap.Keys);

                        bool childrenChange = vcCount != hashMapCount;
                        if (childrenChange)
                        {
                            vc.Children.Clear();
                        }

                        for (int i = 0; i < hashMapCount; i++)
                        {
                            VariableCounter vcChild = null;
                            if (childrenChange)
                            {
                                vcChild = new VariableCounter(i.ToString() ?? "", WATCHVAR_TYPE.VARIABLE);
                                vc.Children.Add(vcChild);
                            }
                            else
                            {
                                vcChild = vc.Children[i];
                            }

                            if (vcChild != null)
                            {
                                vcChild.UpdateValue(keys[i] + " " + hashMap[keys[i]]);
                            }
                        }
                    }
                }
                else
                {
                    // Keys carrying a ", String" type or naming a string array are read as text;
                    // everything else is read as a numeric value.
                    if (vc.variableKey.Contains(", String") || vc.variableKey.Contains("STRARR"))
                    { vc.UpdateValue(myVarCache.GetStringValue(vc.variableKey)); }
                    else
                    { vc.UpdateValue(myVarCache.GetValue(vc.variableKey)); }
                }
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the picker modally with this window as owner; single and multi selections arrive
        /// through the two handlers wired below.
        /// </summary>
        private void bSelectVar_Click(object sender, RoutedEventArgs e)
        {
            varTree = new VariableTree(true, false, false, true, true, false, false, true);
            varTree.OnItemSelected += VarTree_OnItemSelected; ;
            varTree.OnItemMultiSelected += VarTree_OnItemMultiSelected; ;
            varTree.Closed += VarTree_Closed;
            varTree.Owner = this;
            varTree.ShowDialog();
        }

        private void VarTree_Closed(object sender, EventArgs e)
        {
            varTree = null;
        }

        /// <summary>
        /// Normalises the picked id into a parenthesised key with a "String" suffix in fixed case,
        /// then puts it in tbScript for the user to add. Example: "L:Name, string" becomes "L:Name,
        /// String" and then "(L:Name, String)". Cutting at indexOfType drops everything after the
        /// match, so for an id that already starts with "(", the closing parenthesis is re-appended
        /// with the suffix.
        /// </summary>
        private void VarTree_OnItemSelected(EventTreeSelection _args)
        {
            int indexOfType = _args.eventId.ToLower().IndexOf(", string");
            if (_args.eventId.StartsWith("("))
            {
                // indexOfType > 0 requires the suffix after at least one character; -1 (absent)
                // leaves the id unchanged.
                if (indexOfType > 0)
                {
                    _args.eventId = _args.eventId.Substring(0, indexOfType) + ", String)";
                }
                tbScript.Text = _args.eventId.Trim();
            }
            else
            {
                if (indexOfType > 0)
                {
                    _args.eventId = _args.eventId.Substring(0, indexOfType) + ", String";
                }
                tbScript.Text = "(" + _args.eventId.Trim() + ")";
            }
        }

        /// <summary>
        /// Same normalisation as the single-select handler, followed by an immediate add, so each
        /// multi-selected item becomes a watched entry without a separate Add click.
        /// </summary>
        private void VarTree_OnItemMultiSelected(EventTreeSelection _args)
        {
            int indexOfType = _args.eventId.ToLower().IndexOf(", string");
            if (_args.eventId.StartsWith("("))
            {
                if (indexOfType > 0)
                {
                    _args.eventId = _args.eventId.Substring(0, indexOfType) + ", String)";
                }
                tbScript.Text = _args.eventId.Trim();
            }
            else
            {
                if (indexOfType > 0)
                {
                    _args.eventId = _args.eventId.Substring(0, indexOfType) + ", String";
                }
                tbScript.Text = "(" + _args.eventId.Trim() + ")";
            }
            bAddVar_Click(null, null);
        }

        /// <summary>
        /// Removes the first entry whose key exactly equals the textbox text, with no trimming or
        /// parenthesis wrapping.
        /// </summary>
        private void bRemoveVar_Click(object sender, RoutedEventArgs e)
        {
            // find variable 
            foreach (VariableCounter vc in variableList)
            {
                if (vc.variableKey.Equals(tbScript.Text))
                {
                    variableList.Remove(vc);
                    // The break is required: removing from variableList invalidates the foreach
                    // enumerator, so continuing the loop would throw.
                    break;
                }
            }
        }

        /// <summary>
        /// Wraps the typed key in parentheses if needed, e.g. "L:Foo" becomes "(L:Foo)", and
        /// classifies it. Array keys become STACK entries and HASHMAP keys become HASHMAP entries,
        /// both only if the named table exists at that moment; otherwise nothing is added.
        /// Everything else becomes a plain VARIABLE.
        /// </summary>
        private void bAddVar_Click(object sender, RoutedEventArgs e)
        {
            if (tbScript.Text != null && tbScript.Text.Length > 0)
            {
                string key = tbScript.Text.Trim();
                if (!key.StartsWith("("))
                {
                    key = "(" + key;
                }
                if (!key.EndsWith(")"))
                {
                    key += ")";
                }
                if (key.Contains("STRARR") || key.Contains("NUMARR"))
                {
                    InternalStack stack;
                    // Extracts the table name: "(STRARR:list)" gives "STRARR:list" and then
                    // "list". Without a ':' IndexOf returns -1, so Substring(0) keeps the whole
                    // bare key.
                    string internalKey = key.Replace("(", "").Replace(")", "");
                    internalKey = internalKey.Substring(internalKey.IndexOf(":") + 1);
                    if (RPNGlobal.internalStacks.TryGetValue(internalKey, out stack))
                    {
                        VariableCounter stackVar = new VariableCounter(key, WATCHVAR_TYPE.STACK);
                        stackVar.arrayName = internalKey;
                        // Contains relies on VariableCounter's equality, so an entry equal to one
                        // already watched is not added twice.
                        if (!variableList.Contains(stackVar))
                        { variableList.Add(stackVar); }
                    }
                }
                else if (key.Contains("HASHMAP"))
                {
                    Dictionary<string, string> hashMap;
                    string internalKey = key.Replace("(", "").Replace(")", "");
                    internalKey = internalKey.Substring(internalKey.IndexOf(":") + 1);
                    if (RPNGlobal.internalHashMaps.TryGetValue(internalKey, out hashMap))
                    {
                        VariableCounter stackVar = new VariableCounter(key, WATCHVAR_TYPE.HASHMAP);
                        stackVar.arrayName = internalKey;
                        if (!variableList.Contains(stackVar))
                        { variableList.Add(stackVar); }
                    }
                }
                else
                {
                    VariableCounter varC = new VariableCounter(key, WATCHVAR_TYPE.VARIABLE);
                    if (!variableList.Contains(varC))
                    { variableList.Add(varC); }
                }
                // The textbox is cleared only after a non-empty submission, whether or not an
                // entry was actually added.
                tbScript.Text = "";
            }
        }

        private void tbScript_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Turns middle dots in the typed or pasted text into plain spaces.
            tbScript.Text = tbScript.Text.Replace("·", " ");
        }

        /// <summary>
        /// Right-clicking a row copies its full header text; the catch covers clipboard failures
        /// such as the clipboard being held by another process.
        /// </summary>
        private void OnItemMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is TreeViewItem)
                {
                    Clipboard.SetText(((TreeViewItem)sender).Header.ToString());
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Left-clicking a row loads its key into tbScript, taking text up to and including the
        /// first ')'. For example "(A:FOO, Number) 12" gives "(A:FOO, Number)", ready for Remove.
        /// With no ')' the result is an empty string.
        /// </summary>
        private void OnItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is TreeViewItem)
                {
                    string entry = ((TreeViewItem)sender).Header.ToString();
                    tbScript.Text = entry.Substring(0, entry.IndexOf(")") + 1);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Writes one key per line, in list order, only when the list shows at least one entry; the
        /// format is what bLoadVars_Click reads back.
        /// </summary>
        private void bSaveVars_Click(object sender, RoutedEventArgs e)
        {
            if (lbEvents.Items.Count > 0)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.FileName = "AAO_Observed_Variables.txt";
                dialog.DefaultExt = ".txt";
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.Filter = "Sim Variable List (.txt)|*.txt";
                if (dialog.ShowDialog() == true)
                {
                    using (StreamWriter sw = new StreamWriter(dialog.FileName))
                    {
                        foreach (VariableCounter vc in variableList)
                        {
                            sw.WriteLine(vc.variableKey);
                        }

                    }
                    TimedMessageBox.Show(this, "List saved", 3);
                }
            }
        }

        /// <summary>
        /// Reads a key per line and applies the same wrapping and classification as bAddVar_Click.
        /// Array and map lines are silently skipped if their table does not exist yet, and keys
        /// already watched are not duplicated.
        /// </summary>
        private void bLoadVars_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.FileName = "*.txt";
            dialog.DefaultExt = ".txt";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.Filter = "Sim Variable List  (.txt)|*.txt";
            if (dialog.ShowDialog() == true)
            {
                using (StreamReader sw = new StreamReader(dialog.FileName))
                {
                    string line = "";
                    while ((line = sw.ReadLine()) != null)
                    {
                        string key = line.Trim();
                        if (!key.StartsWith("("))
                        {
                            key = "(" + key;
                        }
                        if (!key.EndsWith(")"))
                        {
                            key += ")";
                        }
                        if (key.Contains("STRARR") || key.Contains("NUMARR"))
                        {
                            InternalStack stack;
                            string internalKey = key.Replace("(", "").Replace(")", "");
                            internalKey = internalKey.Substring(internalKey.IndexOf(":") + 1);
                            if (RPNGlobal.internalStacks.TryGetValue(internalKey, out stack))
                            {
                                VariableCounter stackVar = new VariableCounter(key, WATCHVAR_TYPE.STACK);
                                stackVar.arrayName = internalKey;
                                if (!variableList.Contains(stackVar))
                                { variableList.Add(stackVar); }
                            }
                        }
                        else if (key.Contains("HASHMAP"))
                        {
                            Dictionary<string, string> hashMap;
                            string internalKey = key.Replace("(", "").Replace(")", "");
                            internalKey = internalKey.Substring(internalKey.IndexOf(":") + 1);
                            if (RPNGlobal.internalHashMaps.TryGetValue(internalKey, out hashMap))
                            {
                                VariableCounter stackVar = new VariableCounter(key, WATCHVAR_TYPE.HASHMAP);
                                stackVar.arrayName = internalKey;
                                if (!variableList.Contains(stackVar))
                                { variableList.Add(stackVar); }
                            }
                        }
                        else
                        {
                            VariableCounter varC = new VariableCounter(key, WATCHVAR_TYPE.VARIABLE);
                            if (!variableList.Contains(varC))
                            { variableList.Add(varC); }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Drops every watched entry; the timer simply has nothing to refresh on its next tick.
        /// </summary>
        private void bClearList_Click(object sender, RoutedEventArgs e)
        {
            variableList.Clear();
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Delete removes the entry whose key is in tbScript, usually placed there by a left
            // click on a row.
            if (e.Key == Key.Delete)
            {
                bRemoveVar_Click(null, null);
            }
        }
    }


    public partial class BVarMapTree : System.Windows.Window
    {
        /// <summary>
        /// Subscribers receive the profile name as the group and the mapping's get side as the
        /// selection.
        /// </summary>
        public delegate void ItemSelected(EventTreeSelection _args);
        public event ItemSelected OnItemSelected;

        /// <summary>
        /// Null means no filtering; otherwise a case-insensitive substring matched against each
        /// entry's header.
        /// </summary>
        private string filter;

        public BVarMapTree()
        {
            InitializeComponent();
            Loaded += BVarMapTree_Loaded;

            filter = null;
            // The tree is filled in the constructor, so the list is ready before the window is
            // shown.
            PopulateTreeView();
        }

        private void BVarMapTree_Loaded(object sender, RoutedEventArgs e)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            tbFilter.Focus();
        }

        /// <summary>
        /// Rebuilds the tree from scratch: one group per mapping profile, holding the mappings
        /// whose header passes the filter. Profiles with no matching mapping are left out entirely.
        /// </summary>
        private void PopulateTreeView()
        {
            tvEvents.Items.Clear();

            foreach (MsfsBvarHook.BVarMappingProfile bvarProfile in Definitions.Instance.bvarMappingsDB.mappingProfiles)
            {
                TreeViewItem groupItem = new TreeViewItem();
                groupItem.Header = bvarProfile.name;

                foreach (MsfsBvarHook.LVarBVarMapping map in bvarProfile.mappings)
                {
                    TreeViewItem entryItem = new TreeViewItem();
                    // The header drops the first character of the get variable and uses "::" as
                    // the separator that the click handlers split on, e.g. "XL:ABC" with "B:SET"
                    // gives "(>L:ABC:: B:SET".
                    entryItem.Header = "(>" + map.LVarGetVariable.Substring(1) + ":: " + map.BVarSetVariable;
                    if (filter == null || entryItem.Header.ToString().ToLower().Contains(filter.ToLower()))
                    { groupItem.Items.Add(entryItem); }
                }
                if (groupItem.Items.Count > 0)
                {
                    tvEvents.Items.Add(groupItem);
                }
            }

            // The ascending Header sort applies to the top-level profile groups; entries inside a
            // group keep mapping order.
            tvEvents.Items.SortDescriptions.Clear();
            tvEvents.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
            tvEvents.Items.Refresh();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The handler fires on the group item, which is not itself selected when a child was
        /// clicked, so it searches one level down for the selected child. It reports the child's
        /// text before "::" and closes the window. Double-clicking a selected group does nothing.
        /// </summary>
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeViewItem && !((TreeViewItem)sender).IsSelected)
            {
                // find selected item... 1 level down!
                foreach (TreeViewItem item in ((TreeViewItem)sender).Items)
                {
                    if (item.IsSelected)
                    {
                        // found it!
                        if (item.Parent != null && item.Parent is TreeViewItem)
                        {
                            string group = ((TreeViewItem)item.Parent).Header.ToString();
                            // Takes the header up to "::", e.g. "(>L:ABC:: B:SET" gives "(>L:ABC".
                            string selection = item.Header.ToString().Substring(0, item.Header.ToString().IndexOf("::"));
                            EventTreeSelection evt = new EventTreeSelection(group, selection);
                            if (OnItemSelected != null)
                            {
                                OnItemSelected(evt);
                            }
                            this.Close();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// An empty box clears the filter, so Filter with no text shows every mapping again.
        /// </summary>
        private void BFilter_Click(object sender, RoutedEventArgs e)
        {
            if (tbFilter.Text != null && tbFilter.Text.Length > 0)
            {
                filter = tbFilter.Text;
            }
            else
            {
                filter = null;
            }
            PopulateTreeView();
        }

        private void BClearFilter_Click(object sender, RoutedEventArgs e)
        {
            filter = null;
            PopulateTreeView();
        }

        private void bCollapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem Item in tvEvents.Items)
            {
                CollapseTreeviewItems(Item);
            }
        }

        // Recursive collapse call
        private void CollapseTreeviewItems(TreeViewItem Item)
        {
            Item.IsExpanded = false;
            foreach (TreeViewItem subitem in Item.Items)
            {
                subitem.IsExpanded = false;
                if (subitem.HasItems)
                {
                    CollapseTreeviewItems(subitem);
                }
            }
        }

        /// <summary>
        /// Copies to the clipboard the selected child's header up to its first ':', with ')'
        /// removed. It uses the same one-level search as the double-click handler, and clipboard
        /// errors are swallowed.
        /// </summary>
        private void OnItemMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is TreeViewItem && !((TreeViewItem)sender).IsSelected)
                {
                    // find selected item... 1 level down!
                    foreach (TreeViewItem item in ((TreeViewItem)sender).Items)
                    {
                        if (item.IsSelected)
                        {
                            // found it!
                            if (item.Parent != null && item.Parent is TreeViewItem)
                            {
                                string volume = item.Header.ToString().Substring(0, item.Header.ToString().IndexOf(":")).Replace(")", "");
                                int indexOfType = volume.IndexOf(":");
                                if (indexOfType > 0)
                                {
                                    volume = volume.Substring(indexOfType + 1);
                                }
                                Clipboard.SetText(volume);
                                break;
                            }
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Enter in the filter box applies the filter just as the Filter button does.
        /// </summary>
        private void tbFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BFilter_Click(null, null);
            }
        }

    }

}
