/*
 * Editor window that assigns simulator actions to the inputs of one Saitek hardware configuration,
 * either globally or per aircraft. It edits cloned copies of the global events and shows aircraft
 * overrides in their place. It fills a tree of selectable actions from the event lists, input
 * events, L: variables, HTML events and custom variables. Double-clicking a tree entry, or
 * entering RPN text, writes the chosen action into the selected row's downEvent. The apply buttons
 * then copy rows into the global definition or store the rows that differ as aircraft overrides.
 */
using System.Windows.Controls;using System.Windows.Media;
using System.Windows.Media.Imaging;using System.Windows;
using System;using System.Windows.Input;
using TormeLia.SimConnectDefinitions;using System.Windows.Resources;
using System.Collections.Generic;using System.Drawing;
using System.Drawing.Imaging;



namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Interaction logic for ManagePanelEvents.xaml
    /// </summary>
    public partial class ManagePanelEvents : Window
    {
        /// <summary>
        /// Working copy holding each global event cloned at construction, so editing these rows
        /// leaves farDefinition unchanged until an apply button copies them back.
        /// </summary>
        SaitekHardwareConfiguration myDefinition;
        /// <summary>
        /// The global hardware configuration passed in; BApply_Click writes assignments into it and
        /// BApplyToAc_Click compares rows against it.
        /// </summary>
        SaitekHardwareConfiguration farDefinition;

        
        /// <summary>
        /// Aircraft whose overrides are shown and saved; it may be null until the user picks one
        /// through the load dialog.
        /// </summary>
        AircraftConfiguration currentAcConfig;

        /// <summary>
        /// Null means no filtering; otherwise a tree leaf is kept only when its header contains
        /// this text, ignoring case.
        /// </summary>
        string filter;

        public ManagePanelEvents(SaitekHardwareConfiguration farDefinition, AircraftConfiguration acConfig)
        {
            InitializeComponent();

            this.farDefinition = farDefinition;
            this.currentAcConfig = acConfig;

            // Ensures an override list exists whenever an aircraft is set, so later loops can walk
            // it without another null check.
            if (currentAcConfig != null && currentAcConfig.overrideSaitekEvents == null)
            {
                currentAcConfig.overrideSaitekEvents = new List<SaitekEvent>();
            }

            myDefinition = new SaitekHardwareConfiguration();
            myDefinition.saitekEvents = new List<SaitekEvent>();

            foreach (SaitekEvent se in farDefinition.saitekEvents)
            {
                myDefinition.saitekEvents.Add(se.Clone());
            }

            
            Title = "Assign events for " + farDefinition.DeviceType;

            PopulateListView();
            PopulateTreeView();
        }

        /// <summary>
        /// Builds one row per working event, in working-list order. If the aircraft has an override
        /// with the same sevent, the first such override object is shown instead, so edits to that
        /// row change the aircraft override itself.
        /// </summary>
        private void PopulateListView()
        {
            lvAssign.Items.Clear();
            foreach (SaitekEvent se in myDefinition.saitekEvents)
            {
                bool seFound = false;

                if (currentAcConfig != null)
                {
                    if(currentAcConfig.overrideSaitekEvents != null)
                    {
                        foreach (SaitekEvent oseat in currentAcConfig.overrideSaitekEvents)
                        {
                            if (oseat.sevent == se.sevent)
                            {
                                lvAssign.Items.Add(oseat);
                                seFound = true;
                                break;
                            }
                        }
                    }

                }
                if (!seFound)
                {
                    lvAssign.Items.Add(se);
                }
            }
        }

        /// <summary>
        /// Rebuilds the action tree from scratch on each call, applying the current filter. Leaf
        /// headers are a name, a colon, then a description or a suffix such as ": 1 (&gt;L:)".
        /// OnItemMouseDoubleClick parses exactly these shapes back, so a header format changed here
        /// needs a matching change there.
        /// </summary>
        private void PopulateTreeView()
        {
            tvEvents.Items.Clear();
            foreach (FlightSimEventGroup fsvToc in FlightSimEventList.Instance.groupedEvents)
            {
                if(fsvToc.Label.StartsWith("!! ") == true)
                {
                    continue;
                }

                TreeViewItem tviToc = new TreeViewItem();
                tviToc.Header = fsvToc.Label;
                foreach (FlightSimEvent fsv in fsvToc.events)
                {
                    TreeViewItem tvi_event = new TreeViewItem();
                    // B: events carry the ": 1 (>B:)" suffix so the double-click handler can build
                    // a (>B:name) action when the name is not among the known events.
                    if (fsv.type == FS_EVENT_TYPE.BVAR)
                    {
                        tvi_event.Header = fsv.SimulatorEventName + ": " + fsv.Description + ": 1 (>B:)";
                    }
                    else
                    {
                        tvi_event.Header = fsv.SimulatorEventName + ": " + fsv.Description;
                    }
                    if (filter == null || tvi_event.Header.ToString().ToLower().Contains(filter.ToLower()))
                    {
                        tviToc.Items.Add(tvi_event);
                    }
                }
                // A group that the filter leaves empty is not added, so a filter with no hits in a
                // group hides that whole group.
                if(tviToc.Items.Count > 0)
                {
                    tvEvents.Items.Add(tviToc);
                }
            }

            // Aircraft interface groups are added without the "!! " label check used above.
            foreach (FlightSimEventGroup aifsvToc in AircraftInterfaceList.Instance.groupedEvents)
            {
                TreeViewItem tviaifsv = new TreeViewItem(); ;
                tviaifsv.Header = aifsvToc.Label;

                
                foreach (FlightSimEvent fsv in aifsvToc.events)
                {
                    TreeViewItem tvi_event = new TreeViewItem();
                    if (fsv.type == FS_EVENT_TYPE.BVAR)
                    {
                        tvi_event.Header = fsv.SimulatorEventName + ": " + fsv.Description + ": 1 (>B:)";
                    }
                    else
                    {
                        tvi_event.Header = fsv.SimulatorEventName + ": " + fsv.Description;
                    }


                    if (filter == null || tvi_event.Header.ToString().ToLower().Contains(filter.ToLower()))
                    {
                        tviaifsv.Items.Add(tvi_event);
                    }

                }
                if (tviaifsv.Items.Count > 0)
                {
                    tvEvents.Items.Add(tviaifsv);
                }
            }

            

            TreeViewItem tviToCinpEv = new TreeViewItem();
            tviToCinpEv.Header = Definitions.IE_GROUP;
            // Input events come from the keys of SimVarCache.InputEvents; each becomes a leaf with
            // the (>IE:) suffix.
            foreach (string evt in SimVarCache.InputEvents.Keys)
            {
                TreeViewItem tviEvent = new TreeViewItem();
                tviEvent.Header = evt + ": 1 (>IE:)";

                if (filter == null || tviEvent.Header.ToString().ToLower().Contains(filter.ToLower()))
                {
                    tviToCinpEv.Items.Add(tviEvent);
                }
            }
            if (tviToCinpEv.Items.Count > 0)
            {
                // Only this group sorts its own children by header; the other groups keep their
                // source order.
                tviToCinpEv.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Header", System.ComponentModel.ListSortDirection.Ascending));


                tvEvents.Items.Add(tviToCinpEv);
            }

            TreeViewItem tviToClvar = new TreeViewItem();
            tviToClvar.Header = Definitions.LVAR_GROUP;
            foreach (FlightSimVariableGroup fsvToc in FlightSimVariableList.Instance.groupedVars)
            {
                // Only the first group labelled Definitions.LVAR_GROUP is used; the break below
                // ends the search after it.
                if (fsvToc.Label.Equals(Definitions.LVAR_GROUP))
                {
                    foreach (FlightSimVariable fsv in fsvToc.variables)
                    {
                        TreeViewItem tviEvent = new TreeViewItem();
                        tviEvent.Header = fsv.SimulatorVariableName + ": 1 (>L:)";

                        if (filter == null || tviEvent.Header.ToString().ToLower().Contains(filter.ToLower()))
                        {
                            tviToClvar.Items.Add(tviEvent);
                        }
                    }
                    break;
                }
            }

            if (tviToClvar.Items.Count > 0)
            {
                tvEvents.Items.Add(tviToClvar);
            }

            TreeViewItem tviToChv = new TreeViewItem();
            tviToChv.Header = Definitions.HVAR_GROUP;
            foreach (string htmlEvent in MsfsHTMLEvents.Instance.htmlEvents)
            {
                if (htmlEvent.Contains("#") || htmlEvent.StartsWith("Tag"))
                {
                    continue;
                }
                TreeViewItem tviEvent = new TreeViewItem();
                tviEvent.Header = htmlEvent + ": 1 (>H:)";

                if (filter == null || tviEvent.Header.ToString().ToLower().Contains(filter.ToLower()))
                {
                    tviToChv.Items.Add(tviEvent);
                }
            }

            if (tviToChv.Items.Count > 0)
            {
                tvEvents.Items.Add(tviToChv);
            }

            // Custom variables are grouped by their Group text, with one tree node per distinct
            // group created the first time that group is seen.
            Dictionary<String, TreeViewItem> cat = new Dictionary<String, TreeViewItem>();
            foreach (FlightSimVariable fCustVar in Definitions.Instance.custEvtDb.customVariables)
            {
                TreeViewItem tviCat;
                if (!cat.TryGetValue(fCustVar.Group, out tviCat))
                {
                    tviCat = new TreeViewItem();
                    tviCat.Header = fCustVar.Group;
                    cat.Add(fCustVar.Group, tviCat);
                }

                // Only the headers "H:", "K:" and "L:" produce leaves. A variable with any other
                // header still creates its category, and the empty check below drops that category
                // if nothing else fills it.
                if (fCustVar.Header.Equals("H:"))
                {
                    TreeViewItem tviEvent = new TreeViewItem();
                    tviEvent.Header = fCustVar.SimulatorVariableName + ": 1 (>H:)";
                    if (filter == null || tviEvent.Header.ToString().ToLower().Contains(filter.ToLower()))
                    {
                        tviCat.Items.Add(tviEvent);
                    }
                }
                if (fCustVar.Header.Equals("K:"))
                {
                    TreeViewItem tviEvent = new TreeViewItem();
                    tviEvent.Header = fCustVar.SimulatorVariableName + ": 1 (>K:)";
                    if (filter == null || tviEvent.Header.ToString().ToLower().Contains(filter.ToLower()))
                    {
                        tviCat.Items.Add(tviEvent);
                    }
                }
                if (fCustVar.Header.Equals("L:"))
                {
                    TreeViewItem tviEvent = new TreeViewItem();
                    tviEvent.Header = fCustVar.SimulatorVariableName + ": 1 (>L:)";
                    if (filter == null || tviEvent.Header.ToString().ToLower().Contains(filter.ToLower()))
                    {
                        tviCat.Items.Add(tviEvent);
                    }
                }

            }

            foreach (TreeViewItem tviToClvarg in cat.Values)
            {
                if(tviToClvarg.Items.Count > 0)
                {
                    tvEvents.Items.Add(tviToClvarg);
                }
            }

            // Clearing first keeps exactly one sort rule across repeated rebuilds; top-level
            // groups then appear in alphabetical order of their headers.
            tvEvents.Items.SortDescriptions.Clear();
            tvEvents.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Header", System.ComponentModel.ListSortDirection.Ascending));
            tvEvents.Items.Refresh();

        }
        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Acts only while a row in the list is selected. Work is done only when the sender is an
        /// unselected tree node; its children are then scanned for the selected one, which is
        /// turned into an action and stored in the row's downEvent.
        /// </summary>
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lvAssign.SelectedItem != null)
            {
                if (sender is TreeViewItem)
                {
                    if (((TreeViewItem)sender).IsSelected == false)
                    {
                        foreach (TreeViewItem tvitem in ((TreeViewItem)sender).Items)
                        {
                            if (tvitem.IsSelected != true)
                            {
                                continue;
                            }

                            bool done = false;

                            // First try: the text before the first colon, e.g. "NAME" from "NAME:
                            // description", is looked up among the known simulator events, and a
                            // clone is stored on a match.
                            string sevent = tvitem.Header.ToString().Substring(0, tvitem.Header.ToString().IndexOf(":"));
                            foreach(FlightSimEvent fsv in FlightSimEventList.Instance.simEvents)
                            {
                                if (fsv.SimulatorEventName.Equals(sevent))
                                {
                                    ((SaitekEvent)lvAssign.SelectedItem).downEvent = SaitekFlightSimEvent.cloneFrom(fsv);
                                    done = true;
                                    break;
                                }
                            }
                            // A match ends the scan; otherwise the header suffix is inspected.
                            if (done == true)
                            {
                                    break;
                            }

                            // Cutting at the last colon keeps the suffix opener. For example, "V:
                            // 1 (>L:)" becomes "V: 1 (>L", which the checks below test, and the
                            // part before the first colon, "V", builds "(>L:V, Number)".
                            sevent = tvitem.Header.ToString().Substring(0, tvitem.Header.ToString().LastIndexOf(":"));
                           
                            // L: and H: actions get a ", Number" part; B: and IE: actions do not.
                            if (sevent.Contains("(>L"))
                            {
                                string cevent = "(>L:" + sevent.Substring(0, sevent.IndexOf(":")) + ", Number)";
                                SaitekFlightSimEvent fsv = new SaitekFlightSimEvent();
                                fsv.SimulatorEventName = cevent;
                                fsv.Label = cevent;
                                ((SaitekEvent)lvAssign.SelectedItem).downEvent = fsv;
                                break;
                            }

                            if (sevent.Contains("(>B"))
                            {
                                string cevent = "(>B:" + sevent.Substring(0, sevent.IndexOf(":")) + ")";
                                SaitekFlightSimEvent fsv = new SaitekFlightSimEvent();
                                fsv.SimulatorEventName = cevent;
                                fsv.Label = cevent;
                                ((SaitekEvent)lvAssign.SelectedItem).downEvent = fsv;
                                break;
                            }

                            if (sevent.Contains("(>H"))
                            {
                                string cevent = "(>H:" + sevent.Substring(0, sevent.IndexOf(":")) + ", Number)";
                                SaitekFlightSimEvent fsv = new SaitekFlightSimEvent();
                                fsv.SimulatorEventName = cevent;
                                fsv.Label = cevent;
                                ((SaitekEvent)lvAssign.SelectedItem).downEvent = fsv;
                                break;
                            }

                            if (sevent.Contains("(>IE"))
                            {
                                string cevent = "(>IE:" + sevent.Substring(0, sevent.IndexOf(":")) + ")";
                                SaitekFlightSimEvent fsv = new SaitekFlightSimEvent();
                                fsv.SimulatorEventName = cevent;
                                fsv.Label = cevent;
                                ((SaitekEvent)lvAssign.SelectedItem).downEvent = fsv;
                                break;
                            }

                            if (sevent.Contains("(>K"))
                            {
                                string cevent = "(>K:" + sevent.Substring(0, sevent.IndexOf(":")) + ")";
                                SaitekFlightSimEvent fsv = new SaitekFlightSimEvent();
                                // K: targets are sent by their plain event name, like the known
                                // events above.
                                fsv.SimulatorEventName = sevent.Substring(0, sevent.IndexOf(":"));
                                fsv.Label = cevent;
                                ((SaitekEvent)lvAssign.SelectedItem).downEvent = fsv;
                                break;
                            }
                            // A selected child that matched nothing still ends the scan, so at
                            // most one selected child is ever examined.
                            break;
                        }
                    }

                }
                // Refreshes the rows so the new assignment shows; this also runs when nothing was
                // assigned.
                PopulateListView();
            }
        }

        private void BFilter_Click(object sender, RoutedEventArgs e)
        {
            // An empty box is treated as no filter.
            if(tbFilter.Text != null && tbFilter.Text.Length > 0)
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

        /// <summary>
        /// Sets the selected row's downEvent to null; if that row is an aircraft override object,
        /// the override itself loses its action.
        /// </summary>
        private void BClearEvent_Click(object sender, RoutedEventArgs e)
        {
            if(lvAssign.SelectedItem != null)
            {
                ((SaitekEvent)lvAssign.SelectedItem).downEvent = null;
            }
            PopulateListView();
        }

        /// <summary>
        /// Rebuilds the working list from the defaults of a panel instance created with a null
        /// device and chosen by the exact DeviceType text; an unrecognised type leaves the list
        /// empty. Aircraft overrides are cleared at once, but farDefinition changes only when an
        /// apply button is pressed.
        /// </summary>
        private void BResetToDefault_Click(object sender, RoutedEventArgs e)
        {
            myDefinition.saitekEvents.Clear();
            SaitekPanel sp = null;

            if (farDefinition.DeviceType.Equals("Radio Panel"))
            {
                sp = new RadioPanel(null, true, true);
            }
            if (farDefinition.DeviceType.Equals("Switch Panel"))
            {
                sp = new SwitchPanel(null, true, true);
            }
            if (farDefinition.DeviceType.Equals("Multi Panel"))
            {
                sp = new MultiPanel(null, true, true);
            }
            if (farDefinition.DeviceType.Equals("Trim Wheel"))
            {
                sp = new TrimWheel(null, false, true);
            }
            if (sp != null)
            {
                myDefinition.saitekEvents.AddRange(sp.GetDefaultAssignments());
            }

            if (currentAcConfig != null && currentAcConfig.overrideSaitekEvents != null)
            {
                currentAcConfig.overrideSaitekEvents.Clear();
            }

            PopulateListView();
        }

        /// <summary>
        /// Copies each row's downEvent to the first global event with the same sevent; a row with
        /// no counterpart is appended as the row object itself. Because override rows stand in for
        /// working copies, their actions are also written into the global definition.
        /// </summary>
        private void BApply_Click(object sender, RoutedEventArgs e)
        {
            foreach (SaitekEvent se in lvAssign.Items)
            {
                bool seFound = false;
                foreach (SaitekEvent farSE in farDefinition.saitekEvents)
                {
                    if (se.sevent == farSE.sevent)
                    {
                        farSE.downEvent = se.downEvent;
                        seFound = true;
                        break;
                    }
                }
                if (!seFound)
                {
                    farDefinition.saitekEvents.Add(se);   
                }
            }

            MessageBox.Show("Saved globally");
        }

        /// <summary>
        /// Saves as overrides of the current aircraft only those rows that differ from the global
        /// definition, and asks for an aircraft first when none is set.
        /// </summary>
        private void BApplyToAc_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes; a chosen config arrives through
            // CfgDlg_OnLoadAcConfig, which sets currentAcConfig.
            if(currentAcConfig == null)
            {
                OfflineMode.LoadConfig cfgDlg = new OfflineMode.LoadConfig();
                cfgDlg.OnLoadAcConfig += CfgDlg_OnLoadAcConfig;
                cfgDlg.Owner = this;
                cfgDlg.ShowDialog();

            }
            // Still null when no config was loaded or GetConfig found none; nothing is saved then.
            if (currentAcConfig == null)
            {

                return;
            }

            if (currentAcConfig.overrideSaitekEvents == null)
            {
                currentAcConfig.overrideSaitekEvents = new List<SaitekEvent>();
            }

            List<SaitekEvent> overrideEvents = new List<SaitekEvent>();

            foreach (SaitekEvent seLv in lvAssign.Items)
            {
               
                foreach (SaitekEvent farSE in farDefinition.saitekEvents)
                {
                    // A row is skipped only when both it and the global event have a downEvent
                    // with the same SimulatorEventName. If either downEvent is null, the row
                    // counts as different and is stored; rows whose sevent is absent globally are
                    // never stored.
                    if (seLv.sevent == farSE.sevent)
                    {
                        if (seLv.downEvent != null && farSE.downEvent != null && seLv.downEvent.SimulatorEventName.Equals(farSE.downEvent.SimulatorEventName) == true)
                        {
                            break;
                        }

                        overrideEvents.Add(seLv);

                        break;
                    }
                }
               
            }

            
            // Merges into the aircraft list: an existing override with the same sevent takes the
            // new downEvent, otherwise the row object is appended.
            foreach(SaitekEvent seact in overrideEvents)
            {
                bool seFound = false;
                foreach (SaitekEvent acSe in currentAcConfig.overrideSaitekEvents)
                {
                    if (seact.sevent == acSe.sevent)
                    {
                        acSe.downEvent = seact.downEvent;
                        seFound = true;
                        break;
                    }
                }
                if (!seFound)
                {
                    currentAcConfig.overrideSaitekEvents.Add(seact);
                }
                // These run once per stored override inside the loop. When no row differs, the
                // config is neither reset nor marked changed, though the message below still
                // appears.
                currentAcConfig.ResetAllLists();
                Definitions.Instance.configChanged = true;
            }
            MessageBox.Show("Saved to " + currentAcConfig.aircraftId);
        }

        /// <summary>
        /// Callback from the load dialog. GetConfig may yield null, in which case BApplyToAc_Click
        /// stops; a config that is found gets an override list if it lacks one.
        /// </summary>
        private void CfgDlg_OnLoadAcConfig(string configName)
        {
            currentAcConfig = Definitions.Instance.GetConfig(configName);
            if (currentAcConfig != null && currentAcConfig.overrideSaitekEvents == null)
            {
                currentAcConfig.overrideSaitekEvents = new List<SaitekEvent>();
            }
        }

        /// <summary>
        /// Stores the box text verbatim as the selected row's action, labelled with an "S: "
        /// prefix; the text is not checked.
        /// </summary>
        private void bApplyRpn_Click(object sender, RoutedEventArgs e)
        {
            if (lvAssign.SelectedItem != null)
            {
                SaitekFlightSimEvent fsv = new SaitekFlightSimEvent();
                fsv.SimulatorEventName = tbRpn.Text;
                fsv.Label = "S: "+tbRpn.Text;
                ((SaitekEvent)lvAssign.SelectedItem).downEvent = fsv;
                PopulateListView();
            }
        }

        /// <summary>
        /// Loads the selected row's action text into the box, the reverse of bApplyRpn_Click, or
        /// empties the box when the row has no action.
        /// </summary>
        private void OnListViewItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lvAssign.SelectedItem != null)
            {
                if (((SaitekEvent)lvAssign.SelectedItem).downEvent != null)
                {
                    tbRpn.Text = ((SaitekEvent)lvAssign.SelectedItem).downEvent.SimulatorEventName;
                }
                else
                {
                    tbRpn.Text = "";
                }
            }
        }
    }
}
