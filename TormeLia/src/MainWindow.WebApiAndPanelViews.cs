/*
 * Handles the main window's editing of the current aircraft's button and axis bindings: it
 * reassigns, copies and edits them through modal ChangeButton and ChangeAxis dialogs, and switches
 * the binding panels between compact, full and tree layouts. The dialog callbacks act on the
 * shared changingButton and changingAxis fields, so a caller must set the right field before it
 * shows the dialog. It also starts and stops the two WebAPI listener threads, the script handler
 * thread and the Web FIP thread. It fills the variable lists from a package scan run by a
 * BackgroundWorker and asks the simulator for local variables through SimConnect client data.
 * Mouse hook actions and virtual events go into _InputEventQueue along with MIDI input.
 */
using Candle;
using TormeLia.Helpers;
using TormeLia.SaitekPanels;
using TormeLia.Scripting;
using TormeLia.SimConnectDefinitions;
using TormeLia.WebAPI;
using Microsoft.FlightSimulator.SimConnect;
using Microsoft.Win32;
using NAudio.Midi;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

namespace TormeLia
{
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Shows each button binding and then each axis binding of the current configuration in its own
    /// modal change dialog, but only after a Yes confirmation. Each dialog reports a cancel through
    /// chbcancelled or chacancelled, and any binding whose dialog was cancelled is removed from the
    /// configuration. Once every dialog has closed, the hooks are released and the active joysticks
    /// are rebuilt, so the edited bindings take effect.
    /// </summary>
    private void BReassignConfig_Click(object sender, RoutedEventArgs e)
    {
      if (currentConfig == null)
      {
        return;
      }

      if (AaoMessageBox.Show(this, "Do you really want to reassign all controls for this aircraft?", "Reassign configuration", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
      {
        return;
      }

      List<GlobalHotkey> allbuttoncontrols = new List<GlobalHotkey>();

      foreach (GlobalHotkey _hotkey in currentConfig.AllButtons)
      {
        // The flag is reset for each binding, so only a cancel in this binding's dialog marks it
        // for removal.
        chbcancelled = false;
        changingButton = _hotkey;
        ChangeButton dlg = new ChangeButton(allJoysticks, midiInputDevices, _hotkey)
        {
          Owner = this,
          WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        dlg.Cancelled += Chb_Cancelled;
        dlg.OnButtonChange += Chb_OnButtonChange;
        dlg.ShowDialog();
        if (chbcancelled)
        {
          allbuttoncontrols.Add(_hotkey);
        }
      }

      // Removal waits until every dialog has run, so AllButtons is not changed while it is being
      // enumerated.
      if (allbuttoncontrols != null)
      {
        foreach (GlobalHotkey _todel in allbuttoncontrols)
        {
          currentConfig.RemoveButton(_todel);
        }
      }

      List<GlobalAxis> allaxis = new List<GlobalAxis>();

      foreach (GlobalAxis _axis in currentConfig.AllAxis)
      {
        chacancelled = false;
        changingAxis = _axis;
        ChangeAxis dlg = new ChangeAxis(allJoysticks, midiInputDevices, _axis)
        {
          Owner = this,
          WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        dlg.Cancelled += Cha_Cancelled;
        dlg.OnAxisChange += Cha_OnAxisChange;
        dlg.ShowDialog();
        if (chacancelled)
        {
          allaxis.Add(_axis);
        }
      }

      // Cancelled axes are removed after the loop for the same reason.
      if (allaxis != null)
      {
        foreach (GlobalAxis _todel in allaxis)
        {
          currentConfig.RemoveAxis(_todel);
        }
      }

      UnHook();
      InitActiveJoysticks();
    }

    /// <summary>
    /// Merges the dialog's new axis settings into the axis stored in changingAxis, which the caller
    /// must set before opening the dialog. The tree view's double-click uses this handler too. The
    /// handler then clears the field and flags the profile as changed.
    /// </summary>
    private void Cha_OnAxisChange(GlobalAxis _args)
    {
      changingAxis.MergeAxis(_args);
      changingAxis = null;

      profile.configChanged = true;
    }

    private void Cha_Cancelled(object sender, EventArgs e)
    {
      chacancelled = true;
    }

    private void Chb_OnButtonChange(GlobalHotkey _args)
    {
      // Merges the new settings into the hotkey stored in changingButton. Any down or up event
      // whose name refers to a script is then initialised on the script handler, so that script is
      // ready when the binding fires.
      changingButton.MergeHotkey(_args);

      if (_args.downEvent != null && profile.IsScript(_args.downEvent.SimulatorEventName))
      {
        ScriptHandler.Instance.InitRemoteScript(_args.downEvent.SimulatorEventName);
      }

      if (_args.upEvent != null && profile.IsScript(_args.upEvent.SimulatorEventName))
      {
        ScriptHandler.Instance.InitRemoteScript(_args.upEvent.SimulatorEventName);
      }

      changingButton = null;

      profile.configChanged = true;
    }

    private void Chb_Cancelled(object sender, EventArgs e)
    {
      chbcancelled = true;
    }


    private void BShowMidiDevices_Click(object sender, RoutedEventArgs e)
    {
      // Allows only one modeless MIDI device window at a time. Its Closed handler clears midiDlg,
      // so the button can open a new window afterwards.
      if (midiDlg == null)
      {
        midiDlg = new MIDIDevices(midiInputDevices, midiOutputDevices);
        midiDlg.Closed += MidiDlg_Closed;
        midiDlg.Owner = this;
        midiDlg.Show();
      }
    }

    private void MidiDlg_Closed(object sender, EventArgs e)
    {
      midiDlg = null;
    }


    private void BBipConfig_Click(object sender, RoutedEventArgs e)
    {
      ManageBipScript mbs = new ManageBipScript(biplist.Count)
      {
        Owner = this
      };
      // Reloads the user scripts once the modal script manager closes, so that edits made in it
      // take effect.
      mbs.Closed += Mbs_Closed;
      mbs.ShowDialog();
    }

    private void Mbs_Closed(object sender, EventArgs e)
    {
      InitUserScripts();
    }

    /// <summary>
    /// Turns an input source id into a display name and checks the cases in order. For example,
    /// -9999 gives "Mouse: ", -3 gives "WebAPI: 3", and a MIDI input device id gives that device's
    /// name. A Saitek panel's product id gives its device type, and any other id, such as 7, gives
    /// "MIDI IN: 7". When a MIDI device and a panel share an id, the MIDI name wins.
    /// </summary>
    public string GetMidiDeviceName(int id)
    {
      if (id == -9999)
      {
        return "Mouse: ";
      }

      if (id < 0)
      {
        return "WebAPI: " + (-1 * id).ToString();
      }

      foreach (MidiDeviceInfo dev in midiInputDevices)
      {
        if (dev.DeviceId == id)
        {
          return dev.Name;
        }
      }

      foreach (SaitekPanels.SaitekPanel panel in activeSaitekPanels)
      {
        if (panel.device.Attributes.ProductId == id)
        {
          return panel.myConfig.DeviceType;
        }
      }

      return "MIDI IN: " + id.ToString();
    }

    private void CbFindButton_Click(object sender, RoutedEventArgs e)
    {
      profile.FindButton = cbFindButton.IsChecked;
    }

    /// <summary>
    /// Runs on its own thread for each listener and takes the port that StartWebApi queued just
    /// before starting the thread. The second argument to Start is true only when this port equals
    /// the configured WebAPIPort. The new server and a false entry are appended to the two parallel
    /// lists at the same index. A failure is only logged, together with the port, which stays empty
    /// if no port was dequeued.
    /// </summary>
    private void ThreadProcWebAPI()
    {
      string port = "";

      try
      {
        WebAPIAjaxServer ajaxserver = new WebAPIAjaxServer();

        if (_webApiPorts.TryDequeue(out port))
        {
          ajaxserver.Start("http://*:" + port + "/webapi/", port.Equals(profile.WebAPIPort.ToString() ?? ""));
          webApiHandler.Add(ajaxserver);
          webApiHandlerActive.Add(false);
        }
      }
      catch (Exception ex)
      {
        profile.StartupLog("Couldn't start WebAPI listener on port <" + port + "> " + ex.Message);
      }
    }

    /// <summary>
    /// Replaces any running listeners with two new ones, on WebAPIPort and WebAPIPort + 1. For
    /// example, a base port of 5000 gives listeners on 5000 and 5001, each bound to every host name
    /// under the "/webapi/" path. The loop pauses 250 ms after starting each thread.
    /// </summary>
    private void StartWebApi()
    {
      try
      {
        StopWebApi();
        _signal.Set();

        for (int i = 0; i < 2; i++)
        {
          // The port is queued before its thread starts, so the thread finds the port when it
          // dequeues.
          _webApiPorts.Enqueue((profile.WebAPIPort + i).ToString());

          Thread myWebAPIThread = new Thread(this.ThreadProcWebAPI);
          myWebAPIThread.Start();

          Thread.Sleep(250);
        }
      }
      catch (Exception ex)
      {
        profile.StartupLog("Couldn't start WebAPI " + ex.Message);
      }
    }

    /// <summary>
    /// Asks each listener to stop by setting its _stop flag. Both lists are then emptied even if
    /// setting a flag threw, which keeps them the same length.
    /// </summary>
    private void StopWebApi()
    {
      try
      {
        for (int i = 0; i < webApiHandler.Count; i++)
        {
          webApiHandler[i]._stop = true;
        }

      }
      catch { }
      webApiHandler.Clear();
      webApiHandlerActive.Clear();
    }

    private void BWebAPI_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// True only while a simulator connection exists and both the joystick and processing timers
    /// are running.
    /// </summary>
    public bool Processing
    {
      get
      {
        if (Sim == null || !joystickTimer.IsEnabled || !processingTimer.IsEnabled)
        {
          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// MIDI and mouse input is dropped while there is no simulator connection, whereas the virtual
    /// events below are queued regardless.
    /// </summary>
    public void EnqueueMIDIEvent(MidiEvent mev)
    {
      if (Sim != null)
      {
        _InputEventQueue.Enqueue(mev);
      }
    }

    public void EnqueueAaoVirtualEvent(string eventId, double valueToSet)
    {
      _InputEventQueue.Enqueue(new AaoVirtualEvent(eventId, valueToSet));
    }

    public void EnqueueAaoVirtualEvent(string eventId)
    {
      _InputEventQueue.Enqueue(new AaoVirtualEvent(eventId));
    }

    private void BGlobalScripts_Click(object sender, RoutedEventArgs e)
    {
      ManageGlobalScripts mscrdlg = new ManageGlobalScripts
      {
        Owner = this
      };
      // The closed handler is attached only while connected, so closing the dialog while offline
      // triggers nothing further.
      if (Sim != null)
      {
        mscrdlg.Closed += MscrDialog_Closed;
      }
      mscrdlg.ShowDialog();
    }

    /// <summary>
    /// Adds a clone of each selected button binding to the current configuration. It does nothing
    /// when there is no configuration or selection, or when the configuration is loaded from the
    /// master. The timers stop before the configuration changes. Afterwards the selection is
    /// cleared, the copy button is hidden and the joysticks are re-hooked.
    /// </summary>
    private void BCopyButton_Click(object sender, RoutedEventArgs e)
    {
      if (currentConfig == null || selectedButtons == null || selectedButtons.Count == 0 || currentConfig.loadFromMaster)
      {
        return;
      }

      joystickTimer.Stop();
      processingTimer.Stop();

      foreach (GlobalHotkey gb in selectedButtons)
      {
        GlobalHotkey newhk = gb.Clone();
        currentConfig.AddButton(newhk);
      }

      profile.configChanged = true;
      selectedButtons.Clear();
      bCopyButton.Visibility = Visibility.Hidden;

      UnHook();
      InitActiveJoysticks();
    }

    /// <summary>
    /// Works like the button copy, except that the clones are appended straight to the
    /// configuration's axis list.
    /// </summary>
    private void BCopyAxis_Click(object sender, RoutedEventArgs e)
    {
      if (currentConfig == null || selectedAxis == null || selectedAxis.Count == 0 || currentConfig.loadFromMaster)
      {
        return;
      }

      joystickTimer.Stop();
      processingTimer.Stop();

      foreach (GlobalAxis ga in selectedAxis)
      {
        GlobalAxis newga = ga.Clone();
        currentConfig.axis.Add(newga);
      }

      profile.configChanged = true;
      selectedAxis.Clear();
      bCopyAxis.Visibility = Visibility.Hidden;

      UnHook();
      InitActiveJoysticks();
    }

    /// <summary>
    /// Requests local variable definitions over SimConnect client data. It clears the known local
    /// simulator variables, the counter and the lvar list, then writes the ASCII command "GetVars"
    /// into a fresh CLIENT_AREA_SIZE buffer. The buffer goes to the client area, and that same area
    /// is then requested every second.
    /// </summary>
    private void BGetLVars_Click(object sender, RoutedEventArgs e)
    {
      if (Sim != null)
      {
        FlightSimVariableList.Instance.ResetLocalSimvars();

        lvarDefMsg = new TimedMessageBox("Collecting LVARs, please wait", 0);
        lvarDefMsg.Owner = this;
        lvarDefMsg.Show();

        lvarDefCounter = 0;
        lVarDefComm.lvars = new List<string>();
        lvarDefJson.json = new byte[CLIENT_AREA_SIZE];

        byte[] getVars = System.Text.Encoding.ASCII.GetBytes("GetVars");
        for (int i = 0; i < CLIENT_AREA_SIZE; i++)
        {
          lvarDefJson.json[i] = 0;
        }
        // The command fills the first seven bytes, and every byte after them stays zero.
        getVars.CopyTo(lvarDefJson.json, 0);

        Sim.SetClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA,
                                DEFINITIONS.JSON_STRING,
                                SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT,
                                lvarDefJson);
        Sim.RequestClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA,
                                DATA_REQUESTS.GET_LVAR_DEFS,
                                DEFINITIONS.JSON_STRING,
                                SIMCONNECT_CLIENT_DATA_PERIOD.SECOND,
                                SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
      }
    }

    private void bGetHtmlVars_Click(object sender, RoutedEventArgs e)
    {
      // Runs only when a packages path is set and no scan is already running, so at most one scan
      // is in progress. The collected lists are reset before the scan starts.
      if (profile.MsfsPackagesPath != null && !hvarWorker.IsBusy)
      {
        lvarDefMsg = new TimedMessageBox("Collecting H: and B: variables, please wait", 0);
        lvarDefMsg.Owner = this;
        lvarDefMsg.Show();

        MsfsHTMLEvents.Instance.Reset();

        hvarWorker.RunWorkerAsync();
      }
    }

    /// <summary>
    /// Sorts each scanned string into a list by its prefix and skips duplicates. H: and K: entries
    /// keep only the name between the colon and the first comma or closing parenthesis. L: and B:
    /// entries and strings that start with "Tag" are stored whole. Any other string is treated as a
    /// simulator variable. Each list is sorted at the end.
    /// </summary>
    private void HvarWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Error == null && e.Result != null)
      {
        List<string> gvlist = e.Result as List<string>;

        foreach (string var in gvlist)
        {
          // Strings that contain a closing tag are skipped, whether the tag is written raw or
          // HTML-escaped.
          if (!var.Contains("</") && !var.Contains("&lt;/"))
          {
            if (var.StartsWith("(H:") || var.StartsWith("(>H:"))
            {
              int i1 = var.IndexOf(":");
              int i2 = var.IndexOf(",");
              if (i2 < 0)
              {
                i2 = var.IndexOf(")");
              }
              // For example, "(H:Foo,Bar)" gives i1 = 2 and i2 = 6, so Substring(3, 3) returns
              // "Foo". "(>H:Foo)" has no comma, so the closing parenthesis ends the name.
              string sub = var.Substring(i1 + 1, i2 - i1 - 1);
              if (!MsfsHTMLEvents.Instance.htmlEvents.Contains(sub))
              {
                MsfsHTMLEvents.Instance.htmlEvents.Add(sub);
              }
            }
            else
            {
              if (var.StartsWith("(L:") || var.StartsWith("(>L:"))
              {
                if (!MsfsHTMLEvents.Instance.lvars.Contains(var))
                {
                  MsfsHTMLEvents.Instance.lvars.Add(var);
                }
              }
              else
              {
                if (var.StartsWith("(B:") || var.StartsWith("(>B:"))
                {
                  if (!MsfsHTMLEvents.Instance.bvars.Contains(var))
                  {
                    MsfsHTMLEvents.Instance.bvars.Add(var);
                  }
                }
                else
                {
                  if (var.StartsWith("(K:") || var.StartsWith("(>K:"))
                  {
                    // Entries that contain #, \ or / are ignored, and names that are already known
                    // simulator events are not added.
                    if (!var.Contains("#") && !var.Contains("\\") && !var.Contains("/"))
                    {
                      int i1 = var.IndexOf(":");
                      int i2 = var.IndexOf(",");
                      if (i2 < 0)
                      {
                        i2 = var.IndexOf(")");
                      }
                      string sub = var.Substring(i1 + 1, i2 - i1 - 1);
                      if (!FlightSimEventList.Instance.IsEvent(sub) && !MsfsHTMLEvents.Instance.simEvents.Contains(sub))
                      {
                        MsfsHTMLEvents.Instance.simEvents.Add(sub);
                      }
                    }
                  }
                  else
                  {
                    if (var.StartsWith("Tag"))
                    {
                      if (!MsfsHTMLEvents.Instance.htmlEvents.Contains(var))
                      {
                        MsfsHTMLEvents.Instance.htmlEvents.Add(var);
                      }
                    }
                    else
                    {
                      if (!var.Contains("#") && !var.Contains("\\"))
                      {
                        // Here the name ends at the second colon, or else at a comma or closing
                        // parenthesis. For example, "(A:FOO:1, Bool)" gives i1 = 2 and i2 = 6, so
                        // the name is "FOO". That name is checked against the known variables, but
                        // the full string is the one stored.
                        int i1 = var.IndexOf(":");
                        int i2 = var.IndexOf(":", i1 + 1);
                        if (i2 < 0)
                        {
                          i2 = var.IndexOf(",");
                        }
                        if (i2 < 0)
                        {
                          i2 = var.IndexOf(")");
                        }
                        string sub = var.Substring(i1 + 1, i2 - i1 - 1);
                        if (!FlightSimVariableList.Instance.IsSimVariable(sub) && !MsfsHTMLEvents.Instance.simVars.Contains(var))
                        {
                          MsfsHTMLEvents.Instance.simVars.Add(var);
                        }
                      }
                    }

                  }
                }
              }
            }
          }
        }
        MsfsHTMLEvents.Instance.htmlEvents.Sort();
        MsfsHTMLEvents.Instance.lvars.Sort();
        MsfsHTMLEvents.Instance.bvars.Sort();
        MsfsHTMLEvents.Instance.simEvents.Sort();
        MsfsHTMLEvents.Instance.simVars.Sort();
      }

      // The wait message is closed whether or not a result arrived.
      lvarDefMsg.Close();

      if (e.Error != null)
      {
        TimedMessageBox.Show(this, "Error: " + e.Error.Message, 3);
      }
      else
      {
        TimedMessageBox.Show(this, "Variables collected!", 3);
      }
    }

    private void HvarWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        MsfsHtmlEventFinder mhef = new MsfsHtmlEventFinder();

        // This runs on the worker thread, and the returned list reaches the completion handler as
        // e.Result.
        e.Result = mhef.ScanForEvents(profile.MsfsPackagesPath);
      }
      catch (Exception excp)
      {
        // Scan exceptions are logged and passed on, so the completion handler reports them
        // through e.Error.
        profile.logIt("Exception when scanning files: " + excp.Message);
        throw;
      }
    }

    private void ButtonAutoStart_Click(object sender, RoutedEventArgs e)
    {
      // AutoStart is set to true only if enabling autostart did not throw; a failure unchecks the
      // box instead. When disabling, the flag is cleared before the call, so it stays false even
      // if the call throws.
      if (ButtonAutoStart.IsChecked)
      {
        try
        {
          profile.EnableAutostart();
          profile.AutoStart = true;
        }
        catch
        {
          ButtonAutoStart.IsChecked = false;
        }
      }
      else
      {
        profile.AutoStart = false;
        try
        {
          profile.DisableAutostart();
        }
        catch
        {
          ButtonAutoStart.IsChecked = false;
        }
      }
    }

    private void bToggleCompactView_Click(object sender, RoutedEventArgs e)
    {
      // The flag is flipped first, and then SetCompactView is called on every child. The loop's
      // cast requires buttonPanel to hold only ButtonEventControl children.
      profile.ButtonPanelCollapsed = !profile.ButtonPanelCollapsed;
      foreach (ButtonEventControl bec in buttonPanel.Children)
      {
        bec.SetCompactView();
      }
    }

    /// <summary>
    /// Leaves tree mode and shows the panel border again if it was hidden. The controls are
    /// refreshed only when the compact flag actually changes.
    /// </summary>
    private void bSmallPanels_Click(object sender, RoutedEventArgs e)
    {
      profile.ButtonPanelTreeViewMode = false;
      if (brdButtonPanel.Visibility == Visibility.Collapsed)
      {
        brdButtonPanel.Visibility = Visibility.Visible;
        brdButtonTree.Visibility = Visibility.Collapsed;
      }
      if (profile.ButtonPanelCollapsed == false)
      {
        profile.ButtonPanelCollapsed = true;
        foreach (ButtonEventControl bec in buttonPanel.Children)
        {
          bec.SetCompactView();
        }
      }
    }

    private void bBigPanels_Click(object sender, RoutedEventArgs e)
    {
      profile.ButtonPanelTreeViewMode = false;
      if (brdButtonPanel.Visibility == Visibility.Collapsed)
      {
        brdButtonPanel.Visibility = Visibility.Visible;
        brdButtonTree.Visibility = Visibility.Collapsed;
      }
      if (profile.ButtonPanelCollapsed == true)
      {
        profile.ButtonPanelCollapsed = false;
        foreach (ButtonEventControl bec in buttonPanel.Children)
        {
          bec.SetCompactView();
        }
      }
    }

    /// <summary>
    /// Rebuilds the button tree from the current button controls. Each action node has its control
    /// in Tag, has child nodes for the assignment and the repeat mode, and keeps the control's
    /// visibility. Bindings that come from a template are dimmed, and the linked-buttons toggle
    /// appears only when at least one such binding exists.
    /// </summary>
    private void bTreePanels_Click(object sender, RoutedEventArgs e)
    {
      profile.ButtonPanelTreeViewMode = true;
      brdButtonPanel.Visibility = Visibility.Collapsed;
      tvButtons.Items.Clear();
      bToggleLinkedButtons.Visibility = Visibility.Hidden;

      foreach (var child in buttonPanel.Children)
      {
        ButtonEventControl bec = child as ButtonEventControl;
        GlobalHotkey _theHotkey = bec.myDefinition;
        TreeViewItem trv = new TreeViewItem
        {
          Header = bec.ActionString,
          Foreground = bec.ItemForeground,
          Tag = bec,
          Visibility = bec.Visibility
        };

        if (_theHotkey.fromTemplate)
        {
          trv.Opacity = 0.5;
          bToggleLinkedButtons.Visibility = Visibility.Visible;
        }

        SolidColorBrush scb = new SolidColorBrush(Colors.AntiqueWhite);
        TreeViewItem trvc = new TreeViewItem
        {
          Header = _theHotkey.Assigned,
          Foreground = scb,
        };
        trv.Items.Add(trvc);

        trvc = new TreeViewItem();
        string xs = "no";
        // Repeat 0 with frequency 1, 4 or 8 reads fast, medium or slow. Any other combination,
        // such as repeat 0 with frequency 2, reads "Repeat no".
        if (_theHotkey.repeat == 0 && _theHotkey.repeatFrequency == 1)
        {
          xs = "fast";
        }
        else
        {
          if (_theHotkey.repeat == 0 && _theHotkey.repeatFrequency == 4)
          {
            xs = "medium";
          }
          else
          {
            if (_theHotkey.repeat == 0 && _theHotkey.repeatFrequency == 8)
            {
              xs = "slow";
            }
          }
        }
        trvc.Header = "Repeat " + xs;
        trvc.Foreground = scb;
        trv.Items.Add(trvc);

        // A label such as "Engine:Start" splits at its first colon into the group "Engine" and the
        // node text "Start". A group node is reused when its header matches and is created the
        // first time it is needed.
        if (_theHotkey.Label != null && _theHotkey.Label.Contains(":"))
        {
          int i = _theHotkey.Label.IndexOf(":");
          string tvr = _theHotkey.Label.Substring(0, i);
          string ts = _theHotkey.Label.Substring(i + 1);
          TreeViewItem tvface = null;

          foreach (TreeViewItem ix in tvButtons.Items)
          {
            if (ix.Header.Equals(tvr))
            {
              tvface = ix;
              break;
            }
          }

          if (tvface == null)
          {
            tvface = new TreeViewItem
            {
              Header = tvr,
              Foreground = scb,
            };
            tvButtons.Items.Add(tvface);
          }

          trv.Header = ts;
          tvface.Items.Add(trv);
        }
        else
        {
          tvButtons.Items.Add(trv);
        }
        // The control keeps a link back to its tree node.
        bec.tvItem = trv;
      }
      brdButtonTree.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Opens the change dialog for the binding whose node was double-clicked. Group nodes and
    /// detail nodes have no Tag, so they are ignored. The mouse hook is detached and the timers are
    /// stopped while the modal dialog is open, and the event is always marked handled.
    /// </summary>
    private void tvButtons_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (tvButtons.SelectedItem != null && ((TreeViewItem)(tvButtons.SelectedItem)).Tag != null)
      {
        Unbind();
        changingButton = ((ButtonEventControl)(((TreeViewItem)(tvButtons.SelectedItem)).Tag)).myDefinition;
        MouseHook.OnMouseAction -= MouseHook_OnMouseAction;

        ChangeButton changeWin = new ChangeButton(allJoysticks, midiInputDevices, changingButton)
        {
          Owner = this,
        };
        changeWin.Closed += ChangeWindow_Closed;
        changeWin.OnButtonChange += ButtonWindow_OnButtonChange;

        joystickTimer.Stop();
        processingTimer.Stop();
        changeWin.ShowDialog();
      }
      e.Handled = true;
    }

    private void bSmallAxisPanels_Click(object sender, RoutedEventArgs e)
    {
      // This is the axis version of the compact layout: it leaves tree mode, and the controls are
      // refreshed only when the compact flag changes.
      profile.AxisPanelTreeViewMode = false;
      if (brdAxisPanel.Visibility == Visibility.Collapsed)
      {
        brdAxisPanel.Visibility = Visibility.Visible;
        brdAxisTree.Visibility = Visibility.Collapsed;
      }
      if (profile.AxisPanelCollapsed == false)
      {
        profile.AxisPanelCollapsed = true;
        foreach (JoystickAxisControl jac in axisPanel.Children)
        {
          jac.SetCompactView();
        }
      }
    }

    private void bBigAxisPanels_Click(object sender, RoutedEventArgs e)
    {
      profile.AxisPanelTreeViewMode = false;
      if (brdAxisPanel.Visibility == Visibility.Collapsed)
      {
        brdAxisPanel.Visibility = Visibility.Visible;
        brdAxisTree.Visibility = Visibility.Collapsed;
      }
      if (profile.AxisPanelCollapsed == true)
      {
        profile.AxisPanelCollapsed = false;
        foreach (JoystickAxisControl jac in axisPanel.Children)
        {
          jac.SetCompactView();
        }
      }
    }

    /// <summary>
    /// Rebuilds the axis tree in the same way as the button tree. Each axis shows its target and,
    /// when set, a Reversed node and a Sensitivity Curve node.
    /// </summary>
    private void bTreeAxisPanels_Click(object sender, RoutedEventArgs e)
    {
      profile.AxisPanelTreeViewMode = true;
      brdAxisPanel.Visibility = Visibility.Collapsed;
      tvAxis.Items.Clear();
      bToggleLinkedAxis.Visibility = Visibility.Hidden;

      foreach (var child in axisPanel.Children)
      {
        JoystickAxisControl jac = child as JoystickAxisControl;
        GlobalAxis _theaxis = jac.myDefinition;
        TreeViewItem trv = new TreeViewItem
        {
          Header = jac.ActionString,
          Foreground = jac.ItemForeground,
          Tag = jac,
          Visibility = jac.Visibility
        };

        if (jac.myDefinition.fromTemplate)
        {
          trv.Opacity = 0.5;
          bToggleLinkedAxis.Visibility = Visibility.Visible;
        }

        SolidColorBrush scb = new SolidColorBrush(Colors.AntiqueWhite);
        TreeViewItem trvc = new TreeViewItem();
        // An axis with a variable name shows, for example, "(>A:X, Percent)". Otherwise it shows
        // its event as "(>K:name)".
        if (_theaxis.assignedAxis.SimulatorVariableName != null)
        {
          trvc.Header = "(>A:" + _theaxis.assignedAxis.SimulatorVariableName + ", " + _theaxis.assignedAxis.SimulatorVariableUnit + ")";
        }
        else
        {
          trvc.Header = "(>K:" + _theaxis.assignedAxis.SimulatorEventName + ")";
        }
        trvc.Foreground = Brushes.AntiqueWhite;
        trv.Items.Add(trvc);

        if (jac.myDefinition.assignedAxis.reversed)
        {
          trvc = new TreeViewItem
          {
            Header = "Reversed",
            Foreground = scb
          };
          trv.Items.Add(trvc);
        }

        if (jac.myDefinition.assignedAxis.curve)
        {
          trvc = new TreeViewItem
          {
            Header = "Sensitivity Curve",
            Foreground = scb
          };
          trv.Items.Add(trvc);
        }

        if (_theaxis.Label != null && _theaxis.Label.Contains(":"))
        {
          int i = _theaxis.Label.IndexOf(":");
          string tvr = _theaxis.Label.Substring(0, i);
          string ts = _theaxis.Label.Substring(i + 1);
          TreeViewItem tvface = null;

          foreach (TreeViewItem ix in tvAxis.Items)
          {
            if (ix.Header.Equals(tvr))
            {
              tvface = ix;
              break;
            }
          }

          if (tvface == null)
          {
            tvface = new TreeViewItem
            {
              Header = tvr,
              Foreground = scb,
            };
            tvAxis.Items.Add(tvface);
          }

          trv.Header = ts;
          tvface.Items.Add(trv);
        }
        else
        {
          tvAxis.Items.Add(trv);
        }
        jac.tvItem = trv;
      }
      brdAxisTree.Visibility = Visibility.Visible;
    }

    private void tvAxis_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Opens the axis change dialog for a tagged node only. The dialog's result goes through
      // Cha_OnAxisChange, which uses the changingAxis set here.
      if (tvAxis.SelectedItem != null && ((TreeViewItem)(tvAxis.SelectedItem)).Tag != null)
      {
        Unbind();
        changingAxis = ((JoystickAxisControl)(((TreeViewItem)(tvAxis.SelectedItem)).Tag)).myDefinition;

        ChangeAxis changeWin = new ChangeAxis(allJoysticks, midiInputDevices, changingAxis)
        {
          Owner = this,
        };
        changeWin.Closed += ChangeWindow_Closed;
        changeWin.OnAxisChange += Cha_OnAxisChange;

        joystickTimer.Stop();
        processingTimer.Stop();
        changeWin.ShowDialog();
      }
      e.Handled = true;
    }

    private void ThreadProcScriptHandler()
    {
      try
      {
        // The handler starts in offline mode if anything was queued in _offlineModeOnScripts, and
        // the whole queue is drained.
        bool off = false;
        string s;
        while (_offlineModeOnScripts.TryDequeue(out s))
        {
          off = true;
        }

        ScriptHandler.Instance = new ScriptHandlerWorker(off);
        // ShowDialog blocks this thread while the window is open.
        ScriptHandler.Instance.ShowDialog();

        ScriptHandler.Instance.Closed += ScriptHandler_Closed;

        Console.WriteLine("Sc started");
      }
      catch (Exception ex)
      {
        // On failure the thread reference is cleared, so a later start can try again.
        profile.StartupLog("Couldn't start scriptHandler " + ex.Message);
        profile.logIt("SH " + ex.StackTrace);
        scriptHandlerThread = null;
      }
    }

    private void ScriptHandler_Closed(object sender, EventArgs e)
    {
      scriptHandlerThread = null;
    }

    /// <summary>
    /// Starts a new script handler thread only when none is recorded. The thread uses an STA
    /// apartment because WPF windows require one. Plugins start only after a fixed 500 ms pause,
    /// whether or not a thread was started here.
    /// </summary>
    private void StartScriptHandler()
    {
      try
      {
        _signal.Set();
        if (scriptHandlerThread == null)
        {
          scriptHandlerThread = new Thread(this.ThreadProcScriptHandler);
          scriptHandlerThread.SetApartmentState(ApartmentState.STA);
          scriptHandlerThread.Start();
        }
      }
      catch (Exception ex)
      {
        profile.StartupLog("Couldn't start ScriptHandler " + ex.Message);
        scriptHandlerThread = null;
      }

      Thread.Sleep(500);
      StartPlugins();
    }

    /// <summary>
    /// Signals the stop through the handler's _stop queue and ignores any exception from doing so.
    /// The thread reference is cleared in every case, and the plugins are stopped.
    /// </summary>
    private void StopScriptHandler()
    {
      try
      {
        if (scriptHandlerThread != null)
        {
          try
          {
            ScriptHandler.Instance._stop.Enqueue(true);
          }
          catch { }
        }
        scriptHandlerThread = null;
      }
      catch { }
      StopPlugins();
    }

    private void BWebPorts_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Starts the Web FIP thread if there are FIPs, Web FIPs are enabled, and neither a handler nor
    /// a thread exists yet. It restarts WebAPI when that is enabled, with a 500 ms pause before
    /// each step. It then sends the port to the script handler as script code, for example "5000
    /// (&gt;L:AaoWebApiPort, Number)", and ignores any error.
    /// </summary>
    private void GSdlg_Closed(object sender, EventArgs e)
    {
      if (profile.WebFips.FipsList.Count > 0 && webFipHandler == null && profile.EnableWebFIPs)
      {
        Thread.Sleep(500);
        _signal.Set();

        if (webFipHandlerThread == null)
        {
          webFipHandlerThread = new Thread(this.ThreadProcWebFips);
          webFipHandlerThread.SetApartmentState(ApartmentState.STA);
          webFipHandlerThread.Start();
        }
      }

      if (profile.EnableWebAPI)
      {
        Thread.Sleep(500);
        StartWebApi();
      }

      if (scriptHandlerThread != null)
      {
        try
        {
          ScriptHandler.Instance.ExecuteRemoteScriptCode((profile.WebAPIPort).ToString() + " (>L:AaoWebApiPort, Number)");
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Turns a mouse hook action into a MIDI-style event with device id -9999, which
    /// GetMidiDeviceName shows as "Mouse: ". Codes 522 and 526 count as the wheel: a negative
    /// action means up and anything else means down. All other codes count as clicks. Like MIDI
    /// input, the event is dropped when there is no simulator connection.
    /// </summary>
    private void MouseHook_OnMouseAction(MouseArgs _args)
    {
      MidiEvent mev = new MidiEvent(-9999, _args.mCode, _args.mAction, 1)
      {
        eventType = MidiEventType.MOUSE
      };
      if (_args.mCode == 522 || _args.mCode == 526)
      {
        if (_args.mAction < 0)
        {
          mev.encoderType = MidiEncoderType.MOUSE_WHEEL_UP;
        }
        else
        {
          mev.encoderType = MidiEncoderType.MOUSE_WHEEL_DOWN;
        }
      }
      else
      {
        mev.encoderType = MidiEncoderType.MOUSE_CLICK;
      }
      EnqueueMIDIEvent(mev);
    }
  }
}
