/*
 * Connects the main window's layer, in-game panel, wear-and-tear, voice and joystick controls to
 * the profile, the shared local-variable cache and the script handler. Button and axis layers are
 * indexes into ControlLayerList.ControlLayers; every layer change ends in UpdateLayerBorders,
 * which copies both indexes into the cache and restyles the matching borders and labels. Panel
 * commands are sent as calculator-style script strings through ScriptHandler, mostly only while
 * scriptHandlerThread is set. The wear-and-tear handler is built on its own STA thread from a
 * config passed through the _wtConf queue. Voice dialogs share one showVoiceDlg slot, so only one
 * can be open at a time.
 */
using System;
using Microsoft.Win32;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Timers;
using System.Collections.Generic;
using SharpDX.DirectInput;
using System.Windows.Media;
using System.Windows.Interop;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Speech.Synthesis;
using Microsoft.FlightSimulator.SimConnect;
using HidLibrary;

using SharpDX.XInput;
using Nefarius.ViGEm.Client;
using System.Globalization;
using System.Net.Http;
using System.Windows.Media.Animation;
using TormeLia.Helpers;
using System.Management;

namespace TormeLia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        
        private void ButtonLVarProcessing_Click(object sender, RoutedEventArgs e)
        {
            // Only stores the toggle state in the profile; nothing here acts on it right away.
            profile.LvarsInSimconnect = ButtonLVarProcessing.IsChecked;
        }

        private void ButtonWebsite_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.flightcontrols-site.example/downloads");
        }

        /// <summary>
        /// Copies the current button and axis layer indexes into the local-variable cache, then
        /// restyles the button and axis borders and labels. Every method that changes
        /// GlobalButtonLayer or GlobalAxisLayer calls this afterwards.
        /// </summary>
        private void UpdateLayerBorders()
        {
            // An existing cache entry is updated in place, and a new one is added only when the
            // name is missing. Calling Add for a name that is already present would throw.
            LVarValue ov;
            if ( SimVarCache.LocalVariables.TryGetValue("(L:AaoButtonLayer)", out ov) )
            {
                ov.dVal = GlobalButtonLayer;
            }
            else
            {
                SimVarCache.LocalVariables.Add("(L:AaoButtonLayer)", new LVarValue((double)GlobalButtonLayer));
            }

            if (SimVarCache.LocalVariables.TryGetValue("(L:AaoAxisLayer)", out ov))
            {
                ov.dVal = GlobalAxisLayer;
            }
            else
            {
                SimVarCache.LocalVariables.Add("(L:AaoAxisLayer)", new LVarValue((double)GlobalAxisLayer));
            }


            // GlobalButtonLayer is a position in ControlLayers, so it must stay between 0 and
            // Count - 1. Layer 0 gets a 1-pixel border and every other layer gets a 2-pixel border
            // in that layer's own brush.
            brdButtonPanel.BorderBrush = ControlLayerList.ControlLayers[GlobalButtonLayer].border;
            brdButtonPanel.BorderThickness = new Thickness(GlobalButtonLayer == 0 ? 1 : 2);

            brdButtonTree.BorderBrush = ControlLayerList.ControlLayers[GlobalButtonLayer].border;
            brdButtonTree.BorderThickness = new Thickness(GlobalButtonLayer == 0 ? 1 : 2);

            brdAxisPanel.BorderBrush = ControlLayerList.ControlLayers[GlobalAxisLayer].border;
            brdAxisPanel.BorderThickness = new Thickness(GlobalAxisLayer == 0 ? 1 : 2);

            brdAxisTree.BorderBrush = ControlLayerList.ControlLayers[GlobalAxisLayer].border;
            brdAxisTree.BorderThickness = new Thickness(GlobalAxisLayer == 0 ? 1 : 2);

            // A label that the user set in the current config takes precedence. GetLayerLabel is
            // given the layer entry's index value, not its position in the list.
            string overwrite = null;
            if ( currentConfig != null )
            {
                overwrite = currentConfig.GetLayerLabel(ControlLayerList.ControlLayers[GlobalButtonLayer].index);
            }
            // Example with no user label: layer position 0 shows "Default Layer", and a layer
            // whose entry index is 3 shows "Layer 3".
            lbButtonLayer.Content = overwrite != null ? overwrite : GlobalButtonLayer == 0 ? "Default Layer" : "Layer " + ControlLayerList.ControlLayers[GlobalButtonLayer].index.ToString();
            lbButtonLayer.Foreground = GlobalButtonLayer == 0 ? Brushes.AntiqueWhite : ControlLayerList.ControlLayers[GlobalButtonLayer].border;
            lbButtonLayer.Visibility = Visibility.Visible;

            overwrite = null;
            if (currentConfig != null)
            {
                overwrite = currentConfig.GetLayerLabel(ControlLayerList.ControlLayers[GlobalAxisLayer].index);
            }
            // The axis label follows the same rules as the button label above, using
            // GlobalAxisLayer.
            lbAxisLayer.Content = overwrite != null ? overwrite : GlobalAxisLayer == 0 ? "Default Layer" : "Layer " + ControlLayerList.ControlLayers[GlobalAxisLayer].index.ToString();
            lbAxisLayer.Foreground = GlobalAxisLayer == 0 ? Brushes.AntiqueWhite : ControlLayerList.ControlLayers[GlobalAxisLayer].border;
            lbAxisLayer.Visibility = Visibility.Visible;

        }


        private void bMailServer_Click(object sender, RoutedEventArgs e)
        {
            MailServerSettings mss = new MailServerSettings();
            mss.Owner = this;
            mss.Show();
        }

        /// <summary>
        /// Needs a loaded config. A left click steps to the next axis layer, wrapping from the last
        /// position back to 0, and does not skip empty layers. A right click opens the rename
        /// dialog for the current layer.
        /// </summary>
        private void lbAxisLayer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (currentConfig != null)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    // With 4 layers, positions 0, 1 and 2 each advance by one, and position 3
                    // wraps back to 0.
                    if (GlobalAxisLayer < ControlLayerList.ControlLayers.Count - 1)
                    {
                        GlobalAxisLayer++;
                    }
                    else
                    {
                        GlobalAxisLayer = 0;
                    }

                    UpdateLayerBorders();
                    return;
                }
                // set overwrite
                else if (e.ChangedButton == MouseButton.Right)
                {
                    Hotkeys.RenameUserControlLayer rcly = new Hotkeys.RenameUserControlLayer(currentConfig, ControlLayerList.ControlLayers[GlobalAxisLayer].index);
                    rcly.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    rcly.Owner = this;
                    // The handler is attached before ShowDialog so that the labels are redrawn
                    // with the new name once the dialog closes.
                    rcly.Closed += Rcly_Closed;
                    rcly.ShowDialog();
                }
            }
        }

        private void Rcly_Closed(object sender, EventArgs e)
        {
            UpdateLayerBorders();
        }

        /// <summary>
        /// Moves forward to the next layer that holds at least one axis control. If no later layer
        /// holds one, it falls back to layer 0 and does not wrap around to check layers below the
        /// current one.
        /// </summary>
        private void IncAxisLayer()
        {
            bool axisInLayer = false;
            for (int i = GlobalAxisLayer + 1; i < ControlLayerList.ControlLayers.Count; i++)
            {
                if (IsAxisInLayer(i))
                {
                    GlobalAxisLayer = i;
                    axisInLayer = true;
                    break;
                }
            }

            if (!axisInLayer)
            {
                GlobalAxisLayer = 0;
            }
            UpdateLayerBorders();
        }

        /// <summary>
        /// Moves backward to the nearest lower layer that holds an axis control, starting from the
        /// last layer when the current layer is 0. The loop stops before index 0, and layer 0 is
        /// also the fallback when nothing is found.
        /// </summary>
        private void DecAxisLayer()
        {
            bool axisInLayer = false;
            int axLyr = GlobalAxisLayer - 1;
            if (axLyr < 0)
                axLyr = ControlLayerList.ControlLayers.Count - 1;

            // Example with 4 layers, currently at 0: the search checks 3, then 2, then 1, and
            // picks the first that contains an axis. If none does, it stays at 0.
            for ( int i = axLyr; i > 0; i-- )
            {
                if ( IsAxisInLayer(i) )
                {
                    GlobalAxisLayer = i; 
                    axisInLayer = true;
                    break;
                }
            }
            if ( !axisInLayer )
            {
                GlobalAxisLayer = 0;
            }
            UpdateLayerBorders();
        }

        /// <summary>
        /// Removes from activeHotkeys every hotkey that belongs to the current button layer.
        /// Matches are collected first because removing items from a collection while a foreach is
        /// enumerating it throws.
        /// </summary>
        private void ClearActiveButtonsFromLayer()
        {
            List<GlobalHotkey> removelist = new List<GlobalHotkey>();
            foreach (GlobalHotkey lghk in activeHotkeys)
            {
                if (lghk.ControlLayer == GlobalButtonLayer)
                {
                    removelist.Add(lghk);
                }
            }
            foreach (GlobalHotkey ghk in removelist)
            {
                activeHotkeys.Remove(ghk);
            }
        }

        private void lbButtonLayer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (currentConfig != null)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    if (GlobalButtonLayer < ControlLayerList.ControlLayers.Count - 1)
                    {
                        GlobalButtonLayer++;
                        
                    }
                    else
                    {
                        GlobalButtonLayer = 0;
                    }

                    UpdateLayerBorders();
                    return;
                }
                // set overwrite
                else if (e.ChangedButton == MouseButton.Right)
                {
                    Hotkeys.RenameUserControlLayer rcly = new Hotkeys.RenameUserControlLayer(currentConfig, ControlLayerList.ControlLayers[GlobalButtonLayer].index);
                    rcly.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    rcly.Owner = this;
                    rcly.Closed += Rcly_Closed;
                    rcly.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Works like IncAxisLayer, but checks the button controls in buttonPanel.
        /// </summary>
        private void IncButtonLayer()
        {
            bool buttonInLayer = false;
            for (int i = GlobalButtonLayer + 1; i < ControlLayerList.ControlLayers.Count; i++)
            {
                if (IsButtonInLayer(i))
                {
                    GlobalButtonLayer = i;
                    buttonInLayer = true;
                    break;
                }
            }
            if (!buttonInLayer)
            {
                GlobalButtonLayer = 0;
            }
            UpdateLayerBorders();
        }

        /// <summary>
        /// Works like DecAxisLayer for buttons: it wraps from 0 to the last layer, searches down to
        /// 1, and falls back to 0.
        /// </summary>
        private void DecButtonLayer()
        {
            bool buttonInLayer = false;
            int btnLyr = GlobalButtonLayer - 1;
            if (btnLyr < 0)
                btnLyr = ControlLayerList.ControlLayers.Count - 1;

            for (int i = btnLyr; i > 0; i--)
            {
                if (IsButtonInLayer(i))
                {
                    GlobalButtonLayer = i;
                    buttonInLayer = true;
                    break;
                }
            }
            if (!buttonInLayer)
            {
                GlobalButtonLayer = 0;
            }
            UpdateLayerBorders();
        }

        /// <summary>
        /// True as soon as any button control in the panel is assigned to the given layer position,
        /// so an empty panel always gives false.
        /// </summary>
        bool IsButtonInLayer(int layer)
        {
            foreach (ButtonEventControl bec in buttonPanel.Children)
            {
                if (bec.myDefinition.ControlLayer == layer)
                    return true;
            }
            return false;
        }
        bool IsAxisInLayer(int layer)
        {
            foreach (JoystickAxisControl jac in axisPanel.Children)
            {
                if (jac.myDefinition.ControlLayer == layer)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Publishes each button's action text as a string local variable, with a separate running
        /// counter per layer in panel order. Example: three buttons on layers 0, 2 and 0 get
        /// suffixes 0_0, 2_0 and 0_1. Newlines become underscores so each label fits on one line.
        /// </summary>
        private void ExportButtonLabels()
        {
            Dictionary<int, int> idxButtonLayer = new Dictionary<int, int>();
            foreach (ButtonEventControl bec in buttonPanel.Children)
            {
                int idx;
                if (!idxButtonLayer.TryGetValue(bec.myDefinition.ControlLayer, out idx))
                {
                    idxButtonLayer.Add(bec.myDefinition.ControlLayer, 0);
                    idx = 0;
                }
                string lvname = "(L:AAO_BUTTON_LABEL_" + bec.myDefinition.ControlLayer.ToString() + "_" + idx.ToString() + ", String)";
                LVarValue ov;
                if (SimVarCache.LocalVariables.TryGetValue(lvname, out ov))
                {
                    ov.strVal = bec.lbAction.Text.Replace("\n", "_");

                }
                else
                {
                    SimVarCache.LocalVariables.Add(lvname, new LVarValue(bec.lbAction.Text.Replace("\n", "_")));
                }
                // Runs after both the new-entry and the existing-entry cases, so the next control
                // on the same layer gets the next number.
                idxButtonLayer[bec.myDefinition.ControlLayer] = idx + 1;
            }
        }
        /// <summary>
        /// Axis version of ExportButtonLabels. It uses the AXIS name prefix and takes its text from
        /// lbAxis.
        /// </summary>
        private void ExportAxisLabels()
        {
            Dictionary<int, int> idxAxisLayer = new Dictionary<int, int>();
            foreach (JoystickAxisControl jac in axisPanel.Children)
            {
                int idx;
                if (!idxAxisLayer.TryGetValue(jac.myDefinition.ControlLayer, out idx))
                {
                    idxAxisLayer.Add(jac.myDefinition.ControlLayer, 0);
                    idx = 0;
                }
                string lvname = "(L:AAO_AXIS_LABEL_" + jac.myDefinition.ControlLayer.ToString() + "_" + idx.ToString() + ", String)";
                LVarValue ov;
                if (SimVarCache.LocalVariables.TryGetValue(lvname, out ov))
                {
                    ov.strVal = jac.lbAxis.Text.Replace("\n", "_");

                }
                else
                {
                    SimVarCache.LocalVariables.Add(lvname, new LVarValue(jac.lbAxis.Text.Replace("\n", "_")));
                }
                idxAxisLayer[jac.myDefinition.ControlLayer] = idx + 1;
            }
        }

        private void bManageControlLayers_Click(object sender, RoutedEventArgs e)
        {
            Hotkeys.ManageUserControlLayers muser = new Hotkeys.ManageUserControlLayers();
            muser.Owner = this;
            muser.Closed += ChangeWindow_Closed;
            muser.ShowDialog();
        }

        /// <summary>
        /// Each script computes 1 minus the current value and writes it back, so a 0/1 variable
        /// flips. Both panels are toggled together. Nothing is sent if the script handler thread is
        /// not running.
        /// </summary>
        private void bTogglePanel_Click(object sender, RoutedEventArgs e)
        {
            if (scriptHandlerThread != null)
            {
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                "1 (L:AAO_PANEL_HIDDEN, Number) - (>L:AAO_PANEL_HIDDEN, Number)");
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                "1 (L:AAO_PANEL_TWO_HIDDEN, Number) - (>L:AAO_PANEL_TWO_HIDDEN, Number)");
            }
        }

        private void bTogglePanelBorder_Click(object sender, RoutedEventArgs e)
        {
            if (scriptHandlerThread != null)
            {
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                "1 (L:AAO_PANEL_BORDER_HIDDEN, Number) - (>L:AAO_PANEL_BORDER_HIDDEN, Number)");
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                "1 (L:AAO_PANEL_TWO_BORDER_HIDDEN, Number) - (>L:AAO_PANEL_TWO_BORDER_HIDDEN, Number)");
            }
        }

        /// <summary>
        /// Raises the zoom by 0.05, with a ceiling of 10.0. The header always shows the stored zoom
        /// with two decimals and an invariant culture, so the decimal point is a dot.
        /// </summary>
        private void bPanelZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (scriptHandlerThread != null)
            {
                profile.IngamePanelZoom += 0.05;
                if (profile.IngamePanelZoom > 10.0)
                    profile.IngamePanelZoom = 10.0;

                bPanelZoom.Header = profile.IngamePanelZoom.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                double val = profile.IngamePanelZoom;
                // When the zoom is exactly 1.0, the value sent is 0.00 while the header still
                // shows 1.00. Every other value is sent as it is, for example 1.05 goes out as
                // "1.05".
                if (val == 1.0)
                    val = 0.0;
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                    val.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + " (>L:AAO_PANEL_ZOOM, Number)");
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                    val.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + " (>L:AAO_PANEL_TWO_ZOOM, Number)");
            }
        }

        /// <summary>
        /// Lowers the zoom by 0.05, with a floor of 0.0, and sends the result to both panels using
        /// the same 1.0-to-0.0 substitution as zooming in. Unlike zooming in, this method does not
        /// check scriptHandlerThread.
        /// </summary>
        private void bPanelZoomOut_Click(object sender, RoutedEventArgs e)
        {
            profile.IngamePanelZoom -= 0.05;
            if (profile.IngamePanelZoom < 0.0)
                profile.IngamePanelZoom = 0.0;

            bPanelZoom.Header = profile.IngamePanelZoom.ToString("F2", CultureInfo.InvariantCulture);
            double val = profile.IngamePanelZoom;
            if (val == 1.0)
                val = 0.0;
            TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                val.ToString("F2", CultureInfo.InvariantCulture) + " (>L:AAO_PANEL_ZOOM, Number)");
            TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                val.ToString("F2", CultureInfo.InvariantCulture) + " (>L:AAO_PANEL_TWO_ZOOM, Number)");
        }

        /// <summary>
        /// Scrolling the wheel up zooms in. A delta of zero or less zooms out.
        /// </summary>
        private void bPanelZoom_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                bPanelZoomIn_Click(null, null);
            else
                bPanelZoomOut_Click(null, null);
        }

        /// <summary>
        /// Saves the checkbox state to the profile first, then writes 1 (hidden) or 0 (shown) to
        /// both panels when the script handler is running.
        /// </summary>
        private void bAutoHidePanel_Click(object sender, RoutedEventArgs e)
        {
            profile.AutoHideIngamePanel = bAutoHidePanel.IsChecked;
            if (profile.AutoHideIngamePanel)
            {
                if (scriptHandlerThread != null)
                {
                    TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                    "1 (>L:AAO_PANEL_HIDDEN, Number)");
                    TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                    "1 (>L:AAO_PANEL_TWO_HIDDEN, Number)");
                }
            }
            else
            {
                if (scriptHandlerThread != null)
                {
                    TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                    "0 (>L:AAO_PANEL_HIDDEN, Number)");
                    TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                    "0 (>L:AAO_PANEL_TWO_HIDDEN, Number)");
                }
            }
        }

        /// <summary>
        /// Same pattern as auto-hide for the panels, applied to the border variables of both
        /// panels.
        /// </summary>
        private void bAutoHidePanelBorder_Click(object sender, RoutedEventArgs e)
        {
            profile.AutoHideIngamePanelBorder = bAutoHidePanelBorder.IsChecked;
            if (profile.AutoHideIngamePanelBorder)
            {
                if (scriptHandlerThread != null)
                {
                    TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                    "1 (>L:AAO_PANEL_BORDER_HIDDEN, Number)");
                    TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                    "1 (>L:AAO_PANEL_TWO_BORDER_HIDDEN, Number)");
                }
            }
            else
            {
                if (scriptHandlerThread != null)
                {
                    TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                    "0 (>L:AAO_PANEL_BORDER_HIDDEN, Number)");
                    TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(
                    "0 (>L:AAO_PANEL_TWO_BORDER_HIDDEN, Number)");
                }
            }
        }


        private void bAdminStart_Click(object sender, RoutedEventArgs e)
        {
            profile.AlwaysStartAsAdmin = bAdminStart.IsChecked;
        }

        private void bSimBrief_Click(object sender, RoutedEventArgs e)
        {
            SimBriefSettings sbs = new SimBriefSettings();
            sbs.Owner = this;
            sbs.Show();
        }

        private void bXplaneConfig_Click(object sender, RoutedEventArgs e)
        {
            // Disconnects before the configuration dialog opens, and that dialog is shown modally.
            ButtonDisconnect_Click(null, null);

            XPlane.XPlaneConfig xpc = new XPlane.XPlaneConfig();
            xpc.Owner = this;
            xpc.ShowDialog();
        }

        XPlane.XPlaneGaugeManager xplaneGaugeManager = null;
        VirtualGauges.ShowWebPages webPages = null;

        /// <summary>
        /// Opens the web pages window only while a simulator connection object exists and no such
        /// window is already open. The Closing handler clears the reference so the window can be
        /// opened again.
        /// </summary>
        private void bWebPages_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null && webPages == null)
            {
                webPages = new VirtualGauges.ShowWebPages();
                webPages.Closing += WebPages_Closing;
                webPages.Show();
            }
        }

        private void WebPages_Closing(object sender, CancelEventArgs e)
        {
            webPages = null;
        }

        /// <summary>
        /// Runs on the wear-and-tear thread and builds the handler from the config that
        /// StartWearAndTearHandler put in the queue. If the queue is empty, no handler is created.
        /// If construction fails, the error is logged and the thread reference is cleared so that a
        /// later start can create a new thread.
        /// </summary>
        private void ThreadProcWearTearHandler()
        {
            try
            {
                if (_wtConf.TryDequeue(out var signal))
                {
                    activeWth = new WearAndTear.WTHandler(signal);
                }
            }
            catch (Exception ex)
            {
                profile.StartupLog("Couldn't start WearAndTear handler " + ex.Message);
                profile.logIt("WH " + ex.StackTrace);
                wthandlerThread = null;
            }
        }

        /// <summary>
        /// Enables the status button and sets _signal. A new thread and queued config are created
        /// only when no thread reference exists, so a call made while a thread is recorded does not
        /// pass on the new config. The thread is set to STA before Start, because the apartment
        /// state cannot be changed after the thread starts.
        /// </summary>
        private void StartWearAndTearHandler(WearAndTear.WTConfig col)
        {
            // start the thread
            try
            {
                bShowWtStatus.IsEnabled = true;
                _signal.Set();
                if (wthandlerThread == null)
                {
                    _wtConf.Enqueue(col);
                    wthandlerThread = new Thread(ThreadProcWearTearHandler);
                    wthandlerThread.SetApartmentState(ApartmentState.STA);
                    wthandlerThread.Start();
                }
            }
            catch (Exception ex)
            {
                profile.StartupLog("Couldn't start WearAndTear " + ex.Message);
                wthandlerThread = null;
            }
        }

        /// <summary>
        /// Asks the running handler to stop through its _stop flag and then drops the thread
        /// reference without waiting for it to finish. The inner catch covers the case where
        /// activeWth was never created.
        /// </summary>
        private void StopWearAndTearHandler()
        {
            try
            {
                bShowWtStatus.IsEnabled = false;
                if (wthandlerThread != null)
                {
                    try
                    {
                        activeWth._stop = true;
                    }
                    catch { }
                }
                wthandlerThread = null;
            }
            catch
            {

            }
        }

        private void bManageWtTempl_Click(object sender, RoutedEventArgs e)
        {
            WearAndTear.WTManageTemplates wtmgmt = new WearAndTear.WTManageTemplates();
            wtmgmt.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wtmgmt.Owner = this;
            wtmgmt.ShowDialog();
        }

        private void bShowWtStatus_Click(object sender, RoutedEventArgs e)
        {
            // Opens the status window only when the config has wear-and-tear settings and no
            // status window is already open. Its Closed handler clears wtstatusDlg so it can be
            // opened again.
            if (currentConfig != null && currentConfig.wearTearConfig != null && wtstatusDlg == null)
            {
                wtstatusDlg = new WearAndTear.WTStatus(currentConfig.wearTearConfig);
                wtstatusDlg.Closed += WtstatusDlg_Closed;
                wtstatusDlg.Owner = this;
                wtstatusDlg.Show();
            }
        }

        private void WtstatusDlg_Closed(object sender, EventArgs e)
        {
            wtstatusDlg = null;
        }

        private void bEditWtConfig_Click(object sender, RoutedEventArgs e)
        {
            // If the aircraft has no wear-and-tear config, it creates an empty one described by
            // the aircraft id. The profile is marked changed before the editor opens, whether or
            // not the user edits anything.
            if (currentConfig != null && wtsDlg == null)
            {                
                if ( currentConfig.wearTearConfig == null )
                {
                    currentConfig.wearTearConfig = new WearAndTear.WTConfig();
                    currentConfig.wearTearConfig.description = currentConfig.aircraftId;
                    currentConfig.wearTearConfig.systems = new List<WearAndTear.WTSystem>();
                }
                profile.configChanged = true;

                wtsDlg = new WearAndTear.WTEditConfig(currentConfig.wearTearConfig, currentConfig.aircraftId);
                wtsDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wtsDlg.OnClearConfig += WtsDlg_OnClearConfig;
                wtsDlg.Closed += WtsDlg_Closed;
                wtsDlg.Owner = this;
                wtsDlg.Show();
            }
        }

        /// <summary>
        /// Raised by the editor when the user clears the config. It removes the config, disables
        /// the status button and closes any open status window.
        /// </summary>
        private void WtsDlg_OnClearConfig()
        {
            if (currentConfig != null )
            {
                currentConfig.wearTearConfig = null;
                profile.configChanged = true;
            }
            bShowWtStatus.IsEnabled = false;
            if (wtstatusDlg != null)
                wtstatusDlg.Close();
        }

        /// <summary>
        /// When the editor closes, it always stops the current handler and then restarts it only
        /// for a config that still exists and is not disabled. This way edits take effect through a
        /// fresh handler.
        /// </summary>
        private void WtsDlg_Closed(object sender, EventArgs e)
        {
            wtsDlg = null;
            StopWearAndTearHandler();

            if ( currentConfig != null && currentConfig.wearTearConfig != null  && !currentConfig.wearTearConfig.disabled)
            {
                StartWearAndTearHandler(currentConfig.wearTearConfig);
            }
        }

        private void bPlugins_Click(object sender, RoutedEventArgs e)
        {
            Plugins.PluginConfig pcfg = new Plugins.PluginConfig();
            pcfg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            pcfg.Owner = this;
            pcfg.ShowDialog();
        }

        private void bExportGrammars_Click(object sender, RoutedEventArgs e)
        {
            VoiceControl.AaoGrammarExporter exporter = new VoiceControl.AaoGrammarExporter();
            exporter.ExportGrammars();
            TimedMessageBox.Show(this, "Grammar file created: Documents\\AxisAndOhs Files\\Grammars\\NatoNumbers.xml", 3.0);
        }

        private void bShowSoundDevices_Click(object sender, RoutedEventArgs e)
        {
            SoundDevices sdev = new SoundDevices();
            sdev.Owner = this;
            sdev.Show();
        }


        /// <summary>
        /// After the settings dialog returns, CheckApiKeys runs so that the voice buttons match the
        /// new keys.
        /// </summary>
        private void bChatGpt_Click(object sender, RoutedEventArgs e)
        {
            ChatGptSettings cgsettings = new ChatGptSettings();
            cgsettings.Owner = this;
            cgsettings.ShowDialog();
            CheckApiKeys();
        }

        private void bAdvTtsKey_Click(object sender, RoutedEventArgs e)
        {
            TextToSpeech.Helpers.ManageAccessKeys mak = new TextToSpeech.Helpers.ManageAccessKeys();
            mak.Owner = this;
            mak.ShowDialog();
            CheckApiKeys();
        }

        /// <summary>
        /// True only when both the key and the region are non-empty.
        /// </summary>
        private bool AzureAccessKeysPresent
        {
            get
            {
                if (profile.AzureKey != null && profile.AzureKey.Length > 0 &&
                    profile.AzureRegion != null && profile.AzureRegion.Length > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Groups Azure voices by locale for the shared voices dialog. The display name is the
        /// third dash-separated part of the short name, so "aa-BB-Voice" shows as "Voice" while the
        /// full short name is kept as the key.
        /// </summary>
        private void bAzureVoices_Click(object sender, RoutedEventArgs e)
        {
            if (AzureAccessKeysPresent && showVoiceDlg == null)
            {
                AzurCognitive.AzureVoicesHandler.Initialize();

                Dictionary<string, List<VoiceWrapper>> voices = new Dictionary<string, List<VoiceWrapper>>();
                foreach (Microsoft.CognitiveServices.Speech.VoiceInfo vi in AzurCognitive.AzureVoicesHandler.Voices)
                {
                    string locale = vi.Locale;
                    VoiceWrapper vw = new VoiceWrapper();
                    string[] strs = vi.ShortName.Split('-');
                    vw.displayName = strs[2];
                    vw.stringKey = vi.ShortName;
                    List<VoiceWrapper> loc;
                    if (!voices.TryGetValue(locale, out loc))
                    {
                        loc = new List<VoiceWrapper>();
                        voices.Add(locale, loc);
                    }
                    loc.Add(vw);
                }

                showVoiceDlg = new ShowVoices("Azure", voices);
                showVoiceDlg.Closed += ShowVoiceDlg_Closed;
                showVoiceDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                showVoiceDlg.Owner = this;
                showVoiceDlg.Show();
            }
        }

        private void ShowVoiceDlg_Closed(object sender, EventArgs e)
        {
            showVoiceDlg = null;
        }

        /// <summary>
        /// Requires a non-empty key, secret and region. When all three are present, reading this
        /// property also calls PollyVoicesHandler.Initialize as a side effect.
        /// </summary>
        private bool AwsAccessKeysPresent
        {
            get
            {
                if (profile.AwsAccessKey != null && profile.AwsAccessKey.Length > 0 &&
                    profile.AwsAccessSecret != null && profile.AwsAccessSecret.Length > 0 &&
                    profile.AwsRegion != null && profile.AwsRegion.Length > 0)
                {
                    AwsPolly.PollyVoicesHandler.Initialize();
                    return true;
                }
                return false;
            }
        }
        private bool GptAccessKeysPresent
        {
            get
            {
                if (profile.ChatGptApiKey != null && profile.ChatGptApiKey.Length > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Lists one entry per voice and supported engine. A voice named V with engine E in locale
        /// L appears as "V|E" and uses the key "L V|E".
        /// </summary>
        private void bPollyVoices_Click(object sender, RoutedEventArgs e)
        {
            if (AwsAccessKeysPresent && showVoiceDlg == null)
            {
                AwsPolly.PollyVoicesHandler.Initialize();

                Dictionary<string, List<VoiceWrapper>> voices = new Dictionary<string, List<VoiceWrapper>>();
                foreach (string key in AwsPolly.PollyVoicesHandler.Voices.Keys)
                {
                    Amazon.Polly.Model.Voice v = AwsPolly.PollyVoicesHandler.Voices[key];
                    string locale = (string)v.LanguageCode;
                    foreach (string st in v.SupportedEngines)
                    {
                        VoiceWrapper vw = new VoiceWrapper();
                        vw.displayName = v.Name + "|" + st;
                        vw.stringKey = locale + " " + v.Name + "|" + st;
                        List<VoiceWrapper> loc;
                        if (!voices.TryGetValue(locale, out loc))
                        {
                            loc = new List<VoiceWrapper>();
                            voices.Add(locale, loc);
                        }
                        loc.Add(vw);
                    }
                }

                showVoiceDlg = new ShowVoices("Polly", voices);
                showVoiceDlg.Closed += ShowVoiceDlg_Closed;
                showVoiceDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                showVoiceDlg.Owner = this;
                showVoiceDlg.Show();
            }
        }

        /// <summary>
        /// Uses a fixed set of voice names as the dictionary keys. Every key points to the same
        /// empty list instance, so the dialog gets names but no entries under them.
        /// </summary>
        private void bGptVoices_Click(object sender, RoutedEventArgs e)
        {
            if ( GptAccessKeysPresent && showVoiceDlg == null)
            {
                string[] voicenames = { "alloy", "echo", "fable", "onyx", "nova", "shimmer" };
                Dictionary<string, List<VoiceWrapper>> voices = new Dictionary<string, List<VoiceWrapper>>();

                List<VoiceWrapper> loc = new List<VoiceWrapper>();
                foreach (string vn in voicenames)
                {
                    voices.Add(vn, loc);
                }

                showVoiceDlg = new ShowVoices("GPT", voices);
                showVoiceDlg.Closed += ShowVoiceDlg_Closed;
                showVoiceDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                showVoiceDlg.Owner = this;
                showVoiceDlg.Show();
            }
        }

        /// <summary>
        /// Closes any open voice dialog first so that it cannot keep showing voices from old
        /// credentials. It then enables each provider's button only when that provider's keys are
        /// present.
        /// </summary>
        private void CheckApiKeys()
        {
            if (showVoiceDlg != null)
                showVoiceDlg.Close();

            if (AwsAccessKeysPresent)
            {
                bPollyVoices.IsEnabled = true;
            }
            else
            {
                bPollyVoices.IsEnabled = false;
            }
            if (AzureAccessKeysPresent)
            {
                bAzureVoices.IsEnabled = true;
            }
            else
            {
                bAzureVoices.IsEnabled = false;
            }
            if (GptAccessKeysPresent)
            {
                bGptVoices.IsEnabled = true;
            }
            else
            {
                bGptVoices.IsEnabled = false;
            }
        }


        /// <summary>
        /// Reads the current state of the joystick whose instance GUID string matches guid and
        /// writes it to the named string local variable. The value is a comma-separated list of 1/0
        /// for each button, followed by the raw value of each point-of-view control.
        /// </summary>
        public void GetJoystickButtons(string guid, string lvarname)
        {
            string lname = "(L:" + lvarname + ", String)";
            string value = "";
            // loop through all active joysticks
            try
            {
                foreach (ActiveJoystick aj in allJoysticks)
                {
                    // The GUID is compared with its default ToString form using a case-sensitive
                    // Equals, and only the first match is read.
                    if (aj.joystick.Information.InstanceGuid.ToString().Equals(guid))
                    {
                        JoystickState state = new JoystickState();
                        aj.joystick.GetCurrentState(ref state);
                        for (int idx = 0; idx < aj.joystick.Capabilities.ButtonCount; idx++)
                        {
                            if (state.Buttons[idx])
                                value += "1,";
                            else
                                value += "0,";
                        }
                        for (int idx = 0; idx < aj.joystick.Capabilities.PovCount; idx++)
                        {
                            value += state.PointOfViewControllers[idx].ToString() + ",";
                        }
                        break;
                    }
                }
            }
            catch { }

            // Removes the trailing comma, so two buttons where only the first is pressed and no
            // POV give "1,0". If no joystick matched, the value stays empty and an empty string is
            // written to the variable.
            if ( value.Length > 1 )
                value = value.Substring(0, value.Length - 1 );

            SimVarCache.AddOrUpdateLvar(lname, value);
        }
    }
}
