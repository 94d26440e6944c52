/*
 * Runs a dialog that edits one axis binding, a GlobalAxis, until the user accepts or cancels it.
 * The constructor clones the axis and fills the range and combo boxes, Loaded works out which
 * target mode the axis uses and fills the rest of the form, and a 10 ms timer polls joysticks and
 * gamepads and drains MainWindow._InputEventQueue for MIDI input, so moving a control binds it.
 * The fields activeInput, isolatedJoystick, ignoredDevices, ignoredAxis and controlLock are shared
 * by the timer and the click handlers and decide which input is taken. Accepting copies the radio
 * buttons and text boxes into the clone, raises OnAxisChange with it, then closes.
 */
using TormeLia.Helpers;
using TormeLia.Hotkeys;
using TormeLia.SimConnectDefinitions;
using NAudio.Midi;
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using Brush = System.Windows.Media.Brush;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using MouseButton = System.Windows.Input.MouseButton;
using Panel = System.Windows.Controls.Panel;
using RadioButton = System.Windows.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;
using TextChangedEventArgs = System.Windows.Controls.TextChangedEventArgs;

namespace TormeLia
{
	/// <summary>
	/// Interaction logic for ChangeAxis.xaml
	/// </summary>
	public partial class ChangeAxis : Window
	{
		/// <summary>
		/// Signature of OnAxisChange; the argument is the edited clone, not the object passed to
		/// the constructor.
		/// </summary>
		public delegate void ChangeAxisDelegate(GlobalAxis _args);
		
		/// <summary>
		/// Raised only from bKeyAdd_Click, after SetRadioButtonsToAxis has written the form values
		/// into currentAxis.
		/// </summary>
		public event ChangeAxisDelegate OnAxisChange;
		/// <summary>
		/// Raised only by the cancel button, just before Close; closing the window any other way
		/// raises neither event.
		/// </summary>
		public event EventHandler Cancelled;

		/// <summary>
		/// Which target the user is currently editing; it picks the lit LED, how timer input is
		/// used, and whether key presses are taken.
		/// </summary>
		private enum INPUT_TYPE
		{
			NONE,
			AXIS_VARIABLE,
			EVENT_AXIS,
			COMBO_BUTTON,
			VIRTUAL_KEY,
			CUSTOM_LABEL,
			SCRIPT_VARIABLE
		}

		/// <summary>
		/// Copies of the caller's device lists, filled by AddRange, so the caller can change its
		/// own lists without affecting this dialog's polling.
		/// </summary>
		private List<ActiveJoystick> allJoysticks = new List<ActiveJoystick>();
		private List<MidiDeviceInfo> midiInputDevices = new List<MidiDeviceInfo>();
		/// <summary>
		/// MIDI events seen while the dialog is open, kept so a repeated event from the same
		/// control updates one stored object, which the encoder handling in the timer relies on.
		/// </summary>
		public List<MidiEvent> midiEventList = new List<MidiEvent>();
		/// <summary>
		/// Assigned strings of controls the user chose to skip; the timer builds the same string in
		/// dummyAxis for each moving control and compares it here.
		/// </summary>
		private List<string> ignoredAxis = new List<string>();
		/// <summary>
		/// Device names to skip, compared with ActiveJoystick.DisplayText for joysticks and through
		/// IsMidiEventFromDevice for MIDI.
		/// </summary>
		private List<string> ignoredDevices = new List<string>();
		/// <summary>
		/// A Windows Forms timer, so Tick runs on the thread that created it, the window's UI
		/// thread, and the handler can touch controls directly.
		/// </summary>
		private Timer joystickDefTimer;
		private GlobalAxis currentAxis;
		/// <summary>
		/// Scratch axis used only to format an Assigned string for a candidate control, without
		/// touching currentAxis.
		/// </summary>
		private GlobalAxis dummyAxis;
		/// <summary>
		/// Name of the only device whose input is taken, as shown in cbJoysticks; null means every
		/// device is taken.
		/// </summary>
		private string isolatedJoystick;
		private INPUT_TYPE activeInput;
		/// <summary>
		/// The combo box an EventTree selection is written into; it is set just before the tree
		/// dialog opens.
		/// </summary>
		private ComboBox selectedBox;
		/// <summary>
		/// While true the timer ignores all device input, and MIDI events are still dequeued but
		/// dropped; bControlLock_Click clears it.
		/// </summary>
		private bool controlLock = true;

		/// <summary>
		/// All later edits go to the clone in currentAxis, and that object is what OnAxisChange
		/// hands out.
		/// </summary>
		public ChangeAxis(List<ActiveJoystick> allJoysticks, List<MidiDeviceInfo> midiInputDevices, GlobalAxis axisToChange)
		{
			InitializeComponent();
			// Loaded fills the lists and starts the timer, and Closing stops it, so polling only
			// runs while the window is shown.
			Loaded += AddAxis_Loaded;
			Closing += AddAxis_Closing;

			this.allJoysticks.AddRange(allJoysticks);
			this.midiInputDevices.AddRange(midiInputDevices);
			this.joystickDefTimer = new Timer();
			this.joystickDefTimer.Interval = 10;
			this.joystickDefTimer.Tick += JoystickDefTimer_Tick;

			// The label check below requires assignedAxis to be non-null before reading Label, so
			// an axis with no target skips straight to the min/max branch.
			this.currentAxis = axisToChange.Clone();
			// Flaps axes are edited as a detent count held in MaxValue, so the detent box replaces
			// the min and max boxes.
			if (this.currentAxis.assignedAxis != null && this.currentAxis.assignedAxis.Label.StartsWith("Flaps"))
			{
				this.tbMaxDetents.Text = this.currentAxis.assignedAxis.MaxValue.ToString() ?? "";
				this.tbMaxDetents.Visibility = Visibility.Visible;
				this.lbMaxDetents.Visibility = Visibility.Visible;
				this.spAxisMin.Visibility = Visibility.Hidden;
				this.spAxisMax.Visibility = Visibility.Hidden;
			}
			else
			{
				// A default of exactly 0.0 is taken as unset and filled from the current range;
				// for example, Min -16383 and Max 16383 with both defaults 0 become defaults
				// -16383 and 16383, and UpdateMinMax later paints values beyond them dark red.
				if (this.currentAxis.assignedAxis != null && this.currentAxis.assignedAxis.DefMinValue == 0.0)
				{
					this.currentAxis.assignedAxis.DefMinValue = this.currentAxis.assignedAxis.MinValue;
				}

				if (this.currentAxis.assignedAxis != null && this.currentAxis.assignedAxis.DefMaxValue == 0.0)
				{
					this.currentAxis.assignedAxis.DefMaxValue = this.currentAxis.assignedAxis.MaxValue;
				}

				// SetMinMaxPrecision also checks rbFloat or rbInt here, but Loaded sets those
				// radios again from outputType, so the stored output type wins when the dialog
				// opens.
				if (this.currentAxis.assignedAxis != null)
				{
					SetMinMaxPrecision();
					this.tbAxisMax.Text = this.currentAxis.assignedAxis.MaxValue.ToString(CultureInfo.InvariantCulture) ?? "";
					this.tbAxisMin.Text = this.currentAxis.assignedAxis.MinValue.ToString(CultureInfo.InvariantCulture) ?? "";
				}

				this.tbMaxDetents.Visibility = Visibility.Hidden;
				this.lbMaxDetents.Visibility = Visibility.Hidden;
				this.spAxisMin.Visibility = Visibility.Visible;
				this.spAxisMax.Visibility = Visibility.Visible;
			}

			// Only existing combos are shown; the shift checkboxes stay unchecked and
			// CbShiftToggle_Click keeps them so until a combo exists.
			if (this.currentAxis.combinedKey != null)
			{
				this.tbShiftJoyControl.Text = this.currentAxis.combinedKey.Assigned;
				this.cbShiftToggle.IsChecked = this.currentAxis.combinedKey.comboIsToggle;
				this.cbShiftSuppress.IsChecked = this.currentAxis.combinedKey.comboSuppressesEvent;
			}

			this.dummyAxis = new GlobalAxis();
		}

		/// <summary>
		/// Works out the target mode from the axis in a fixed order: variable label, then input
		/// event, then sim event, then script variable, and finally a virtual key or axis, which
		/// overrides any earlier match.
		/// </summary>
		private void AddAxis_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Restores the saved window position; if reading the settings throws, the window
				// centres on its owner instead.
				this.WindowStartupLocation = WindowStartupLocation.Manual;
				this.Left = Properties.Settings.Default.ChangeAxisWindowLocationLeft;
				this.Top = Properties.Settings.Default.ChangeAxisWindowLocationTop;
			}
			catch
			{
				this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}

			// Index 0 of cbActions is this "None" entry, which is why CbActions_SelectionChanged
			// acts only when SelectedIndex is above 0.
			GlobalAxis no_axis = new GlobalAxis(null, "", Guid.Empty, "", -1, -1, -1, null, 1, null);
			no_axis.Action = "None";
			this.cbActions.Items.Add(no_axis);
			foreach (GlobalAxis axis in Definitions.Instance.axisDefinitions)
			{
				this.cbActions.Items.Add(axis);

				// Selecting the matching definition raises CbActions_SelectionChanged, which
				// returns early when the assigned axis compares equal, so the loaded values
				// survive.
				if (this.currentAxis.assignedAxis.Label != null && this.currentAxis.assignedAxis.Label.Equals(axis.assignedAxis.Label))
				{
					this.activeInput = INPUT_TYPE.AXIS_VARIABLE;
					this.cbActions.SelectedItem = axis;
				}
			}

			// Sent Event Choices
			this.cbEvents.Items.Add(new FlightSimEvent("NONE", "NONE", "None"));

			// Set Input type, Default to none
			this.mainGrid.Height = 730;
			// 730 with a zero trigger row is the compact layout; modes with trigger options use
			// 820 and a 90 row, exactly the extra height of that row.
			this.rowTrigger.Height = new GridLength(0);
			// An input event name is checked before the sim event list, and the event is rebuilt
			// here as an INPUT_EVENT item because it is not found in FlightSimEventList.
			if (this.activeInput == INPUT_TYPE.NONE)
			{
				if (this.currentAxis.assignedAxis.MsfsInputEventName != null)
				{
					this.activeInput = INPUT_TYPE.EVENT_AXIS;
					FlightSimEvent tmp_event = new FlightSimEvent();
					tmp_event.attachedEvent = MainWindow.EVENTS.NO_EVENT;
					tmp_event.type = FS_EVENT_TYPE.INPUT_EVENT;
					tmp_event.Description = this.currentAxis.assignedAxis.MsfsInputEventName;
					tmp_event.SimulatorEventName = this.currentAxis.assignedAxis.MsfsInputEventName;
					this.cbEvents.Items.Add(tmp_event);
					this.cbEvents.SelectedItem = tmp_event;
					if (this.currentAxis.assignedAxis.TriggerMode)
					{
						this.mainGrid.Height = 820;
						this.rowTrigger.Height = new GridLength(90);
						this.SetRadioButtonsFromAxis();
					}
				}
				else
				{
					// Only the first sim event with a matching name is added to cbEvents, next to
					// the "NONE" entry at index 0.
					foreach (FlightSimEvent evt in FlightSimEventList.Instance.simEvents)
					{
						if (this.currentAxis.assignedAxis.SimulatorEventName != null && this.currentAxis.assignedAxis.SimulatorEventName.Equals(evt.SimulatorEventName))
						{
							this.activeInput = INPUT_TYPE.EVENT_AXIS;
							this.cbEvents.Items.Add(evt);
							this.cbEvents.SelectedItem = evt;
							if (this.currentAxis.assignedAxis.TriggerMode)
							{
								this.mainGrid.Height = 820;
								this.rowTrigger.Height = new GridLength(90);
								this.SetRadioButtonsFromAxis();
							}
							break;
						}
					}
				}
			}

			// Script variable?
			if (this.activeInput == INPUT_TYPE.NONE && this.currentAxis.assignedAxis.ScriptVariableName != null)
			{
				// Taken only when neither a variable nor an event matched.
				this.activeInput = INPUT_TYPE.SCRIPT_VARIABLE;
				this.tbScriptVar.Text = this.currentAxis.assignedAxis.ScriptVariableName;
			}

			// Virtual key or axis
			if (this.currentAxis.assignedAxis.HasVirtualKey() || this.currentAxis.assignedAxis.HasVirtualAxis())
			{
				// This branch is not gated on activeInput, so a virtual key or axis replaces
				// whatever mode was chosen above.
				this.activeInput = INPUT_TYPE.VIRTUAL_KEY;
				this.tbVirtualKey.Text = this.currentAxis.assignedAxis.AssignedVirtualEvent;
				this.SetRadioButtonsFromAxis();
				this.mainGrid.Height = 820;
				this.rowTrigger.Height = new GridLength(90);
			}

			// Joystick Setup
			// Assigned Joystick Choices
			this.cbJoysticks.Items.Clear();
			// Index 0 is "-" and index 1 is "Keyboard"; bLockDevice_Click isolates only indexes
			// above 0, so "-" means no isolation.
			this.cbJoysticks.Items.Add("-");
			this.cbJoysticks.Items.Add("Keyboard");
			// The handler is removed again in AddAxis_Closing.
			KeyboardHook.Start();
			KeyboardHook.OnKeyAction += KeyboardHook_OnKeyAction;

			// The response box is shown only for curved axes, matching cbCurveToggle_Click.
			if (this.currentAxis.assignedAxis.curve)
			{
				this.tbResponse.Text = this.currentAxis.assignedAxis.Response.ToString() ?? "";
				this.lbSmooth.Visibility = Visibility.Visible;
				this.tbResponse.Visibility = Visibility.Visible;
			}
			else
			{
				this.lbSmooth.Visibility = Visibility.Hidden;
				this.tbResponse.Visibility = Visibility.Hidden;
			}


			if (this.currentAxis.assignedAxis.onChangeOnly)
			{
				rbOnChange.IsChecked = true;
			}
			else
			{
				rbContinuously.IsChecked = true;
			}

			if (this.currentAxis.assignedAxis.outputType == OUTPUT_TYPE.FLOAT)
			{
				rbFloat.IsChecked = true;
			}
			else
			{
				rbInt.IsChecked = true;
			}

			// Puts the assigned device into cbJoysticks and selects it, which runs
			// CbJoysticks_SelectionChanged with a matching device, so nothing is cleared.
			this.SetAssignedBoxes(this.currentAxis);
			// With protection on, controlLock stays true and the timer ignores devices until the
			// lock button is pressed; without it the button is removed from the layout.
			if (Definitions.Instance.ProtectChangeDlgs)
			{
				this.controlLock = true;
			}
			else
			{
				this.controlLock = false;
				this.bControlLock.Visibility = Visibility.Collapsed;
			}

			if (this.currentAxis.Label != null)
			{
				this.tbLabel.Text = this.currentAxis.Label;
			}

			// Margins, centre and deadzone are shown as whole percentages of deviceMax; for
			// example, a left margin of 6553.5 on a 65535 range gives 10, shown as "10%".
			this.tbLeftMargin.Text = Convert.ToInt32((this.currentAxis.assignedAxis.leftMargin / this.currentAxis.assignedAxis.deviceMax) * 100).ToString() + "%";
			// The right margin is stored as a negative value, so it is negated for display; -6554
			// on 65535 shows as "10%".
			this.tbRightMargin.Text = Convert.ToInt32(-1 * (this.currentAxis.assignedAxis.rightMargin / this.currentAxis.assignedAxis.deviceMax) * 100).ToString() + "%";
			this.tbCenterPoint.Text = Convert.ToInt32((this.currentAxis.assignedAxis.deviceCenter / this.currentAxis.assignedAxis.deviceMax) * 100).ToString() + "%";
			this.tbDeadzone.Text = Convert.ToInt32((this.currentAxis.assignedAxis.deadzone / this.currentAxis.assignedAxis.deviceMax) * 100).ToString() + "%";
			this.cbReverseToggle.IsChecked = this.currentAxis.assignedAxis.reversed;
			this.cbCurveToggle.IsChecked = this.currentAxis.assignedAxis.curve;
			this.tbFilter.Text = this.currentAxis.filterValue.ToString() ?? "";
				
			// Lights the LED of the mode found above and paints the layer marker before polling
			// starts.
			HandleLeds();
			LayerChange();


			this.joystickDefTimer.Start();
		}

		/// <summary>
		/// Settings failures are swallowed so closing always goes on to detach the keyboard handler
		/// and stop the timer.
		/// </summary>
		private void AddAxis_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				Properties.Settings.Default.ChangeAxisWindowLocationLeft = this.Left;
				Properties.Settings.Default.ChangeAxisWindowLocationTop = this.Top;
				Properties.Settings.Default.Save();
			}
			catch
			{
				
			}

			KeyboardHook.OnKeyAction -= KeyboardHook_OnKeyAction;
			this.joystickDefTimer.Stop();
		}

		/// <summary>
		/// Each tick takes at most one device control: the first joystick button, hat, or axis
		/// change found is bound and the method returns, leaving MIDI events queued for a later
		/// tick. Otherwise every queued event is drained and matching MIDI events are applied in
		/// order.
		/// </summary>
		private void JoystickDefTimer_Tick(object sender, EventArgs e)
		{
			// Combo mode needs a hotkey object before buttons or MIDI can be written into it.
			if (this.activeInput == INPUT_TYPE.COMBO_BUTTON && this.currentAxis != null && this.currentAxis.combinedKey == null)
			{
				this.currentAxis.combinedKey = new GlobalHotkey(true);
			}
			foreach (ActiveJoystick j in this.allJoysticks)
			{
				// When locked, the joystick loop does nothing, but the queue below is still
				// drained.
				if (!this.controlLock)
				{
					// When a device is isolated, any other device is skipped, and so are devices
					// on the ignore list.
					if (this.isolatedJoystick != null && !j.DisplayText.Equals(this.isolatedJoystick))
					{
						continue;
					}

					if (this.ignoredDevices.Contains(j.DisplayText))
					{
						continue;
					}

					// Check if the device is a joystick
					if (j.joystick != null)
					{
						try
						{
							// Any exception while reading or handling this device moves on to the
							// next device, so one failing device does not stop polling.
							JoystickState state = new JoystickState();
							j.joystick.GetCurrentState(ref state);

							// Buttons
							if (this.activeInput == INPUT_TYPE.COMBO_BUTTON && this.currentAxis != null)
							{
								// Only a button that is down in this state binds the combo, so
								// releasing a button does not rebind it.
								foreach (int btnIndex in j.GetChangedButtons(state))
								{
									if (state.Buttons[btnIndex])
									{
										// If buttons were assigned we need to clear them first
										if (this.currentAxis.combinedKey.ButtonType == BUTTON_TYPE.KEYBOARD)
										{
											this.currentAxis.combinedKey.Unregister();
										}

										// I think this will keep keyboard combos from getting cleared
										if (this.currentAxis.combinedKey.ButtonType != BUTTON_TYPE.JOYSTICK)
										{
											this.currentAxis.combinedKey.Clear();
										}

										// The trailing false is passed the same way for buttons,
										// hats and gamepad buttons.
										this.currentAxis.combinedKey.SetJoystick(j.joystick.Information.InstanceGuid, j.joystick.Information.InstanceName, btnIndex, false);
										this.tbShiftJoyControl.Text = this.currentAxis.combinedKey.Assigned;
										return;
									}
								}
								// A hat value below 0 is treated as centred; the first hat at 0 or
								// above binds the combo together with its direction value.
								for (int i = 0; i < j.joystick.Capabilities.PovCount; i++)
								{
									int state_pov = state.PointOfViewControllers[i];
									if (state_pov >= 0)
									{
										// If buttons were assigned we need to clear them first
										if (this.currentAxis.combinedKey.ButtonType == BUTTON_TYPE.KEYBOARD)
										{
											this.currentAxis.combinedKey.Unregister();
										}
										// I think this will keep keyboard combos from getting cleared
										if (this.currentAxis.combinedKey.ButtonType != BUTTON_TYPE.JOYSTICK)
										{
											this.currentAxis.combinedKey.Clear();
										}
										this.currentAxis.combinedKey.SetJoystick(j.joystick.Information.InstanceGuid, j.joystick.Information.InstanceName, i, state_pov, false);
										this.tbShiftJoyControl.Text = this.currentAxis.combinedKey.Assigned;
										return;
									}
								}
							}

							// Detect joystick axis
							AxisValue axis = j.GetChangedAxis(state, this.isolatedJoystick != null);
							if (axis != null)
							{
								// Builds the candidate's Assigned string in dummyAxis so it
								// matches what bIgnoreJoyControl_MouseDown stored; an ignored axis
								// skips the rest of this device.
								if (this.ignoredAxis.Count > 0)
								{
									this.dummyAxis.Clear();
									this.dummyAxis.SetJoystick(j.joystick.Information.InstanceGuid, j.joystick.Information.InstanceName, axis.property);
									if (this.ignoredAxis.Contains(this.dummyAxis.Assigned))
									{
										continue;
									}
								}
								// Shows the raw device value with no decimals, for example 32767.4
								// as "32767".
								this.lbAxVal.Content = axis.value.ToString("F0", CultureInfo.InvariantCulture);
								this.currentAxis.SetJoystick(j.joystick.Information.InstanceGuid, j.joystick.Information.InstanceName, axis.property);
								SetAssignedBoxes(this.currentAxis);

								// Default to joystick style axis if possible
								this.currentAxis.assignedAxis.deviceMin = 0;
								// Any earlier range is replaced by 0, 32767 and 65535 when a
								// joystick axis is bound.
								this.currentAxis.assignedAxis.deviceCenter = 32767;
								this.currentAxis.assignedAxis.deviceMax = 65535;
								return;
							}
						}
						catch
						{
							continue;
						}
					}
					// Check if the device is a gamepad
					else if (j.gamepad != null)
					{
						// A gamepad whose state cannot be read is skipped for this tick.
						SharpDX.XInput.State state;
						try
						{
							state = j.gamepad.GetState();
						}
						catch
						{
							continue;
						}
						// Buttons
						if (this.activeInput == INPUT_TYPE.COMBO_BUTTON && this.currentAxis != null)
						{
							// Every button GetPressedButtons returns is taken as pressed; the
							// first one binds the combo and ends the tick.
							foreach (int btnIndex in j.GetPressedButtons(state.Gamepad))
							{
								// If buttons were assigned we need to clear them first
								if (this.currentAxis.combinedKey.ButtonType == BUTTON_TYPE.KEYBOARD)
								{
									this.currentAxis.combinedKey.Unregister();
								}

								// I think this will keep keyboard combos from getting cleared
								if (this.currentAxis.combinedKey.ButtonType != BUTTON_TYPE.JOYSTICK)
								{
									this.currentAxis.combinedKey.Clear();
								}

								// Gamepads are identified by gamePadGuid and DisplayText rather
								// than DirectInput instance information.
								this.currentAxis.combinedKey.SetJoystick(j.gamePadGuid, j.DisplayText, btnIndex, false);
								this.tbShiftJoyControl.Text = this.currentAxis.combinedKey.Assigned;
								return;
							}
						}

						// Detect joystick axis
						{
							// Same handling as the joystick axis above, using the gamepad's XInput
							// state.
							AxisValue axis = j.GetChangedAxis(state.Gamepad);
							if (axis != null)
							{
								if (this.ignoredAxis.Count > 0)
								{
									this.dummyAxis.Clear();
									this.dummyAxis.SetJoystick(j.gamePadGuid, j.DisplayText, axis.property);
									if (this.ignoredAxis.Contains(this.dummyAxis.Assigned))
									{
										continue;
									}
								}
								this.lbAxVal.Content = axis.value.ToString("F0", CultureInfo.InvariantCulture);
								this.currentAxis.SetJoystick(j.gamePadGuid, j.DisplayText, axis.property);
								SetAssignedBoxes(this.currentAxis);

								// Default to joystick style axis if possible
								this.currentAxis.assignedAxis.deviceMin = 0;
								this.currentAxis.assignedAxis.deviceCenter = 32767;
								this.currentAxis.assignedAxis.deviceMax = 65535;
								return;
							}
						}
					}
				}
			}

			// Draining empties the queue even when nothing is taken, so events from before an
			// unlock are not applied afterwards.
			InputEvent evt = null;

			// Remove events until we get to the end of the queue
			while (MainWindow._InputEventQueue.TryDequeue(out evt))
			{
				if (!this.controlLock && evt is MidiEvent)
				{
					MidiEvent mEvt = (MidiEvent)evt;
					// MIDI events are matched to the isolated device through the id in its display
					// name.
					if (this.isolatedJoystick != null && !IsMidiEventFromDevice(this.isolatedJoystick, mEvt.deviceId))
					{
						continue;
					}

					// Midi CC / notes
					if (mEvt.eventType == MidiEventType.NOTE_CC)
					{
						{
							// Skips the event when it comes from any device on the ignore list.
							bool ignore = false;
							foreach (string midiDevice in this.ignoredDevices)
							{
								if (this.IsMidiEventFromDevice(midiDevice, mEvt.deviceId))
								{
									ignore = true;
									break;
								}
							}
							if (ignore)
							{
								continue;
							}
						}
						// Find the relative event that's already in the list.. needed for midi encoders
						bool found = false;
						// Relies on MidiEvent.Equals to find the earlier event from the same
						// control; that stored object is updated and used from then on, so an
						// encoder's running state carries across events.
						foreach (MidiEvent oldEvent in midiEventList)
						{
							if (oldEvent.Equals(mEvt))
							{
								found = true;
								oldEvent.Update(mEvt, false);
								mEvt = oldEvent;
								break;
							}
						}
						if (!found)
						{
							this.midiEventList.Add(mEvt);
						}

						// Is the axis ignored
						if (this.ignoredAxis.Count > 0)
						{
							// Uses the same ignore test as joystick axes, with the MIDI device,
							// channel and event id.
							this.dummyAxis.Clear();
							this.dummyAxis.SetMidiEvent(mEvt.deviceId, mEvt.midiChannel, mEvt.eventId);
							if (this.ignoredAxis.Contains(this.dummyAxis.Assigned))
							{
								continue;
							}
						}

						// Just use the combo button for midi
						if (this.activeInput == INPUT_TYPE.COMBO_BUTTON)
						{
							// In combo mode a MIDI control becomes the combo, together with its
							// encoder type.
							this.currentAxis.combinedKey.SetMidiEvent(mEvt.deviceId, mEvt.midiChannel, mEvt.eventId, mEvt.encoderType, false, false);
							this.tbShiftJoyControl.Text = this.currentAxis.combinedKey.Assigned;
						}
						else
						{
							// Otherwise the MIDI control becomes the axis source, and the range is
							// set from the event kind below.
							this.lbAxVal.Content = mEvt.eventData.ToString("F0", CultureInfo.InvariantCulture);
							this.currentAxis.SetMidiEvent(mEvt.deviceId, mEvt.midiChannel, mEvt.eventId);

							// Default to joystick style axis if possible
							this.currentAxis.assignedAxis.deadzone = 0;
							// Axis events bring their own range, with the centre at half of
							// deviceMax.
							if (evt is MidiAxisEvent)
							{
								this.currentAxis.assignedAxis.deviceMin = ((MidiAxisEvent)evt).deviceMin;
								this.currentAxis.assignedAxis.deviceMax = ((MidiAxisEvent)evt).deviceMax;
								this.currentAxis.assignedAxis.deviceCenter = (this.currentAxis.assignedAxis.deviceMax / 2);
							}
							// MIDI buttons
							else
							{
								// Plain notes and CCs get 0, 63 and 127, the same values CloneTo
								// receives in the selection handlers.
								this.currentAxis.assignedAxis.deviceMin = 0;
								this.currentAxis.assignedAxis.deviceCenter = 63;
								this.currentAxis.assignedAxis.deviceMax = 127;
							}
							SetAssignedBoxes(this.currentAxis);
						}
					}
				}
			}
		}

		/// <summary>
		/// Invokes Cancelled and then closes, without calling OnAxisChange.
		/// </summary>
		private void bCancelKeyMod_Click(object sender, RoutedEventArgs e)
		{
			Cancelled?.Invoke(this, e);
			Close();
		}

		/// <summary>
		/// Accepts only when the axis has some target and a device (a non-empty joystick GUID or a
		/// MIDI channel of 0 or more); otherwise the click does nothing and the dialog stays open.
		/// </summary>
		private void bKeyAdd_Click(object sender, RoutedEventArgs e)
		{
			if (this.currentAxis != null && this.currentAxis.assignedAxis != null)
			{
				if ((this.currentAxis.assignedAxis.SimulatorEventName != null
					|| this.currentAxis.assignedAxis.SimulatorVariableName != null
					|| this.currentAxis.assignedAxis.ScriptVariableName != null
					|| this.currentAxis.assignedAxis.AssignedVirtualEvent != "None"
					|| this.currentAxis.assignedAxis.MsfsInputEventName != null
					)
					&& (!this.currentAxis.joystickGuid.Equals(Guid.Empty) || this.currentAxis.midiChannel >= 0)
					)
				{
					// Form values are copied in before the event, so listeners see the final
					// margins, range and trigger options.
					SetRadioButtonsToAxis();
					this.OnAxisChange?.Invoke(this.currentAxis);
					this.Close();
				}
			}
		}

		/// <summary>
		/// Writes the radio buttons, toggles and text boxes back into assignedAxis; the percentage
		/// texts are read only when no trigger direction is chosen.
		/// </summary>
		private void SetRadioButtonsToAxis()
		{
			// Options for On Change Only
			if (rbBoth.IsChecked.Value)
			{
				// Exactly one radio in each group is expected to be checked, so these separate ifs
				// leave one value per setting.
				this.currentAxis.assignedAxis.triggerDir = TRIGGER_DIRECTION.BOTH;
			}
			if (rbUp.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.triggerDir = TRIGGER_DIRECTION.UP;
			}
			if (rbDown.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.triggerDir = TRIGGER_DIRECTION.DOWN;
			}

			if (rbRepeatOff.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.NONE;
			}
			if (rbRepeatSlow.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.SLOW;
			}
			if (rbRepeatMedium.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.MEDIUM;
			}
			if (rbRepeatFast.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.FAST;
			}
			if (rbRepeatProgressive.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.PROGRESSIVE;
			}

			// Options for Continuously or On Change
			if (rbContinuously.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.onChangeOnly = false;
			}
			if (rbOnChange.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.onChangeOnly = true;
			}

			// Options for Number type
			if (rbFloat.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.outputType = OUTPUT_TYPE.FLOAT;
			}
			if (rbInt.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.outputType = OUTPUT_TYPE.INT;
			}
			// IsChecked.Value needs the box to hold true or false, not null, which these two-state
			// checkboxes give.
			this.currentAxis.assignedAxis.reversed = this.cbReverseToggle.IsChecked.Value;
			this.currentAxis.assignedAxis.curve = this.cbCurveToggle.IsChecked.Value;

			// Parses each percentage with InvariantCulture after removing "%", then scales by
			// deviceMax with Math.Round, which rounds halves to even; for example, "10%" on 65535
			// gives Math.Round(6553.5) = 6554.
			if (this.rbNone.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.triggerDir = TRIGGER_DIRECTION.NONE;
				this.currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.NONE;
				double tempNumb = Double.Parse(this.tbLeftMargin.Text.Replace("%", ""), CultureInfo.InvariantCulture);
				this.currentAxis.assignedAxis.leftMargin = Math.Round((tempNumb / 100.0) * this.currentAxis.assignedAxis.deviceMax);
				tempNumb = Double.Parse(this.tbRightMargin.Text.Replace("%", ""), CultureInfo.InvariantCulture);
				// The right margin is stored negative, so "10%" on 65535 gives Math.Round(-6553.5)
				// = -6554.
				this.currentAxis.assignedAxis.rightMargin = Math.Round(-1.0 * (tempNumb / 100.0) * this.currentAxis.assignedAxis.deviceMax);
				tempNumb = Double.Parse(this.tbCenterPoint.Text.Replace("%", ""), CultureInfo.InvariantCulture);
				this.currentAxis.assignedAxis.deviceCenter = Math.Round((tempNumb / 100.0) * this.currentAxis.assignedAxis.deviceMax);
				tempNumb = Double.Parse(this.tbDeadzone.Text.Replace("%", ""), CultureInfo.InvariantCulture);
				this.currentAxis.assignedAxis.deadzone = Math.Round((tempNumb / 100.0) * this.currentAxis.assignedAxis.deviceMax);
			}

			// The range boxes are parsed only when they are shown, so a Flaps axis keeps the
			// MaxValue set by the detent wheel.
			if (this.spAxisMin.Visibility == Visibility.Visible)
			{
				// Parsed with InvariantCulture, matching the way the constructor and selection
				// handlers format these boxes.
				this.currentAxis.assignedAxis.MinValue = Double.Parse(this.tbAxisMin.Text, CultureInfo.InvariantCulture);
				this.currentAxis.assignedAxis.MaxValue = Double.Parse(this.tbAxisMax.Text, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Sets each radio from the stored trigger direction and repeat mode.
		/// </summary>
		private void SetRadioButtonsFromAxis()
		{
			rbNone.IsChecked = currentAxis.assignedAxis.triggerDir == TRIGGER_DIRECTION.NONE;
			rbBoth.IsChecked = currentAxis.assignedAxis.triggerDir == TRIGGER_DIRECTION.BOTH;
			rbUp.IsChecked = currentAxis.assignedAxis.triggerDir == TRIGGER_DIRECTION.UP;
			rbDown.IsChecked = currentAxis.assignedAxis.triggerDir == TRIGGER_DIRECTION.DOWN;

			rbRepeatOff.IsChecked = currentAxis.assignedAxis.triggerRepeat == TRIGGER_REPEAT.NONE;
			rbRepeatSlow.IsChecked = currentAxis.assignedAxis.triggerRepeat == TRIGGER_REPEAT.SLOW;
			rbRepeatMedium.IsChecked = currentAxis.assignedAxis.triggerRepeat == TRIGGER_REPEAT.MEDIUM;
			rbRepeatFast.IsChecked = currentAxis.assignedAxis.triggerRepeat == TRIGGER_REPEAT.FAST;
			rbRepeatProgressive.IsChecked = currentAxis.assignedAxis.triggerRepeat == TRIGGER_REPEAT.PROGRESSIVE;
		}

		/// <summary>
		/// Wheel up and down step the detent count between 0 and 10 in steps of 1; the count is
		/// stored directly in MaxValue.
		/// </summary>
		private void TbMaxDetents_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			if (e.Delta > 0)
			{
				if (this.currentAxis.assignedAxis.MaxValue < 10)
				{
					 this.currentAxis.assignedAxis.MaxValue++;
				}
			}
			else
			{
				if (this.currentAxis.assignedAxis.MaxValue > 0)
				{
					this.currentAxis.assignedAxis.MaxValue--;
				}
			}

			this.tbMaxDetents.Text = this.currentAxis.assignedAxis.MaxValue.ToString();
		}

		/// <summary>
		/// Steps the curve response by 0.1 within roughly 0.1 to 5.0, and only while the curve
		/// toggle is on.
		/// </summary>
		private void TbResponse_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
		{
			if (this.currentAxis.assignedAxis.curve)
			{
				if (e.Delta < 0)
				{
					if (this.currentAxis.assignedAxis.Response > 0.1)
					{
						this.currentAxis.assignedAxis.Response -= 0.1;
					}
				}
				else
				{
					if (this.currentAxis.assignedAxis.Response < 5.0)
					{
						this.currentAxis.assignedAxis.Response += 0.1;
					}
				}

				this.tbResponse.Text = this.currentAxis.assignedAxis.Response.ToString();
			}
		}

		/// <summary>
		/// Removes the combo, so bKeyAdd_Click passes a GlobalAxis with no combinedKey.
		/// </summary>
		private void BClearCombo_Click(object sender, RoutedEventArgs e)
		{
			this.currentAxis.combinedKey = null;
			this.tbShiftJoyControl.Text = "None";
		}

		/// <summary>
		/// The filter value stays between 1 and 4, one wheel notch per step.
		/// </summary>
		private void TbFilter_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta < 0)
			{
				if (this.currentAxis.filterValue > 1)
				{
					this.currentAxis.filterValue--;
				}
			}
			else
			{
				if (this.currentAxis.filterValue < 4)
				{
					this.currentAxis.filterValue++;
				}
			}

			this.tbFilter.Text = this.currentAxis.filterValue.ToString();
		}

		/// <summary>
		/// The toggle has no effect without a combo and is unchecked again; CbShiftSuppress_Click
		/// works the same way.
		/// </summary>
		private void CbShiftToggle_Click(object sender, RoutedEventArgs e)
		{
			if (this.currentAxis != null && this.currentAxis.combinedKey != null)
			{
				this.currentAxis.combinedKey.comboIsToggle = cbShiftToggle.IsChecked.Value;
			}
			else
			{
				this.cbShiftToggle.IsChecked = false;
			}
		}

		private void CbShiftSuppress_Click(object sender, RoutedEventArgs e)
		{
			if (this.currentAxis != null && this.currentAxis.combinedKey != null)
			{
				this.currentAxis.combinedKey.comboSuppressesEvent = cbShiftSuppress.IsChecked.Value;
			}
			else
			{
				this.cbShiftSuppress.IsChecked = false;
			}
		}

		/// <summary>
		/// Paints a range box dark red when the value held in assignedAxis lies outside the default
		/// range set in the constructor.
		/// </summary>
		private void UpdateMinMax()
		{
			if (this.currentAxis.assignedAxis.MaxValue > this.currentAxis.assignedAxis.DefMaxValue)
			{
				this.tbAxisMax.Foreground = new SolidColorBrush(Colors.DarkRed);
			}
			else
			{
				this.tbAxisMax.Foreground = new SolidColorBrush(Colors.Black);
			}

			if (this.currentAxis.assignedAxis.MinValue < this.currentAxis.assignedAxis.DefMinValue)
			{
				this.tbAxisMin.Foreground = new SolidColorBrush(Colors.DarkRed);
			}
			else
			{
				this.tbAxisMin.Foreground = new SolidColorBrush(Colors.Black);
			}
		}

		/// <summary>
		/// Entering combo mode makes the next joystick button, hat, MIDI control or key press fill
		/// the combo.
		/// </summary>
		private void ICombo_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.activeInput = INPUT_TYPE.COMBO_BUTTON;
			HandleLeds();
			this.tbShiftJoyControl.Focus();
		}

		/// <summary>
		/// Each call builds a new bitmap; OnLoad caching reads the file at EndInit, so no stream
		/// stays open afterwards.
		/// </summary>
		private void HandleLed(System.Windows.Controls.Image img, bool val)
		{
			if (val)
			{
				System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.UriSource = new Uri(Definitions.iconLedOn);
				bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				bitmapImage.EndInit();
				img.Source = bitmapImage;
			}
			else
			{
				System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.UriSource = new Uri(Definitions.iconDisConnected);
				bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				bitmapImage.EndInit();
				img.Source = bitmapImage;
			}
		}

		/// <summary>
		/// Runs for every key the hook reports while the window is open, and only combo mode takes
		/// the key.
		/// </summary>
		private void KeyboardHook_OnKeyAction(KeyArgs _args)
		{
			// Ignore key presses while the label is edited or another device is isolated
			if (this.activeInput == INPUT_TYPE.CUSTOM_LABEL || (this.isolatedJoystick != null && !this.isolatedJoystick.Equals("Keyboard")))
			{
				return;
			}

			// Creates the hotkey on demand, as the timer does, and clears any non-keyboard binding
			// before setting the key.
			if (this.activeInput == INPUT_TYPE.COMBO_BUTTON && this.currentAxis != null)
			{
				if (this.currentAxis.combinedKey == null)
				{
					this.currentAxis.combinedKey = new GlobalHotkey(true);
				}
				GlobalHotkey hotkey = this.currentAxis.combinedKey;

				if (hotkey.ButtonType != BUTTON_TYPE.KEYBOARD)
				{
					hotkey.Clear();
				}
				hotkey.SetKey((System.Windows.Forms.Keys)_args.key);
				this.tbShiftJoyControl.Text = hotkey.Assigned;
			}
		}

		/// <summary>
		/// In event or variable mode, choosing a different device clears the axis's control,
		/// because a control belongs to one device.
		/// </summary>
		private void CbJoysticks_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Zero active controls if Joystick was changed
			if (this.cbJoysticks.SelectedItem != null && this.currentAxis != null)
			{
				if (this.activeInput == INPUT_TYPE.EVENT_AXIS || this.activeInput == INPUT_TYPE.AXIS_VARIABLE)
				{
					if (!this.currentAxis.AssignedDevice.Equals(this.cbJoysticks.SelectedItem.ToString()))
					{
						this.currentAxis.Clear();
						this.tbJoyControl.Text = "";
					}
				}
			}
		}

		/// <summary>
		/// Clears the isolation and then isolates the chosen device, unless "-" at index 0 was
		/// chosen.
		/// </summary>
		private void cbJoysticks_DropDownClosed(object sender, EventArgs e)
		{
			this.isolatedJoystick = null;
			this.bLockDevice_Click(null, null);
		}

		/// <summary>
		/// Shows the full text as a tooltip unless it is empty or "none"; an earlier tooltip is
		/// kept when the text becomes empty.
		/// </summary>
		private void TbKey_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			TextBox textbox = (TextBox)sender;
			if (textbox.Text != String.Empty && !textbox.Text.ToLower().Equals("none"))
			{
				textbox.ToolTip = textbox.Text;
			}
		}

		/// <summary>
		/// Shuts the native drop-down at once and shows the modal EventTree instead; selectedBox
		/// tells EventTree_OnItemSelected which box gets the result.
		/// </summary>
		private void CbEvents_DropDownOpened(object sender, EventArgs e)
		{
			this.cbEvents.IsDropDownOpen = false;
			this.selectedBox = (ComboBox)sender;
			EventTree events = new EventTree(this.selectedBox.SelectedItem != null ? (FlightSimEvent)this.selectedBox.SelectedItem : null, false, false, false, false, true, true);
			events.OnItemSelected += EventTree_OnItemSelected;
			events.Closed += EventTree_Closed;
			events.Owner = this;
			events.ShowDialog();
		}

		/// <summary>
		/// Right-click selects index 0, the "None" entry; the selection handlers ignore index 0, so
		/// this changes only what the box shows.
		/// </summary>
		private void CbKeyEvt_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.selectedBox = (ComboBox)sender;
			this.selectedBox.SelectedIndex = 0;
		}

		private void EventTree_Closed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Looks for the picked item first among sim events, then among aircraft interface events,
		/// and finally builds a new input event for the IE group; the first match is added once to
		/// selectedBox and selected, which runs that box's selection handler.
		/// </summary>
		private void EventTree_OnItemSelected(EventTreeSelection _args)
		{
			// Is this MSFS?
			foreach (FlightSimEvent evt in FlightSimEventList.Instance.simEvents)
			{
				if (_args.EqualsEvent(evt))
				{
					// Script events take the range of the current axis
					if (Definitions.Instance.IsScript(evt.SimulatorEventName) && this.currentAxis.assignedAxis != null)
					{
						// Convert.ToInt32 rounds to the nearest integer, halves to even; for
						// example, 2.5 becomes 2.
						evt.MinValue = Convert.ToInt32(this.currentAxis.assignedAxis.MinValue);
						evt.MaxValue = Convert.ToInt32(this.currentAxis.assignedAxis.MaxValue);
					}

					// -Make sure this event isn't already in the dropdown box
					if (!this.selectedBox.Items.Contains(evt))
					{
						this.selectedBox.Items.Add(evt);
					}
					this.selectedBox.SelectedItem = evt;
					return;
				}
			}

			// Orphened or IE events (add them)
			foreach (FlightSimEvent evt in AircraftInterfaceList.Instance.simEvents)
			{
				if (_args.EqualsEvent(evt))
				{
					// Make sure this event isn't already in the dropdown box
					if (!this.selectedBox.Items.Contains(evt))
					{
						this.selectedBox.Items.Add(evt);
					}
					this.selectedBox.SelectedItem = evt;
					// Aircraft interface events also drop any virtual key binding.
					this.BClearVirtual_Click(null, null);
					return;
				}
			}

			// Input Events?
			if (_args.group.Equals(Definitions.IE_GROUP) || _args.header.Contains("IE:"))
			{
				// Input events that are not in either list are built on the fly, taking the
				// current axis range when there is one.
				FlightSimEvent new_evt = new FlightSimEvent();
				new_evt.attachedEvent = MainWindow.EVENTS.NO_EVENT;
				new_evt.type = FS_EVENT_TYPE.INPUT_EVENT;
				new_evt.Description = _args.eventId;
				new_evt.SimulatorEventName = _args.eventId;
				if (this.currentAxis.assignedAxis != null)
				{
					new_evt.MinValue = Convert.ToInt32(this.currentAxis.assignedAxis.MinValue);
					new_evt.MaxValue = Convert.ToInt32(this.currentAxis.assignedAxis.MaxValue);
				}
				this.selectedBox.Items.Add(new_evt);
				this.selectedBox.SelectedItem = new_evt;
			}
		}

		/// <summary>
		/// Index 0 is the "None" entry, so picking it leaves currentAxis unchanged.
		/// </summary>
		private void CbActions_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (this.currentAxis != null && this.cbActions.SelectedItem != null && this.cbActions.SelectedIndex > 0)
			{
				// Always make sure control is switched to variable
				this.activeInput = INPUT_TYPE.AXIS_VARIABLE;
				HandleLeds();

				GlobalAxis new_axis = (GlobalAxis)this.cbActions.SelectedItem;

				// A definition without a target clears the assigned axis.
				if (new_axis.assignedAxis == null)
				{
					this.currentAxis.assignedAxis = null;
				}
				else
				{
					// Re-selecting the same variable keeps any edited values.
					if (this.currentAxis.assignedAxis != null && this.currentAxis.assignedAxis.CompareTo(new_axis.assignedAxis) == 0)
					{
						return;
					}
					// If this is a midi event we want the defaults.. There needs to be custom values for NONE etc
					if (this.currentAxis.midiChannel >= 0)
					{
						// MIDI bindings take fresh values built by CloneTo with 0, 63 and 127,
						// matching the MIDI button range set in the timer.
						this.currentAxis.assignedAxis = new_axis.assignedAxis.CloneTo(0, 63, 127);
					}
					// If this is xinput or a joystick we want to clone all the current values.. there needs to be custom values for none etc
					else if (this.currentAxis.assignedAxis != null)
					{
						// Joystick and gamepad bindings keep their tuned values through CloneMerge
						// with the old axis.
						this.currentAxis.assignedAxis = new_axis.assignedAxis.CloneMerge(this.currentAxis.assignedAxis);
					}
					else
					{
						this.currentAxis.assignedAxis = new_axis.assignedAxis.Clone();
					}
					this.currentAxis.Action = this.currentAxis.assignedAxis.Label;
				}

				// Reset boxes
				this.cbEvents.ToolTip = null;
				// Clearing the other target boxes keeps one target per axis; SelectedItem null
				// runs CbEvents_SelectionChanged, whose guard stops it at once.
				this.cbEvents.SelectedItem = null;
				this.cbEvents.Text = "";
				this.BClearVirtual_Click(null, null);
				this.tbScriptVar.Text = null;
				if (this.currentAxis.assignedAxis != null)
				{
					// SetMinMaxPrecision sees the new range and switches between float and int
					// before the boxes are filled.
					SetMinMaxPrecision();
					this.tbAxisMax.Text = this.currentAxis.assignedAxis.MaxValue.ToString(CultureInfo.InvariantCulture) ?? "";
					this.tbAxisMin.Text = this.currentAxis.assignedAxis.MinValue.ToString(CultureInfo.InvariantCulture) ?? "";
				}
			}
		}

		/// <summary>
		/// Builds a FlightSimAxis from the chosen event, the same way CbActions_SelectionChanged
		/// builds one from a variable.
		/// </summary>
		private void CbEvents_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (this.currentAxis != null && this.cbEvents.SelectedItem != null && this.cbEvents.SelectedIndex > 0)
			{
				// Always make sure control is on simconnect event
				this.activeInput = INPUT_TYPE.EVENT_AXIS;
				HandleLeds();

				// Event mode shows the trigger row, whatever event is chosen.
				this.mainGrid.Height = 820;
				this.rowTrigger.Height = new GridLength(90);

				FlightSimEvent sim_evt = (FlightSimEvent)this.cbEvents.SelectedItem;

				// Selecting the already bound event, by sim event name or by input event name,
				// returns early and keeps its values.
				if (this.currentAxis.assignedAxis != null && this.currentAxis.assignedAxis.SimulatorEventName != null)
				{
					if (this.currentAxis.assignedAxis.SimulatorEventName.Equals(sim_evt.SimulatorEventName))
					{
						return;
					}
				}

				if (sim_evt.type == FS_EVENT_TYPE.INPUT_EVENT)
				{
					if (this.currentAxis.assignedAxis != null && this.currentAxis.assignedAxis.MsfsInputEventName != null)
					{
						if (this.currentAxis.assignedAxis.MsfsInputEventName.Equals(sim_evt.SimulatorEventName))
						{
							return;
						}
					}
				}

				// Make an axis out of the event
				FlightSimAxis event_axis = new FlightSimAxis(sim_evt.SimulatorEventName, sim_evt.SimulatorEventName, sim_evt.MinValue, sim_evt.MaxValue,sim_evt.type);

				// If this is a midi event we want the defaults.. There needs to be custom values for NONE etc
				if (this.currentAxis.midiChannel >= 0)
				{
					// As with variables, MIDI bindings get CloneTo defaults and other devices
					// merge in their current values.
					this.currentAxis.assignedAxis = event_axis.CloneTo(0, 63, 127);
				}
				// If this is xinput or a joystick we want to clone all the current values.. there needs to be custom values for none etc
				else
				{
					if(this.currentAxis.assignedAxis != null)
					{
						this.currentAxis.assignedAxis = event_axis.CloneMerge(this.currentAxis.assignedAxis);
					}
					else
					{
						this.currentAxis.assignedAxis = event_axis;
					}
				}
				// The label comes from the new event axis.
				this.currentAxis.Action = event_axis.Label;

				// Reset boxes
				this.cbEvents.ToolTip = event_axis.Label;
				this.cbActions.ToolTip = null;
				this.cbActions.SelectedItem = null;
				this.cbActions.Text = "";
				this.BClearVirtual_Click(null, null);
				this.tbScriptVar.Text = null;
				if (this.currentAxis.assignedAxis != null)
				{
					SetMinMaxPrecision();
					this.tbAxisMax.Text = this.currentAxis.assignedAxis.MaxValue.ToString(CultureInfo.InvariantCulture) ?? "";
					this.tbAxisMin.Text = this.currentAxis.assignedAxis.MinValue.ToString(CultureInfo.InvariantCulture) ?? "";
				}
			}
		}

		/// <summary>
		/// Switches to a virtual key target and opens the modal VKeyAssignAxis on the current
		/// assignedAxis.
		/// </summary>
		private void IVirtualKey_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Set the active control
			this.activeInput = INPUT_TYPE.VIRTUAL_KEY;
			HandleLeds();

			this.mainGrid.Height = 820;
			this.rowTrigger.Height = new GridLength(90);

			// Reset boxes
			this.cbEvents.ToolTip = null;
			this.cbEvents.SelectedItem = null;
			this.cbEvents.Text = "";
			this.cbActions.ToolTip = null;
			this.cbActions.SelectedItem = null;
			this.cbActions.Text = "";
			this.tbScriptVar.Text = null;
			
			// When no virtual event is assigned, the axis is replaced by an empty FlightSimAxis,
			// dropping any variable or event target.
			if(this.currentAxis.assignedAxis.AssignedVirtualEvent.Equals("None"))
			{
				this.currentAxis.assignedAxis = new FlightSimAxis("");
			}
			VKeyAssignAxis vassi = new VKeyAssignAxis(this.currentAxis.assignedAxis);
			vassi.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// Vassi_Closed reads the axis back after the dialog closes.
			vassi.Closed += this.Vassi_Closed;
			vassi.Owner = this;
			vassi.ShowDialog();
		}

		/// <summary>
		/// Refreshes the action name and the virtual key text from the axis that VKeyAssignAxis
		/// edited.
		/// </summary>
		private void Vassi_Closed(object sender, EventArgs e)
		{
			this.currentAxis.Action = this.currentAxis.assignedAxis.Label;
			this.tbVirtualKey.Text = this.currentAxis.assignedAxis.AssignedVirtualEvent;
		}

		/// <summary>
		/// Exactly one LED is lit, the one for activeInput, and NONE lights none.
		/// </summary>
		private void HandleLeds()
		{
			HandleLed(this.iSimVariable, this.activeInput == INPUT_TYPE.AXIS_VARIABLE);
			HandleLed(this.iSimEvent, this.activeInput == INPUT_TYPE.EVENT_AXIS);
			HandleLed(this.iCombo, this.activeInput == INPUT_TYPE.COMBO_BUTTON);
			HandleLed(this.iVirtualKey, this.activeInput == INPUT_TYPE.VIRTUAL_KEY);
			HandleLed(this.iCustomLabel, this.activeInput == INPUT_TYPE.CUSTOM_LABEL);
			HandleLed(this.iScriptVar, this.activeInput == INPUT_TYPE.SCRIPT_VARIABLE);
		}

		/// <summary>
		/// Also used by the other target handlers, with null arguments, to clear the virtual key
		/// part.
		/// </summary>
		private void BClearVirtual_Click(object sender, RoutedEventArgs e)
		{
			if (this.currentAxis != null && this.currentAxis.assignedAxis != null)
			{
				this.currentAxis.assignedAxis.ClearVirtualKey();
				this.currentAxis.assignedAxis.vButton = null;
				this.currentAxis.assignedAxis.vAxis = null;
			}
			this.tbVirtualKey.Text = "None";
		}

		/// <summary>
		/// Only switches mode and layout; the event itself is chosen through cbEvents.
		/// </summary>
		private void iSimEvent_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Set the active control
			this.activeInput = INPUT_TYPE.EVENT_AXIS;
			this.mainGrid.Height = 820;
			this.rowTrigger.Height = new GridLength(90);
			HandleLeds();
			this.cbEvents.Focus();
		}

		/// <summary>
		/// The variable mode has no trigger options, so the trigger row collapses.
		/// </summary>
		private void iSimVariable_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Set the active control
			this.activeInput = INPUT_TYPE.AXIS_VARIABLE;
			this.mainGrid.Height = 730;
			this.rowTrigger.Height = new GridLength(0);
			HandleLeds();
			this.cbActions.Focus();
		}

		private void cbActions_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.selectedBox = (ComboBox)sender;
			this.selectedBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Opening the variable list switches into variable mode first.
		/// </summary>
		private void cbActions_DropDownOpened(object sender, EventArgs e)
		{
			this.iSimVariable_MouseDown(null, null);
		}

		/// <summary>
		/// Toggles isolation: the first press isolates the selected device (not "-"), turns the
		/// button red, and runs the keyboard hook only when "Keyboard" is isolated; the next press
		/// clears isolation, turns it green and selects "-".
		/// </summary>
		private void bLockDevice_Click(object sender, RoutedEventArgs e)
		{
			if (this.isolatedJoystick == null)
			{
				if (this.cbJoysticks.SelectedIndex > 0)
				{
					this.isolatedJoystick = this.cbJoysticks.SelectedItem.ToString();
					this.bLockDevice.Foreground = new SolidColorBrush(Colors.Red);

					if (this.isolatedJoystick.Equals("Keyboard"))
					{
						KeyboardHook.Start();
					}
					else
					{
						KeyboardHook.Stop();
					}
				}
			}
			else
			{
				this.isolatedJoystick = null;
				this.bLockDevice.Foreground = new SolidColorBrush(Colors.Green);
				this.cbJoysticks.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Left click adds the selected device to the ignore list, and right click empties the
		/// list; the colour shows the state.
		/// </summary>
		private void bIgnoreDevice_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Add a device to be ignored by this transaction
			if (e.ChangedButton == MouseButton.Left)
			{
				string device = this.cbJoysticks.SelectedItem.ToString();

				if (!this.ignoredDevices.Contains(device))
				{
					this.ignoredDevices.Add(device);
					this.bIgnoreDevice.Foreground = new SolidColorBrush(Colors.Red);
				}
			}
			// Reset devices list
			if (e.ChangedButton == MouseButton.Right)
			{
				this.ignoredDevices.Clear();
				this.bIgnoreDevice.Foreground = new SolidColorBrush(Colors.Orange);
			}
		}

		/// <summary>
		/// Left click ignores the control shown now and clears it, so the next moving control can
		/// be caught; right click empties the ignore list.
		/// </summary>
		private void bIgnoreJoyControl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Add an action to be ignored by this transaction
			if (e.ChangedButton == MouseButton.Left)
			{
				if (this.tbJoyControl.Text != null && this.currentAxis != null && tbJoyControl.Text.Length > 0)
				{
					if (!this.ignoredAxis.Contains(this.currentAxis.Assigned))
					{
						this.ignoredAxis.Add(this.currentAxis.Assigned);
						this.bIgnoreJoyControl.Foreground = new SolidColorBrush(Colors.Red);
					}
					if (this.currentAxis != null)
					{
						this.currentAxis.Clear();
					}
					this.tbJoyControl.Text = "";
				}
			}
			// Reset devices list
			if (e.ChangedButton == MouseButton.Right)
			{
				this.ignoredAxis.Clear();
				this.bIgnoreJoyControl.Foreground = new SolidColorBrush(Colors.Orange);
			}
		}

		/// <summary>
		/// Adds the device name to cbJoysticks if it is new and selects it, so a device seen only
		/// in the timer gets an entry.
		/// </summary>
		private void SetAssignedBoxes(GlobalAxis refObj)
		{
			if (!this.cbJoysticks.Items.Contains(refObj.AssignedDevice))
			{
				this.cbJoysticks.Items.Add(refObj.AssignedDevice);
			}
			this.cbJoysticks.SelectedItem = refObj.AssignedDevice;
			this.tbJoyControl.Text = refObj.AssignedAxis;
		}

		/// <summary>
		/// Matches a MIDI device id against a display name: names holding "# [" must end in "]"
		/// around an integer; for example, "Keys # [12]" gives index 5 + 3 = 8, Substring(8, 2) =
		/// "12", which matches deviceId 12.
		/// </summary>
		private bool IsMidiEventFromDevice(string deviceString, int deviceId)
		{
			if (deviceString != null)
			{
				if (deviceString.Contains("# ["))
				{
					int openingBracketIndex = deviceString.IndexOf("# [") + 3;
					string deviceIdentifier = deviceString.Substring(openingBracketIndex, deviceString.Length - openingBracketIndex - 1);
					int deviceIDfull = int.Parse(deviceIdentifier);

					if (deviceId == deviceIDfull)
					{
						return true;
					}
				}
				else if (deviceString.Equals("Mouse"))
				{
					// "Mouse" matches only deviceId -9999, and "WebAPI" matches any id of 0 or
					// more; other names match nothing.
					if (deviceId == -9999)
					{
						return true;
					}
				}
				else if (deviceString.Equals("WebAPI"))
				{
					if (deviceId >= 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Clears the bound control; the target and range stay.
		/// </summary>
		private void BClearJoyControl_Click(object sender, RoutedEventArgs e)
		{
			this.currentAxis.Clear();
			this.tbJoyControl.Text = "";
		}

		/// <summary>
		/// Unlocking is one-way for this dialog, and the button disappears.
		/// </summary>
		private void bControlLock_Click(object sender, RoutedEventArgs e)
		{
			this.bControlLock.Visibility = Visibility.Collapsed;
			this.controlLock = false;
		}

		// Custom labels
		private void ICustomLabel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Custom label mode also makes KeyboardHook_OnKeyAction ignore keys while the label is
			// typed.
			this.activeInput = INPUT_TYPE.CUSTOM_LABEL;
			HandleLeds();
			this.tbLabel.Focus();
		}

		/// <summary>
		/// A non-empty text becomes the label, and empty text sets it to null.
		/// </summary>
		private void TbLabel_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.currentAxis == null)
			{
				this.currentAxis = new GlobalAxis(null, "", Guid.Empty, "", -1, -1, -1, null, 1, null);
			}
			if (tbLabel.Text != null && tbLabel.Text.Length > 0)
			{
				this.currentAxis.Label = tbLabel.Text;
				return;
			}
			if (tbLabel.Text != null && tbLabel.Text.Length > 0)
			{
				this.currentAxis.Label = tbLabel.Text;
				return;
			}
			this.currentAxis.Label = null;
		}

		private void BClearLabel_Click(object sender, RoutedEventArgs e)
		{
			this.tbLabel.Text = "";
			this.currentAxis.Label = null;
		}

		/// <summary>
		/// Value boxes start read-only; double-click opens them, and Return or losing focus closes
		/// them again.
		/// </summary>
		private void tbValue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			((TextBox)sender).IsReadOnly = false;
		}

		private void tbValue_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				((TextBox)sender).IsReadOnly = true;
				this.cbActions.Focus();
			}
		}

		private void tbValue_LostFocus(object sender, RoutedEventArgs e)
		{
			((TextBox)sender).IsReadOnly = true;
		}

		/// <summary>
		/// Characters that do not match Definitions.intRegex are marked handled, so they never
		/// reach the box.
		/// </summary>
		private void tbValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			e.Handled = !Definitions.intRegex.IsMatch(e.Text);
		}

		/// <summary>
		/// Only refreshes the warning colours; if that throws, the box is emptied.
		/// </summary>
		private void tbAxisMin_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (this.currentAxis == null || this.currentAxis.assignedAxis == null)
				{
					return;
				}

				UpdateMinMax();
			}
			catch
			{
				((TextBox)sender).Text = "";
			}
		}

		private void tbAxisMax_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (this.currentAxis == null || this.currentAxis.assignedAxis == null)
				{
					return;
				}
				UpdateMinMax();
			}
			catch
			{
				((TextBox)sender).Text = "";
			}
		}

		/// <summary>
		/// Script mode clears the virtual key and both selection boxes, whose handlers return at
		/// once for a null item.
		/// </summary>
		private void iScriptvar_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Set the active control
			this.activeInput = INPUT_TYPE.SCRIPT_VARIABLE;
			this.mainGrid.Height = 730;
			this.rowTrigger.Height = new GridLength(0);
			HandleLeds();
			this.tbScriptVar.Focus();
			this.BClearVirtual_Click(null, null);
			this.cbActions.SelectedItem = null;
			this.cbEvents.SelectedItem = null;
		}

		private void VarTree_Closed(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Strips "(", ")" and "&gt;" from the picked id; the resulting text change then builds the
		/// axis.
		/// </summary>
		private void VarTree_OnItemSelected(EventTreeSelection _args)
		{
			this.tbScriptVar.Text = _args.eventId.Replace("(", "").Replace(")", "").Replace(">", "");
		}

		/// <summary>
		/// A new non-empty name, different from the current ScriptVariableName, replaces
		/// assignedAxis with a new FlightSimAxis built from it; emptying the box leaves the axis as
		/// it is.
		/// </summary>
		private void tbScriptVar_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (this.currentAxis != null && this.tbScriptVar.Text != null && !this.tbScriptVar.Text.Equals(String.Empty))
			{
				if(this.currentAxis.assignedAxis == null || !this.tbScriptVar.Text.Equals(this.currentAxis.assignedAxis.ScriptVariableName))
				{
					// The same characters as in VarTree_OnItemSelected are removed, and "·"
					// becomes a space.
					this.currentAxis.assignedAxis = new FlightSimAxis(this.tbScriptVar.Text.Replace("(", "").Replace(")", "").Replace(">", "").Replace("·", " "));

					this.currentAxis.Action = this.currentAxis.assignedAxis.Label;
					this.cbActions.ToolTip = null;
					this.cbActions.SelectedItem = null;
					this.cbActions.Text = "";
					this.cbEvents.ToolTip = null;
					this.cbEvents.SelectedItem = null;
					this.cbEvents.Text = "";
					if (this.currentAxis.assignedAxis != null)
					{
						SetMinMaxPrecision();
						this.tbAxisMax.Text = this.currentAxis.assignedAxis.MaxValue.ToString(CultureInfo.InvariantCulture) ?? "";
						this.tbAxisMin.Text = this.currentAxis.assignedAxis.MinValue.ToString(CultureInfo.InvariantCulture) ?? "";
					}
				}
			}
		}

		/// <summary>
		/// Clicking the box switches to script mode, as the select button does.
		/// </summary>
		private void tbScriptVar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.iScriptvar_MouseDown(null, null);
		}

		private void bClearScriptVar_Click(object sender, MouseButtonEventArgs e)
		{
			this.tbScriptVar.Text = null;
		}

		/// <summary>
		/// Switches to script mode, then shows the modal VariableTree whose selection fills
		/// tbScriptVar.
		/// </summary>
		private void bSelectScriptVar_Click(object sender, RoutedEventArgs e)
		{
			this.iScriptvar_MouseDown(null, null);
			VariableTree vars = new VariableTree(true, true, false, true, true, true, true, false);
			vars.OnItemSelected += VarTree_OnItemSelected;
			vars.Closed += VarTree_Closed;
			vars.Owner = this;
			vars.ShowDialog();
		}

		private void tbScriptVar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.iScriptvar_MouseDown(null, null);
		}


		/// <summary>
		/// Steps a percentage box between 0 and 100 in whole units; the text must be an integer
		/// with an optional "%".
		/// </summary>
		private void tbPercenage_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			int val = Int32.Parse(((TextBox)sender).Text.Replace("%", ""));
			if (e.Delta > 0)
			{
				if (val < 100)
				{
					val += 1;
				}
			}
			else
			{
				if (val > 0)
				{
					val -= 1;
				}
			}
			((TextBox)sender).Text = val.ToString() + "%";
		}

		/// <summary>
		/// Updates the axis at once and shows the response box only while the curve is on.
		/// </summary>
		private void cbCurveToggle_Click(object sender, RoutedEventArgs e)
		{
			if (this.cbCurveToggle.IsChecked.Value)
			{
				this.currentAxis.assignedAxis.curve = true;
				this.tbResponse.Text = this.currentAxis.assignedAxis.Response.ToString() ?? "";
				this.lbSmooth.Visibility = Visibility.Visible;
				this.tbResponse.Visibility = Visibility.Visible;
			}
			else
			{
				this.currentAxis.assignedAxis.curve = false;
				this.lbSmooth.Visibility = Visibility.Hidden;
				this.tbResponse.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Layer 0 is shown as a grey "Default" marker, and other layers use the colours and index
		/// from ControlLayerList.
		/// </summary>
		public void LayerChange()
		{
			if (this.currentAxis != null)
			{
				if (this.currentAxis.ControlLayer == 0)
				{
					this.reLayer.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3d3d3d"));
					this.reLayer.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3d3d3d"));
					this.lbLayer.Foreground = Brushes.AntiqueWhite;
					this.lbLayer.Content = "Default";
				}
				else
				{
					this.reLayer.Stroke = ControlLayerList.ControlLayers[this.currentAxis.ControlLayer].border;
					this.reLayer.Fill = ControlLayerList.ControlLayers[this.currentAxis.ControlLayer].border;
					this.lbLayer.Foreground = ControlLayerList.ControlLayers[this.currentAxis.ControlLayer].foreground;
					this.lbLayer.Content = ControlLayerList.ControlLayers[this.currentAxis.ControlLayer].index.ToString();
				}
			}
		}

		/// <summary>
		/// Each click moves to the next layer and wraps at the list count; with 4 layers, 3 goes to
		/// 0.
		/// </summary>
		private void reLayer_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (this.currentAxis != null)
			{
				this.currentAxis.ControlLayer++;
				if (this.currentAxis.ControlLayer >= ControlLayerList.ControlLayers.Count)
				{
					this.currentAxis.ControlLayer = 0;
				}
				LayerChange();
			}
		}

		/// <summary>
		/// A range of 2.0 or less is treated as fractional; for example, -1 to 1 sets float output
		/// and overrides the box precision, while 0 to 16383 sets int.
		/// </summary>
		private void SetMinMaxPrecision()
		{
			if (Math.Abs(this.currentAxis.assignedAxis.MaxValue - this.currentAxis.assignedAxis.MinValue) <= 2.0)
			{
				this.tbAxisMax.OverridePrecision = true;
				this.tbAxisMin.OverridePrecision = true;
				this.rbFloat.IsChecked = true;
			}
			else
			{
				this.tbAxisMax.OverridePrecision = false;
				this.tbAxisMin.OverridePrecision = false;
				this.rbInt.IsChecked = true;
			}
		}
	}
}
