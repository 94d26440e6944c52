/*
 * Implements a WPF script editor window. The rich text box rtbEdition holds the editable source;
 * in RPN scripts spaces are shown as the middle dot "·", and text starting with "(WSH:" is kept as
 * plain Windows Script Host code. Compile turns the editor text into the compiled text box
 * tbScript. A 150 ms DispatcherTimer drives the shared state: key-ups and insertions set
 * activeInput, so the next tick runs FormatEditor to mark unbalanced brackets. Every sixth tick
 * compiles and validates the code and switches the LEDs. Every other tick copies debug text from
 * InternalClipboard into the debug window. Save, update and delete go through Definitions.Instance
 * and rebuild the script tree, and window size, fonts and the debug flag are restored on Loaded
 * and saved on Closing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using TormeLia.Properties;
using TormeLia.Scripting;

namespace TormeLia.Scripting
{
	public partial class EditScripts : Window
	{
		/// <summary>
		/// Minimum page width given to every FlowDocument built here, so lines are wrapped only
		/// beyond this width and not by a narrower window.
		/// </summary>
		private static int PAGEWIDTH = 1300;

		// Remember last editor caret pos
		private int rtbScriptCaret = 0;

		private Definitions profile = Definitions.Instance;
		/// <summary>
		/// Script loaded from the tree or last saved or updated; null means the editor holds an
		/// unsaved script, which makes Ctrl+S save instead of update.
		/// </summary>
		private Script currentScript;
		private Script newScr;
		/// <summary>
		/// The three modeless picker windows are created on first use, reused while open and set
		/// back to null by their Closed handlers.
		/// </summary>
		private RpnOpsTree rpnOpsTree;
		private AaoCmdTree aaoCmdTree;
		private BVarMapTree bVarMapTree;
		/// <summary>
		/// Null means no filtering; otherwise it holds either the raw regex pattern (with _regex
		/// set) or the lowercased search text.
		/// </summary>
		private string filter = null;
		private Regex _regex;
		private DispatcherTimer updateTimer = null;
		/// <summary>
		/// Set by key-ups and insertions, cleared by the timer tick that reformats the editor.
		/// </summary>
		private bool activeInput = false;
		private RPNValidator rpnValid = null;
		/// <summary>
		/// Counts timer ticks; validation runs when it passes 5, i.e. on every sixth tick, about
		/// every 900 ms.
		/// </summary>
		private int rpnEvalCounter = 0;
		/// <summary>
		/// All four stacks hold character offsets into the editor's plain text and are rebuilt from
		/// scratch on every FormatEditor run.
		/// </summary>
		private Stack<int> bracesStack = new Stack<int>();   // for matching Braces
		private Stack<int> bracketStack = new Stack<int>(); // for matching brackets
		private Stack<int> parentheStack = new Stack<int>(); // for matching parentheses
		private Stack<int> redStack = new Stack<int>();      // for marking unbalanced positions

		/// <summary>
		/// Result of the last FormatEditor run; read by the timer to decide between the green and
		/// the red LED.
		/// </summary>
		private bool bracketsUnbalanced = false;
		private bool useDebugWindow = false;
		private DebugWindow myDebugWindow = null;
		/// <summary>
		/// Flips on each tick, so the debug clipboard is polled every other tick, about every 300
		/// ms.
		/// </summary>
		private bool debugOutput = false;
		private EventTree eventTree = null;
		/// <summary>
		/// True when the editor holds WSH code with real spaces; Compile switches it from the
		/// "(WSH:" prefix and paste sets it for pasted WSH text.
		/// </summary>
		private bool isWshScript = false;
		/// <summary>
		/// True while Ctrl is held. Set in Window_PreviewKeyDown and cleared on Ctrl key-up or
		/// focus loss, it gates Ctrl+S, Ctrl+Q, Ctrl+C in tbScript and Ctrl+wheel zoom.
		/// </summary>
		private bool ctrlArmed = false;
		/// <summary>
		/// Set by Ctrl+Q; the next copy or cut puts RTF on the clipboard instead of plain text.
		/// </summary>
		private bool copyWithFormat = false;

		/// <summary>
		/// Messages collected by the validators during one validation pass and joined into the red
		/// LED tooltip.
		/// </summary>
		private List<string> errList = new List<string>();
		WindowsScriptValidate winScriptValidate = null;

		/// <summary>
		/// The test button is hidden when enableTestButton is false, and the BVar map button is
		/// disabled when there are no mapping profiles to pick from.
		/// </summary>
		public EditScripts(bool enableTestButton)
		{
			InitializeComponent();
			this.Topmost = Definitions.Instance.BringToFront;
			this.Loaded += EditScripts_Loaded;
			this.Closing += EditScripts_Closing;
			if (!enableTestButton)
			{
				this.bTestScript.Visibility = Visibility.Hidden;
			}
			rpnValid = new RPNValidator();
			winScriptValidate = new WindowsScriptValidate();
			if (profile.bvarMappingsDB == null || profile.bvarMappingsDB.mappingProfiles == null || profile.bvarMappingsDB.mappingProfiles.Count == 0)
			{
				this.bInsertBVarMap.IsEnabled = false;
			}
		}

		private void EditScripts_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Stops the timer first so no later tick works on the closing window; updateTimer is
			// created in the Loaded handler.
			updateTimer.Stop();
			if (this.myDebugWindow != null)
			{
				this.myDebugWindow.Close();
				this.myDebugWindow = null;
			}
			// A failure while storing settings is swallowed so the window still closes.
			try
			{
				Settings.Default.EditScriptsUseDebugWindow = this.useDebugWindow;
				Settings.Default.EditScriptsWindowLocationLeft = this.Left;
				Settings.Default.EditScriptsWindowLocationTop = this.Top;
				Settings.Default.EditScriptsWindowWidth = this.Width;
				Settings.Default.EditScriptsWindowHeight = this.Height;
				Settings.Default.ScriptsEditorFont = this.cbFontFamily.Text;
				Settings.Default.ScriptsEditorFontSize = this.rtbEdition.FontSize;
				Settings.Default.CompiledCodeFontSize = this.tbScript.FontSize;
				Settings.Default.Save();
			}
			catch
			{
				// ignore
			}
		}

		/// <summary>
		/// Restores the saved layout. If reading the settings throws, the window is centered on its
		/// owner, and any value still 0 leaves the XAML default in place.
		/// </summary>
		private void EditScripts_Loaded(object sender, RoutedEventArgs e)
		{
			string fontName = null;
			double fontSize = 0;
			double editorFontSize = 0;
			double w = 0;
			double h = 0;
			try
			{
				this.WindowStartupLocation = WindowStartupLocation.Manual;
				this.Left = Settings.Default.EditScriptsWindowLocationLeft;
				this.Top = Settings.Default.EditScriptsWindowLocationTop;
				this.useDebugWindow = Settings.Default.EditScriptsUseDebugWindow;
				w = Settings.Default.EditScriptsWindowWidth;
				h = Settings.Default.EditScriptsWindowHeight;
				fontName = Settings.Default.ScriptsEditorFont;
				fontSize = Settings.Default.ScriptsEditorFontSize;
				editorFontSize = Settings.Default.CompiledCodeFontSize;
			}
			catch
			{
				this.WindowStartupLocation = WindowStartupLocation.CenterOwner; 
			}

			// Starts the editor with one paragraph holding an empty Run at the fixed minimum page
			// width.
			FlowDocument mcFlowDoc = new FlowDocument();
			mcFlowDoc.MinPageWidth = PAGEWIDTH;
			Run run = new Run("");
			Paragraph para = new Paragraph();
			para.Inlines.Add(run);
			mcFlowDoc.Blocks.Add(para);
			rtbEdition.Document = mcFlowDoc;
			this.cbDebug.IsChecked = useDebugWindow;
			PopulateTreeView();
			cbFontFamily.Items.Add("Courier New");
			cbFontFamily.Items.Add("Lucida Console");
			cbFontFamily.SelectedIndex = 0;
			// A saved font is applied only if it is one of the two listed; otherwise Courier New
			// from index 0 stays selected, and cbFontFamily_SelectionChanged applies it.
			if (fontName != null && cbFontFamily.Items.Contains(fontName))
			{
				cbFontFamily.Text = fontName;
			}
			// Non-positive sizes, including the zeros left by a failed settings read, keep the
			// current sizes.
			if (fontSize > 0)
			{
				this.rtbEdition.FontSize = fontSize;
			}
			if (editorFontSize > 0)
			{
				this.tbScript.FontSize = editorFontSize;
			}
			if (w > 0)
			{
				this.Width = w;
			}
			if (h > 0)
			{
				this.Height = h;
			}
			tbFontSize.Text = this.rtbEdition.FontSize.ToString();
			// Stays disabled until a script has been loaded or saved, because it inserts the
			// current script's id.
			bInsertScriptVar.IsEnabled = false;

			// Started last, after the document and controls are set up, because every tick reads
			// them.
			updateTimer = new DispatcherTimer();
			updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
			updateTimer.Tick += updateTimer_Tick;
			updateTimer.Start();
		}

		/// <summary>
		/// The attribute lets the catch blocks in this .NET Framework handler also receive
		/// corrupted-state exceptions; the outer catch swallows every failure so the timer keeps
		/// running.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void updateTimer_Tick(object sender, System.EventArgs e)
		{
			try
			{
				debugOutput = !debugOutput;
				if (debugOutput && this.myDebugWindow != null)
				{
					try
					{
						// Only text with the six-character prefix "RPNDBG" is shown, with the
						// prefix cut off; anything else on the internal clipboard is ignored.
						String txt = InternalClipboard.GetText();
						if (txt.StartsWith("RPNDBG"))
						{
							this.myDebugWindow.SetText(txt.Substring(6));
						}
					}
					catch
					{
						// ignored
					}
				}

				if (activeInput)
				{
					try
					{
						// The flag is cleared before formatting, and stopping and restarting the
						// timer around FormatEditor starts a new interval once formatting is done.
						activeInput = false;
						updateTimer.Stop();
						FormatEditor();
						updateTimer.Start();
					}
					catch
					{
						// The flag is cleared on failure too, so a failing format is not retried
						// on every tick until new input arrives.
						activeInput = false;
						updateTimer.Stop();
						updateTimer.Start();
					}
				}

				rpnEvalCounter++;
				if (rpnEvalCounter > 5)
				{
					// start rpn evaluation
					Compile();
					rpnEvalCounter = 0;
					// Empty compiled output turns both LEDs off and skips validation.
					if (tbScript.Text == null || tbScript.Text.Trim().Length == 0)
					{
						this.HandleLed(this.iOK, false);
						this.HandleRedLed(this.iNOK, false);
						return;
					}
					errList.Clear();
					bool rpnOk = true;
					// Dots go back to spaces before validating, so validators see the stored form
					// of the script.
					string txt = this.tbScript.Text.Replace("·", " ");
					if (!txt.StartsWith("(WSH:"))
					{
						// RPN code is validated row by row. Because && short-circuits, rows after
						// the first invalid one are not checked, so errList holds errors only up
						// to that row.
						string[] rows = new string[1];
						if (txt.Contains("\n"))
						{
							rows = txt.Split('\n');
						}
						else
						{
							rows[0] = txt.Replace("\n", " ");
						}
						foreach (string row in rows)
						{
							rpnOk = rpnOk && this.rpnValid.IsRpnValid(row, this.errList);
						}
					}
					else
					{
						// The WSH header ends at the parenthesis that closes the opening one. For
						// "(WSH:jscript|AaoEntry)\n..." bracePos is 21, the header is
						// "jscript|AaoEntry", attrs[0] is the language, and the body starts at
						// index 23, after the ')' and one more character. Without a closing
						// parenthesis bracePos is -1, Substring throws, and the outer catch leaves
						// the LEDs as they were.
						int bracePos = GetClosingBracketPos(txt);
						string header = txt.Substring(5, bracePos - 5);
						string[] attrs = header.Split('|');
						rpnOk = this.winScriptValidate.ValidateScript(attrs[0], txt.Substring(bracePos + 2), this.errList);
					}


					// Green needs both balanced brackets from the last FormatEditor run and a
					// passing validator.
					if (!bracketsUnbalanced && rpnOk)
					{
						this.HandleLed(iOK, true);
						this.HandleRedLed(this.iNOK, false);
						this.iNOK.ToolTip = null;
					}
					else
					{
						this.HandleLed(this.iOK, false);
						this.HandleRedLed(this.iNOK, true);
						// Tooltip priority: validator messages joined by newlines without a
						// trailing one, else "brackets unbalanced", else none.
						string txtStr = "";
						foreach (string errstr in errList)
						{
							txtStr += errstr + "\n";
						}
						if (txtStr.Length > 0)
						{
							this.iNOK.ToolTip = txtStr.Substring(0, txtStr.Length - 1);
						}
						else if (bracketsUnbalanced)
						{
							this.iNOK.ToolTip = "brackets unbalanced";
						}
						else
						{
							this.iNOK.ToolTip = null;
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Returns the index of the ')' that brings the nesting depth back to zero, or -1 if that
		/// never happens. For "(a(b))x" the depth goes 1, 2, 1, 0, so the result is 5.
		/// </summary>
		private int GetClosingBracketPos(string commandString)
		{
			int bracketCount = 0;
			int idx = 0;
			foreach (char tmpCh in commandString)
			{
				if (tmpCh == '(')
				{
					bracketCount++;
				}
				if (tmpCh == ')')
				{
					bracketCount--;
					if (bracketCount == 0)
						return idx;
				}

				idx++;
			}
			return -1;
		}

		/// <summary>
		/// Refuses to save an empty name or empty code. AddNewScript returning false means a script
		/// with the same id already exists.
		/// </summary>
		private void BSave_Click(object sender, RoutedEventArgs e)
		{
			if (tbScriptname.Text == null || tbScriptname.Text.Length == 0 || tbScript.Text == null || tbScript.Text.Length == 0)
			{
				TimedMessageBox.Show(this, "Script name or code empty - not saved", 2.0);
				return;
			}

			// Let's see if the new script name already exists - or maybe the code contains a usage of the new script name?
			Script lastScr = new Script();
			lastScr.label = tbScriptname.Text;
			lastScr.group = cbScriptgroup.Text;
			if (tbScript.Text.Contains("(>K:" + lastScr.scriptId + ")"))
			{
				if (!cbRepeat.IsChecked.Value)
				{
					TimedMessageBox.Show(this, "Warning, a script should not call itself, this can cause an endless loop!", 2.0);
				}
			}
			newScr = new Script();
			newScr.label = tbScriptname.Text;
			newScr.group = cbScriptgroup.Text;
			// Stored code has dots turned back into spaces, while edition keeps the formatted
			// editor content as XAML.
			newScr.script = tbScript.Text.Replace("·"," ");
			newScr.edition = SerializeEdition();
			newScr.repeat = cbRepeat.IsChecked.Value;
			if (Definitions.Instance.AddNewScript(newScr, false, false))
			{
				// After a successful save the new script becomes current, so the next Ctrl+S
				// updates it. The tree is rebuilt when the confirmation box closes, and the
				// temporary database is written after the modal box returns.
				this.currentScript = this.newScr;
				this.bInsertScriptVar.IsEnabled = true;
				TimedMessageBox tmb = new TimedMessageBox("Script saved", 0.5);
				tmb.Closed += Tmb_Closed;
				tmb.Owner = this;
				tmb.ShowDialog();
				profile.WriteTempScriptsDatabase();
				this.bUpdate.IsEnabled = true;
			}
			else
			{
				TimedMessageBox.Show(this, "Duplicate script name, please choose another one!", 2.0);
			}
		}

		private void Tmb_Closed(object sender, EventArgs e)
		{
			this.PopulateTreeView();
		}

		private void BClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// In RPN mode every space in the compiled view is shown as a dot. Double spaces are
		/// replaced first, so "1  (&gt;K:X)" becomes "1·(&gt;K:X)". Setting Text raises this
		/// handler again, but the second pass finds nothing to replace. In WSH mode dots are turned
		/// back into spaces.
		/// </summary>
		private void TbScript_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (this.isWshScript)
				{
					this.tbScript.Text = this.tbScript.Text.Replace("·", " ");
				}
				else
				{
					this.tbScript.Text = this.tbScript.Text.Replace("  ", "·").Replace(" ", "·").Replace(") (", ")·(");
				}
			}
			catch { }
		}

		/// <summary>
		/// Only works on a loaded script. The update is keyed by the old scriptId, and a changed id
		/// (rename) must be confirmed first, because other scripts referring to the old id are not
		/// updated.
		/// </summary>
		private void BUpdate_Click(object sender, RoutedEventArgs e)
		{
			if (this.currentScript == null)
				return;
			if (tbScriptname.Text == null || tbScriptname.Text.Length == 0 || tbScript.Text == null || tbScript.Text.Length == 0)
				return;

			// let's see if the new script name already exists - or maybe the code contains a call to the new script name?
			Script lastScr = new Script();
			lastScr.label = tbScriptname.Text;
			lastScr.group = cbScriptgroup.Text;
			if (tbScript.Text.Contains("(>K:" + lastScr.scriptId + ")"))
			{
				if (!cbRepeat.IsChecked.Value)
				{
					TimedMessageBox.Show(this, "Warning, a script should not call itself, this can cause an endless loop!", 2.0);
				}
			}
			newScr = new Script();
			newScr.label = tbScriptname.Text;
			newScr.group = cbScriptgroup.Text;
			newScr.script = tbScript.Text.Replace("·", " ");
			newScr.edition = SerializeEdition();
			newScr.repeat = cbRepeat.IsChecked.Value;
			if ((this.currentScript != null && !this.currentScript.scriptId.Equals(newScr.scriptId)) &&
				AaoMessageBox.Show(this, "Do you really want to rename the script?\nThis will invalidate all external references to this script.",
					"Update Script", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
			{
				return;
			}
			// Update script in memory
			Definitions.Instance.UpdateScript(this.currentScript.scriptId, newScr, false);
			this.currentScript = this.newScr;
			this.bInsertScriptVar.IsEnabled = true;
			TimedMessageBox tmb = new TimedMessageBox("Script updated", 0.5);
			tmb.Closed += Tmb_Closed;
			tmb.Owner = this;
			tmb.ShowDialog();
			profile.WriteTempScriptsDatabase();
		}

		/// <summary>
		/// Deletes only after confirmation, then removes the script's node from whichever group
		/// holds it and resets the editor to an empty script in the first group.
		/// </summary>
		private void BDelete_Click(object sender, RoutedEventArgs e)
		{
			if (tbScriptname.Text != null && tbScriptname.Text.Length > 0 && this.currentScript != null &&
				AaoMessageBox.Show(this, "Do you really want to delete <" + this.currentScript.scriptId + ">?", "AxisAndOhs", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				Definitions.Instance.DeleteScript(this.currentScript.scriptId, false);
				foreach (TreeViewItem node in this.tvEvents.Items)
				{
					foreach (TreeViewItem event1 in node.Items)
					{
						if (event1.Tag.Equals(this.currentScript))
						{
							// The inner loop breaks right after removing, because continuing to
							// enumerate node.Items after changing it would throw; the outer loop
							// over groups is not changed.
							node.Items.Remove(event1);
							break;
						}
					}
				}
				this.currentScript = null;
				this.bUpdate.IsEnabled = false;
				this.tbScript.Text = "";
				this.rtbEdition.Document.Blocks.Clear();
				this.cbScriptgroup.SelectedIndex = 0;
				this.tbScriptname.Text = "";
			}
		}

		private void BInsertVar_Click(object sender, RoutedEventArgs e)
		{
			// Modal picker; its selection is handled by VarTree_OnItemSelected and closing it
			// returns focus to the editor.
			VariableTree varTreeDlg= new VariableTree(true, true, true, true, true, false, false, true);
			varTreeDlg.OnItemSelected += new VariableTree.ItemSelected(VarTree_OnItemSelected);
			varTreeDlg.Closed += new EventHandler(VarTree_Closed);
			varTreeDlg.Owner = this;
			varTreeDlg.ShowDialog();
		}

		private void VarTree_Closed(object sender, EventArgs e)
		{
			this.rtbEdition.Focus();
		}

		/// <summary>
		/// Any ", string" part and everything after it is cut down to ", String". For example
		/// "(X:NAME, string extra)" becomes "(X:NAME, String)", and the closing parenthesis is
		/// added back only when the id starts with "(".
		/// </summary>
		private void VarTree_OnItemSelected(EventTreeSelection _args)
		{
			// Check if "multiline" as second parameter
			int pos = _args.eventId.ToLower().IndexOf(", string");
			if (pos > 0)
			{
				if (_args.eventId.StartsWith("("))
				{
					_args.eventId = _args.eventId.Substring(0, pos) + ", String)";
				}
				else
				{
					_args.eventId = _args.eventId.Substring(0, pos) + ", String";
				}
			}

			// special handling for HTML/XML stuff
			if (_args.group.StartsWith("HTML") || _args.group.StartsWith("XML"))
			{
				// "Tag" items fill a placeholder instead of inserting text. For "Tag ID 'x'" every
				// "#ID#" in the editor is replaced by x, the third word without its first and last
				// character. The whole editor is rewritten as plain text, which drops formatting.
				if (_args.eventId.StartsWith("Tag"))
				{
					string[] args = _args.eventId.Split(' ');
					string tag = "#" + args[1] + "#";
					string val = args[2].Substring(1, args[2].Length - 2);
					string txt = new TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text;
					txt = txt.Replace(tag, val);
					new TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text = txt;
					activeInput = true;
				}
				else
				{
					// Other HTML/XML items are inserted as an H reference; the RPN form writes the
					// value 1 to it.
					if (this.isWshScript)
					{
						InsertIntoScriptbox("(H:" + _args.eventId.Trim() + ")");
					}
					else
					{
						InsertIntoScriptbox("1 (>H:" + _args.eventId.Trim() + ")");
					}
				}
				return;
			}
			// Ids already wrapped in parentheses are inserted as they are; bare names are wrapped.
			if (_args.eventId.StartsWith("("))
			{
				// a "real" variable...
				InsertIntoScriptbox(_args.eventId.Trim());
			}
			else
			{
				InsertIntoScriptbox("(" + _args.eventId.Trim() + ")");
			}
		}

		private void BInsertEvt_Click(object sender, RoutedEventArgs e)
		{
			// Only one event tree exists at a time; a second click brings the open one into view.
			if (eventTree == null)
			{
				eventTree = new EventTree(null, true, false, false, false, false, true);
				eventTree.OnItemSelected += new EventTree.ItemSelected(EventTree_OnItemSelected);
				eventTree.Closed += EventTree_Closed;
				eventTree.Owner = this;
				eventTree.Show();
			}
			else
			{
				eventTree.BringIntoView();
			}
		}

		private void EventTree_Closed(object sender, EventArgs e)
		{
			eventTree = null;
			this.rtbEdition.Focus();
		}

		private void EventTree_OnItemSelected(EventTreeSelection _args)
		{
			// process selected event
			if (_args.group.StartsWith("KEY"))
			{
				if (this.isWshScript)
				{
					InsertIntoScriptbox("(K:" + _args.eventId + ", Keyevent)");
				}
				else
				{
					InsertIntoScriptbox("(>K:" + _args.eventId + ", Keyevent)");
				}
			}
			else if (_args.group.StartsWith("HTML") || _args.group.StartsWith("XML"))
			{
				if (_args.eventId.StartsWith("Tag"))
				{
					string[] args = _args.eventId.Split(' ');
					string tag = "#" + args[1] + "#";
					string val = args[2].Substring(1, args[2].Length - 2);
					string txt = new TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text;
					txt = txt.Replace(tag, val);
					new TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text = txt;
				}
				else
				{
					if (this.isWshScript)
					{
						InsertIntoScriptbox("(H:" + _args.eventId + ")");
					}
					else
					{
						InsertIntoScriptbox("1 (>H:" + _args.eventId + ")");
					}
				}
			}
			else if (_args.group.StartsWith("PMDG Mouse"))
			{
				InsertIntoScriptbox(_args.eventId.Trim());
			}
			else if (_args.group.StartsWith("!BVAR!"))
			{
				if (this.isWshScript)
				{
					InsertIntoScriptbox("(B:" + _args.eventId.Trim() + ")");
				}
				else
				{
					InsertIntoScriptbox("1 (>B:" + _args.eventId.Trim() + ")");
				}
			}
			else if (_args.header.StartsWith("!CMD!"))
			{
				if (this.isWshScript)
				{
					InsertIntoScriptbox("(CMD:" + _args.eventId.Trim() + ")");
				}
				else
				{
					InsertIntoScriptbox("1 (>CMD:" + _args.eventId.Trim() + ")");
				}
			}
			else if (_args.header.Contains("IE:"))
			{
				if (this.isWshScript)
				{
					InsertIntoScriptbox("(IE:" + _args.eventId + ")");
				}
				else
				{
					InsertIntoScriptbox("1 (>IE:" + _args.eventId + ")");
				}
			}
			else
			{
				if (this.isWshScript)
				{
					InsertIntoScriptbox("(K:" + _args.eventId + ").exec(1);");
				}
				else
				{
					InsertIntoScriptbox("1 (>K:" + _args.eventId + ")");
				}
			}
		}

		private void BAddGroup_Click(object sender, RoutedEventArgs e)
		{
			// Modal group editor; the tree and group list are rebuilt when it closes.
			ScriptGroups grdlg = new ScriptGroups();
			grdlg.Closed += Grdlg_Closed;
			grdlg.Owner = this;
			grdlg.ShowDialog();
		}

		private void Grdlg_Closed(object sender, EventArgs e)
		{
			this.PopulateTreeView();
		}

		/// <summary>
		/// Rebuilds the group combo box and the tree from the profile. A script is listed if its id
		/// or its code passes the filter. Groups left empty are hidden only while a filter is
		/// active, and filtered entries are drawn light blue. The current script is selected again
		/// if it is still listed.
		/// </summary>
		private void PopulateTreeView()
		{
			TreeViewItem ps = null;
			this.tvEvents.Items.Clear();
			this.cbScriptgroup.Items.Clear();

			foreach (string group in profile.AllScriptGroups)
			{
				this.cbScriptgroup.Items.Add(group);
				TreeViewItem node = new TreeViewItem();
				node.Header = group;
				node.Foreground = this.filter == null ? Brushes.AntiqueWhite : Brushes.LightBlue;
				List<Script> scripts = profile.GetScriptsInGroup(group);
				foreach (Script script in scripts)
				{
					// testfilter?
					if (!this.applyFilter(script.scriptId) && !this.applyFilter(script.script))
					{
						continue;
					}
					TreeViewItem event1 = new TreeViewItem();
					event1.Header = script.label;
					event1.Tag = script;
					event1.Foreground = this.filter == null ? Brushes.AntiqueWhite : Brushes.LightBlue;
					node.Items.Add(event1);
					if (this.currentScript != null && this.currentScript.scriptId.Equals(script.scriptId))
					{
						ps = event1;
					}
				}
				if (this.filter == null || (node.Items != null && node.Items.Count > 0))
				{
					this.tvEvents.Items.Add(node);
				}
			}
			if (ps != null)
			{
				ps.IsSelected = true;
				ps.BringIntoView();
				this.cbScriptgroup.Text = this.currentScript.group;
			}
		}

		/// <summary>
		/// Double-clicking a script loads it; double-clicking a group node clears the editor for a
		/// new script in that group. Marking the event handled keeps it from reaching the tree's
		/// own handlers.
		/// </summary>
		private void tvEvents_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// user selected event
			if (tvEvents.SelectedItem != null)
			{
				Cursor oldCursor = this.Cursor;
				this.Cursor = Cursors.Wait;
				try
				{
					if (((TreeViewItem)tvEvents.SelectedItem).Tag != null)
					{
						// Loading always starts in RPN mode; the next Compile switches to WSH if
						// the text starts with "(WSH:".
						this.isWshScript = false;
						this.currentScript = (Script)((TreeViewItem)tvEvents.SelectedItem).Tag;
						bUpdate.IsEnabled = true;
						// The saved formatted edition is preferred; older scripts without one are
						// rebuilt from the plain code, with spaces shown as dots.
						if (currentScript.edition != null && currentScript.edition.Length > 0)
						{
							DeSerializeEdition(currentScript.edition);
						}
						else
						{
							FlowDocument mcFlowDoc = new FlowDocument();
							mcFlowDoc.MinPageWidth = PAGEWIDTH;
							Run run = new Run(currentScript.script.Replace(" ", "·"));
							Paragraph para = new Paragraph();
							para.Inlines.Add(run);
							mcFlowDoc.Blocks.Add(para);
							rtbEdition.Document = mcFlowDoc;
						}
						FormatEditor();
						this.tbScriptname.Text = currentScript.label;
						this.tbScript.Text = currentScript.script;
						this.cbScriptgroup.Text = currentScript.group != null ? currentScript.group : "Scripts";
						this.cbRepeat.IsChecked = currentScript.repeat;
					}
					else
					{
						currentScript = null;
						bUpdate.IsEnabled = false;
						this.tbScriptname.Text = "";
						this.tbScript.Text = "";
						this.rtbEdition.Document.Blocks.Clear();
						this.cbScriptgroup.Text = ((TreeViewItem)tvEvents.SelectedItem).Header.ToString();
						this.cbRepeat.IsChecked = false;
					}
				}
				catch { }
				finally
				{
					this.Cursor = oldCursor;
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// Compiles first so tbScript holds the current code, and clears the internal clipboard so
		/// stale "RPNDBG" output is not shown. The debug window is opened if it is enabled, then
		/// the code is run with dots turned back into spaces.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void bTestScript_Click(object sender, RoutedEventArgs e)
		{
			if (!(this.tbScript.Text == null || this.tbScript.Text.Length == 0))
			{
				Compile();
				try
				{
					InternalClipboard.Clear();
				}
				catch { }
				if (myDebugWindow == null && useDebugWindow)
				{
					this.myDebugWindow = new DebugWindow();
					this.myDebugWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					this.myDebugWindow.Closed += MyDebugWindow_Closed;
					this.myDebugWindow.Show();
				}
				ScriptHandler.Instance.TestScript(tbScript.Text.Replace("·", " "));
			}
		}

		/// <summary>
		/// Closing the debug window by hand also turns the debug option off, and clears the field
		/// so the next test can open a new window.
		/// </summary>
		private void MyDebugWindow_Closed(object sender, EventArgs e)
		{
			this.myDebugWindow = null;
			if (this.useDebugWindow)
			{
				this.useDebugWindow = false;
				this.cbDebug.IsChecked = false;
			}
		}

		/// <summary>
		/// Ctrl+C in the compiled view copies the selection with dots turned back into spaces, and
		/// marks the key handled so the normal copy does not run.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void tbScript_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.C && ctrlArmed)
			{
				try
				{
					Clipboard.SetText(this.tbScript.Text.Substring(this.tbScript.SelectionStart, this.tbScript.SelectionLength).Replace("·", " "));
				}
				catch { }
				ctrlArmed = false;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Collapses runs of dots and trims them from both ends; for example "··1···2·" becomes
		/// "1·2".
		/// </summary>
		private void CleanString(object sender, MouseButtonEventArgs e)
		{
			string tmpStr = this.tbScript.Text;
			while (tmpStr.Contains("··"))
			{
				tmpStr = tmpStr.Replace("··", "·");
			}
			while (tmpStr.StartsWith("·"))
			{
				tmpStr = tmpStr.Substring(1);
			}
			while (tmpStr.EndsWith("·"))
			{
				tmpStr = tmpStr.Substring(0, tmpStr.Length - 1);
			}
			this.tbScript.Text = tmpStr;
		}

		private void bInsertScriptVar_Click(object sender, RoutedEventArgs e)
		{
			// Inserts a reference to an L variable named by the current script's id.
			if (this.currentScript != null)
			{
				this.InsertIntoScriptbox("(L:" + this.currentScript.scriptId + ")");
			}
		}

		/// <summary>
		/// Replaces a non-empty selection or inserts at the caret. In RPN mode carriage returns are
		/// removed and tabs and spaces become dots, so "1 (&gt;K:X)\r\n" is inserted as
		/// "1·(&gt;K:X)\n". activeInput makes the next tick reformat.
		/// </summary>
		private void InsertIntoScriptbox(string inputStr)
		{
			if (isWshScript)
			{
				if ((rtbEdition.Selection != null) && (rtbEdition.Selection.Text.Length > 0))
				{
					rtbEdition.Selection.Text = inputStr;
				}
				else
				{
					rtbEdition.CaretPosition.InsertTextInRun(inputStr);
				}
			}
			else
			{
				if ((rtbEdition.Selection != null) && (rtbEdition.Selection.Text.Length > 0))
				{
					rtbEdition.Selection.Text = inputStr.Replace("\r","").Replace("\t", " ").Replace(" ", "·");
				}
				else
				{
					rtbEdition.CaretPosition.InsertTextInRun(inputStr.Replace("\r", "").Replace("\t", " ").Replace(" ", "·"));
				}
			}
			activeInput = true;
		}

		/// <summary>
		/// Depends on whether a script is loaded, not on the name text itself.
		/// </summary>
		private void tbScriptname_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.currentScript != null)
			{
				this.bInsertScriptVar.IsEnabled = true;
			}
			else
			{
				this.bInsertScriptVar.IsEnabled = false;
			}
		}

		private void bInsertVKey_Click(object sender, RoutedEventArgs e)
		{
			VKeyInput vkdlg = new VKeyInput();
			vkdlg.OnInputComplete += new VKeyInput.InputComplete(Vkdlg_OnInputComplete);
			vkdlg.Owner = this;
			vkdlg.ShowDialog();
		}

		private void Vkdlg_OnInputComplete(string _args)
		{
			// Padding spaces keep the key text apart from its neighbours; in RPN mode they become
			// dots.
			this.InsertIntoScriptbox(" " + _args + " ");
		}

		private void tvEvents_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Selecting a group node (no Tag) presets that group for the next save.
			if (this.tvEvents.SelectedItem != null && ((TreeViewItem)this.tvEvents.SelectedItem).Tag == null)
			{
				this.cbScriptgroup.Text = ((TreeViewItem)this.tvEvents.SelectedItem).Header.ToString();
			}
		}

		private void bInsertAAOCommand_Click(object sender, RoutedEventArgs e)
		{
			// Single instance, handled the same way as the event tree.
			if (this.aaoCmdTree == null)
			{
				aaoCmdTree = new AaoCmdTree();
				aaoCmdTree.OnItemSelected += new AaoCmdTree.ItemSelected(AaoCmdTree_OnItemSelected);
				aaoCmdTree.Closed += AaoCmdTree_Closed;
				aaoCmdTree.Owner = this;
				aaoCmdTree.Show();
			}
			else
			{
				aaoCmdTree.BringIntoView();
			}
		}

		private void AaoCmdTree_OnItemSelected(EventTreeSelection _args)
		{
			// "Script Headers" items go to the start of the document followed by a space; every
			// other item goes to the caret.
			if (_args.group.StartsWith("Script Headers"))
			{
				this.rtbEdition.CaretPosition = this.rtbEdition.CaretPosition.DocumentStart;
				this.rtbEdition.CaretPosition.InsertTextInRun(_args.eventId + " ");
			}
			else
			{
				this.InsertIntoScriptbox(_args.eventId);
			}
		}

		private void AaoCmdTree_Closed(object sender, EventArgs e)
		{
			aaoCmdTree = null;
			this.rtbEdition.Focus();
		}

		private void bInsertRpnOp_Click(object sender, RoutedEventArgs e)
		{
			if (this.rpnOpsTree == null)
			{
				rpnOpsTree = new RpnOpsTree();
				rpnOpsTree.OnItemSelected += new RpnOpsTree.ItemSelected(RpnOpsTree_OnItemSelected);
				rpnOpsTree.Closed += RpnOpsTree_Closed;
				rpnOpsTree.Owner = this;
				rpnOpsTree.Show();
			}
			else
			{
				rpnOpsTree.BringIntoView();
			}
		}

		private void RpnOpsTree_OnItemSelected(EventTreeSelection _args)
		{
			this.InsertIntoScriptbox(_args.eventId);
		}

		private void RpnOpsTree_Closed(object sender, EventArgs e)
		{
			rpnOpsTree = null;
			this.rtbEdition.Focus();
		}

		private void bInsertBVarMap_Click(object sender, RoutedEventArgs e)
		{
			if (this.bVarMapTree == null)
			{
				bVarMapTree = new BVarMapTree();
				bVarMapTree.OnItemSelected += new BVarMapTree.ItemSelected(BVarMapTree_OnItemSelected);
				bVarMapTree.Closed += BVarMapTree_Closed;
				bVarMapTree.Owner = this;
				bVarMapTree.Show();
			}
			else
			{
				bVarMapTree.BringIntoView();
			}
		}

		private void BVarMapTree_OnItemSelected(EventTreeSelection _args)
		{
			// A leading " 1 " puts the value 1 before the mapped id.
			this.InsertIntoScriptbox(" 1 " + _args.eventId);
		}

		private void BVarMapTree_Closed(object sender, EventArgs e)
		{
			bVarMapTree = null;
			this.rtbEdition.Focus();
		}

		private void tbFilter_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter in the filter box applies the filter like the button does.
			if (e.Key == Key.Return)
			{
				this.BFilter_Click(null, null);
			}
		}

		private void BFilter_Click(object sender, RoutedEventArgs e)
		{
			// apply filter
			if (tbFilter.Text != null && tbFilter.Text.Length > 0)
			{
				// Regex mode uses the pattern case-sensitively; an invalid pattern sets the filter
				// to null, so every script is shown. Plain mode lowercases the text for a
				// case-insensitive substring match.
				if (this.cbRegEx.IsChecked.Value)
				{
					try
					{
						filter = tbFilter.Text;
						_regex = new Regex(filter);
					}
					catch
					{
						filter = null;
					}
				}
				else
				{
					filter = tbFilter.Text.ToLower();
					_regex = null;
				}
			}
			else
			{
				filter = null;
			}
			this.PopulateTreeView();
		}

		private void BClearFilter_Click(object sender, RoutedEventArgs e)
		{
			// clear filter
			filter = null;
			this.PopulateTreeView();
		}
		
		/// <summary>
		/// Returns true when no filter is set or the tested string is null. Otherwise the regex
		/// decides if one is set, else a substring test on the lowercased input: filter "abc"
		/// matches "xABCy".
		/// </summary>
		private bool applyFilter(string testStr)
		{
			if (filter != null && testStr != null)
			{
				if (this._regex != null)
				{
					return this._regex.IsMatch(testStr);
				}
				// contains?
				return testStr.ToLower().Contains(filter);
			}
			return true;
		}

		private void rtbEdition_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Set editor caret, if special text has been inserted
			if (this.rtbScriptCaret != 0)
			{
				// The offset counts text-pointer positions from the document start; an offset past
				// the end puts the caret at the end.
				TextPointer newCaretPos = this.rtbEdition.Document.ContentStart;
				newCaretPos = newCaretPos.GetPositionAtOffset(rtbScriptCaret);
				if (newCaretPos != null)
				{
					this.rtbEdition.CaretPosition = newCaretPos;
				}
				else
				{
					this.rtbEdition.CaretPosition = this.rtbEdition.Document.ContentEnd;
				}
				this.rtbScriptCaret = 0;
			}
		}

		/// <summary>
		/// Builds the compiled text in tbScript from the editor. The "(WSH:" test uses the
		/// untrimmed text, so a leading blank keeps the script in RPN mode. WSH code is copied
		/// trimmed but otherwise unchanged.
		/// </summary>
		private void Compile()
		{
			TextRange textRange = new System.Windows.Documents.TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd);
			string txt = textRange.Text.Trim();
			if (txt.Length == 0)
			{
				return;
			}
			if (!textRange.Text.StartsWith("(WSH:"))
			{

				// Entering RPN mode, or finding real spaces, rewrites the whole editor with dots
				// as plain text, which drops its formatting.
				if (isWshScript || textRange.Text.Contains(" "))
				{
					isWshScript = false;
					string txtStr = textRange.Text;
					txtStr = txtStr.Replace(" ", "·");
					new TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text = txtStr;
				}
				// Each line loses tabs, carriage returns and a "//" comment, unless the "//"
				// directly follows ':'. Lines are trimmed and joined with dots, and a line made of
				// the two characters \n becomes a real line break. For example "1·(>K:A)", "\n"
				// and "2·(>K:B)" give res "1·(>K:A)·\n·2·(>K:B)·", which ends up as "1·(>K:A)" and
				// "2·(>K:B)" on separate lines.
				txt = textRange.Text.Replace("\t","").Replace("\r","");
				string[] lines = txt.Split('\n');
				string res = "";
				foreach (string line in lines)
				{
					int pos = line.IndexOf("//");
					if (pos >= 0)
					{
						if (pos == 0 || line[pos - 1] != ':')
						{
							res += line.Substring(0, pos).Trim() + "·";
						}
						else
						{
							res += line.Trim() + "·";
						}
					}
					else
					{
						res += line.Trim() + "·";
					}
				}
				while (res.Contains("·\\n·"))
				{
					res = res.Replace("·\\n·", "\\n");
				}
				while (res.Contains("··"))
				{
					res = res.Replace("··", "·");
				}
				while (res.StartsWith("·"))
				{
					res = res.Substring(1);
				}
				while (res.EndsWith("·"))
				{
					res = res.Substring(0, res.Length - 1);
				}
				// Adjacent ")(" groups get a dot between them before the literal \n markers become
				// newlines.
				tbScript.Text = res.Replace(")(", ")·(").Replace("\\n", "\n").Trim();
			}
			else
			{
				// Entering WSH mode turns any dots in the editor back into spaces.
				if (!this.isWshScript)
				{
					this.isWshScript = true;
					string txtStr = new TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text;
					if (txtStr.Contains("·"))
					{
						txtStr = txtStr.Replace("·", " ");
						new TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text = txtStr;
					}
				}
				tbScript.Text = txt;
			}
		}

		/// <summary>
		/// Saves the whole editor as a XAML string, UTF-8 decoded, which is stored in
		/// Script.edition; the XAML starts with a Section element, which DeSerializeEdition checks
		/// for.
		/// </summary>
		private string SerializeEdition()
		{
			TextRange textRange = new System.Windows.Documents.TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd);
			using (var stream = new MemoryStream())
			{
				textRange.Save(stream, DataFormats.Xaml);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		/// <summary>
		/// XAML editions are parsed into a Section whose blocks go into a fresh FlowDocument. Any
		/// other edition text replaces the current document's content as plain text.
		/// </summary>
		private void DeSerializeEdition(string edition)
		{
			if (edition.StartsWith("<Section"))
			{
				using (XmlReader reader = XmlReader.Create(new StringReader(edition)))
				{
					Section section = XamlReader.Load(reader) as Section;
					FlowDocument newdoc = new FlowDocument();
					newdoc.MinPageWidth = PAGEWIDTH;
					// Adding a block to the new document removes it from the section, which is
					// what lets this loop end.
					while (section.Blocks.Count > 0)
					{
						newdoc.Blocks.Add(section.Blocks.FirstBlock);
					}
					rtbEdition.Document = newdoc;
				}
			}
			else
			{
				TextRange textRange = new System.Windows.Documents.TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd);
				textRange.Text = edition;
			}
		}

		private void rtbEdition_SelectionChanged(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Ctrl+wheel zooms the editor in steps of one point and never below 5; without Ctrl the
		/// event is left for normal scrolling.
		/// </summary>
		private void rtbEdition_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (!ctrlArmed)
				return;
			if (e.Delta > 0)
			{
				this.rtbEdition.FontSize++;
			}
			else
			{
				if (this.rtbEdition.FontSize > 5)
				{
					this.rtbEdition.FontSize--;
				}
			}
			tbFontSize.Text = this.rtbEdition.FontSize.ToString();
			e.Handled = true;
		}

		/// <summary>
		/// The compiled view zooms on every wheel turn, without Ctrl, and the event is not marked
		/// handled.
		/// </summary>
		private void tbScript_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta > 0)
			{
				this.tbScript.FontSize++;
			}
			else
			{
				if (this.tbScript.FontSize > 5)
				{
					this.tbScript.FontSize--;
				}
			}
		}

		/// <summary>
		/// Space is handled here: a dot is inserted in RPN mode and a real space in WSH mode, and
		/// the default input is suppressed. The caret is first set again with forward direction at
		/// offset 0.
		/// </summary>
		private void rtbEdition_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// let's catch a space
			if (e.Key == Key.Space)
			{
				this.rtbEdition.CaretPosition = this.rtbEdition.CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
				if (this.isWshScript)
				{
					this.rtbEdition.CaretPosition.InsertTextInRun(" ");
				}
				else
				{
					this.rtbEdition.CaretPosition.InsertTextInRun("·");
				}
				e.Handled = true;
			}
		}

		private void rtbEdition_KeyUp(object sender, KeyEventArgs e)
		{
		}

		private void rtbEdition_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// Releasing Ctrl disarms the shortcuts.
			if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
			{
				this.ctrlArmed = false;
			}

			// Modifier and navigation keys change no text, so they don't request reformatting.
			if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftAlt ||
				e.Key == Key.RightAlt || e.Key == Key.Left || e.Key == Key.Right ||
				e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.PageUp || e.Key == Key.PageDown)
			{
				return;
			}
			// editor input
			this.activeInput = true;
		}

		/// <summary>
		/// Marks unbalanced brackets in pink. Braces, brackets and parentheses are counted
		/// separately, so "([)]" counts as balanced. Text after "//" up to the newline is skipped,
		/// unless ':' directly precedes a "//" at index 5 or later. A closer with nothing open is
		/// recorded at once; openers still open after the scan are added afterwards.
		/// </summary>
		private void FormatEditor()
		{
			bracesStack.Clear();
			parentheStack.Clear();
			bracketStack.Clear();
			redStack.Clear();

			TextRange textRange = new System.Windows.Documents.TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd);
			string str = textRange.Text;
			for (int i = 0; i < str.Length; i++)
			{
				char ch = str[i];
				if (ch == '/' && i < str.Length - 1 && str[i + 1] == '/')
				{
					if (i >= 5 && str[i - 1] == ':')
					{
					}
					else
					{
						for (; i < str.Length && ch != '\n'; ) ch = str[++i];
					}
				}
				if (ch == '{')
				{
					bracesStack.Push(i);
				}
				else if (ch == '}')
				{
					if (bracesStack.Count > 0)
						bracesStack.Pop();
					else
						redStack.Push(i);
				}
				else if (ch == '(')
				{
					parentheStack.Push(i);
				}
				else if (ch == ')')
				{
					if (parentheStack.Count > 0)
						parentheStack.Pop();
					else
						redStack.Push(i);
				}
				else if (ch == '[')
				{
					bracketStack.Push(i);
				}
				else if (ch == ']')
				{
					if (bracketStack.Count > 0)
						bracketStack.Pop();
					else
						redStack.Push(i);
				}
			}
			// Clears earlier highlights before marking this run's offenders.
			textRange.ApplyPropertyValue(FlowDocument.BackgroundProperty, Brushes.White);

			bracketsUnbalanced = false;
			while (bracesStack.Count > 0)
			{
				redStack.Push(bracesStack.Pop());
			}
			while (bracketStack.Count > 0)
			{
				redStack.Push(bracketStack.Pop());
			}
			while (parentheStack.Count > 0)
			{
				redStack.Push(parentheStack.Pop());
			}
			while (redStack.Count > 0)
			{
				// mark the brace in Red
				this.bracketsUnbalanced = true;
				// Each recorded offset is turned into a text pointer and one character from there
				// is painted; any painted character sets bracketsUnbalanced.
				TextPointer tp1 = RichTextBoxExtension.GetTextPointerAtOffset(rtbEdition, redStack.Pop());
				TextPointer tp2 = tp1.GetPositionAtOffset(1);
				TextRange tr = new TextRange(tp1, tp2);
				tr.ApplyPropertyValue(FlowDocument.BackgroundProperty, Brushes.LightPink);
			}

		}

		/// <summary>
		/// Writes the message to the console with local time and milliseconds; failures are
		/// ignored.
		/// </summary>
		private void logIt(string s)
		{
			try
			{
				DateTime dt = DateTime.Now;
				Console.WriteLine(dt.ToString() + "." + dt.Millisecond + " : " + s);
			}
			catch { }
		}

		private void rtbEdition_TextInput(Object sender, TextCompositionEventArgs e)
		{
		}

		private void cbFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Applies the chosen font to the whole editor.
			String fontName = cbFontFamily.SelectedItem.ToString();
			this.rtbEdition.FontFamily = new FontFamily(fontName);
		}

		private void bClearEdit_Click(object sender, RoutedEventArgs e)
		{
			// Clears both the compiled view and the editor document.
			this.tbScript.Text = "";
			this.rtbEdition.Document.Blocks.Clear();
		}

		/// <summary>
		/// Hides the toolbar's overflow area and removes the main border's margin, looking both up
		/// by their template part names; missing parts are skipped.
		/// </summary>
		private void ToolBar_Loaded(object sender, RoutedEventArgs e)
		{
			ToolBar toolBar = sender as ToolBar;
			FrameworkElement overflowPanelGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
			if (overflowPanelGrid != null)
			{
				overflowPanelGrid.Visibility = Visibility.Collapsed;
			}
			FrameworkElement mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
			if (mainPanelBorder != null)
			{
				mainPanelBorder.Margin = new Thickness();
			}
		}

		/// <summary>
		/// Takes the editor's plain text, clears the document, resets the font to 12-point Courier
		/// New and inserts the text again through InsertIntoScriptbox, so RPN text gets its spaces
		/// turned into dots.
		/// </summary>
		private void bRemoveFormat_Click(object sender, RoutedEventArgs e)
		{
			this.rtbEdition.SelectAll();
			TextRange textRange = new System.Windows.Documents.TextRange(rtbEdition.Selection.Start, rtbEdition.Selection.End);
			string str = textRange.Text;
			this.rtbEdition.Document.Blocks.Clear();

			this.rtbEdition.FontFamily = new FontFamily("Courier New");
			this.rtbEdition.FontSize = 12.0D;
			this.InsertIntoScriptbox(str);
		}

		/// <summary>
		/// Shows the LED-on icon for true or the disconnected icon for false. OnLoad reads the
		/// whole image during EndInit; a new bitmap is built on every call.
		/// </summary>
		private void HandleLed(Image img, Boolean val)
		{
			if (val)
			{
				BitmapImage bi3 = new BitmapImage();
				bi3.BeginInit();
				bi3.UriSource = new Uri(Definitions.iconLedOn);
				bi3.CacheOption = BitmapCacheOption.OnLoad;
				bi3.EndInit();
				img.Source = bi3;
			}
			else
			{
				BitmapImage bi3 = new BitmapImage();
				bi3.BeginInit();
				bi3.UriSource = new Uri(Definitions.iconDisConnected);
				bi3.CacheOption = BitmapCacheOption.OnLoad;
				bi3.EndInit();
				img.Source = bi3;
			}
		}

		/// <summary>
		/// Same as HandleLed, using the red on and off icons.
		/// </summary>
		private void HandleRedLed(Image img, Boolean val)
		{
			if (val)
			{
				BitmapImage bi3 = new BitmapImage();
				bi3.BeginInit();
				bi3.UriSource = new Uri(Definitions.iconLedRedOn);
				bi3.CacheOption = BitmapCacheOption.OnLoad;
				bi3.EndInit();
				img.Source = bi3;
			}
			else
			{
				BitmapImage bi3 = new BitmapImage();
				bi3.BeginInit();
				bi3.UriSource = new Uri(Definitions.iconLedRedOff);
				bi3.CacheOption = BitmapCacheOption.OnLoad;
				bi3.EndInit();
				img.Source = bi3;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		private void cbDebug_Click(object sender, RoutedEventArgs e)
		{
			// enable/disable internal debug window for testing purpose
			this.useDebugWindow = cbDebug.IsChecked.Value;
			// Closing the window raises MyDebugWindow_Closed, which clears the field; opening a
			// window first clears the internal clipboard so only new debug output is shown.
			if (!this.useDebugWindow && this.myDebugWindow != null)
			{
				// close debug window
				this.myDebugWindow.Close();
			}
			else if (this.useDebugWindow && this.myDebugWindow == null)
			{
				// enable debug window
				try
				{
					InternalClipboard.Clear();
				}
				catch { }
				myDebugWindow = new DebugWindow();
				myDebugWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				myDebugWindow.Closed += MyDebugWindow_Closed;
				myDebugWindow.Show();
			}
		}

		/// <summary>
		/// Ctrl arms the shortcuts. Ctrl+S saves a new script or updates the current one, with
		/// errors swallowed. Ctrl+Q arms formatted copy for the next copy or cut.
		/// </summary>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
			{
				ctrlArmed = true;
				return;
			}
			if (e.Key == Key.S && ctrlArmed)
			{
				try
				{
					if (this.currentScript == null)
					{
						this.BSave_Click(null, null);
					}
					else
					{
						this.BUpdate_Click(null, null);
					}
				}
				catch { }
				ctrlArmed = false;
				e.Handled = true;
				return;
			}

			if (this.ctrlArmed)
			{
				if (e.Key == Key.Q)
				{
					this.copyWithFormat = true;
				}
			}
		}

		private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// Key.System is included, so releasing a key reported as System also disarms Ctrl and
			// formatted copy.
			if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.System)
			{
				ctrlArmed = false;
				this.copyWithFormat = false;
			}
		}

		private void Window_LostFocus(object sender, RoutedEventArgs e)
		{
			// Losing focus disarms Ctrl, because its key-up may go to another window.
			ctrlArmed = false;
		}

		private void bInsertVMouse_Click(object sender, RoutedEventArgs e)
		{
			VMouseInput vkdlg = new VMouseInput();
			vkdlg.OnInputComplete += new VMouseInput.InputComplete(Vmdlg_OnInputComplete);
			vkdlg.Closed += Vmdlg_Closed;
			vkdlg.Owner = this;
			vkdlg.ShowDialog();
		}

		private void Vmdlg_Closed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Mouse input is always appended at the end of the document after a separator, a space in
		/// WSH mode or a dot in RPN mode.
		/// </summary>
		private void Vmdlg_OnInputComplete(string _args)
		{
			this.rtbEdition.CaretPosition = this.rtbEdition.CaretPosition.DocumentEnd;
			if (this.isWshScript)
			{
				this.rtbEdition.CaretPosition.InsertTextInRun(" " + _args);
			}
			else
			{
				this.rtbEdition.CaretPosition.InsertTextInRun("·" + _args);
			}
		}

		private void bInsertScriptCall_Click(object sender, RoutedEventArgs e)
		{
			// Reuses VarTree_Closed so focus returns to the editor.
			ScriptTree scriptTreeDlg = new ScriptTree();
			scriptTreeDlg.OnItemSelected += new ScriptTree.ItemSelected(ScrTree_OnItemSelected);
			scriptTreeDlg.Closed += VarTree_Closed;
			scriptTreeDlg.Owner = this;
			scriptTreeDlg.ShowDialog();
		}

		private void ScrTree_OnItemSelected(EventTreeSelection _args)
		{
			// The leading space keeps the call apart from earlier text; in RPN mode it becomes a
			// dot.
			InsertIntoScriptbox(" (CALL:" + _args.eventId + ")");
		}

		private void cbRepeat_Click(object sender, RoutedEventArgs e)
		{
			;
		}

		private void rtbEdition_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{

		}

		/// <summary>
		/// RTF on the clipboard is loaded into the selection with its formatting. Plain text with
		/// spaces goes through InsertIntoScriptbox; text starting "(WSH:" first switches to WSH
		/// mode so its spaces stay. Text without spaces replaces the selection as it is.
		/// </summary>
		private void PasteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				string textStr = Clipboard.GetText(TextDataFormat.Rtf);
				if (textStr != null && textStr.StartsWith("{\\rtf"))
				{
					textStr = Clipboard.GetText(TextDataFormat.Rtf);
					MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(textStr));
					this.rtbEdition.Selection.Load(stream, DataFormats.Rtf);
					e.Handled = true;
					return;
				}
				textStr = Clipboard.GetText();
				if (textStr.Contains(" "))
				{
					if (textStr.StartsWith("(WSH:"))
					{
						this.isWshScript = true;
					}
					InsertIntoScriptbox(textStr);
					e.Handled = true;
				}
				else
				{
					rtbEdition.Selection.Text = textStr;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// With Ctrl+Q armed the selection is copied as RTF and the flag is reset. Otherwise it is
		/// copied as plain text, with dots left as they are.
		/// </summary>
		private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (this.copyWithFormat)
				{
					TextRange textRange = new System.Windows.Documents.TextRange(rtbEdition.Selection.Start, rtbEdition.Selection.End);
					MemoryStream stream = new MemoryStream();
					textRange.Save(stream, DataFormats.Rtf);
					Clipboard.SetText(Encoding.Default.GetString(stream.ToArray()), TextDataFormat.Rtf);
					this.copyWithFormat = false;
				}
				else
				{
					TextRange textRange = new System.Windows.Documents.TextRange(rtbEdition.Selection.Start, rtbEdition.Selection.End);
					string selectedText = textRange.Text;
					Clipboard.SetText(selectedText);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Like copy, but the selected range is emptied afterwards.
		/// </summary>
		private void CutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				TextRange textRange = new System.Windows.Documents.TextRange(rtbEdition.Selection.Start, rtbEdition.Selection.End);
				if (this.copyWithFormat)
				{
					MemoryStream stream = new MemoryStream();
					textRange.Save(stream, DataFormats.Rtf);
					Clipboard.SetText(Encoding.Default.GetString(stream.ToArray()), TextDataFormat.Rtf);
					textRange.Text = "";
					this.copyWithFormat = false;
				}
				else
				{
					Clipboard.SetText(textRange.Text);
				}
				textRange.Text = "";
			}
			catch
			{
			}
		}

		/// <summary>
		/// Replaces the editor with a JScript template. The header's second field names the entry
		/// function, and the line break right after the header is the character that the validation
		/// step skips after ')'.
		/// </summary>
		private void bNewJscript_Click(object sender, RoutedEventArgs e)
		{
			string code = new System.Windows.Documents.TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text;
			code = "(WSH:jscript|AaoEntry)\n\rfunction AaoEntry(){\n\r}";
			new System.Windows.Documents.TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text = code;
		}

		/// <summary>
		/// VBScript version of the same template.
		/// </summary>
		private void bNewVBscript_Click(object sender, RoutedEventArgs e)
		{
			string code = new System.Windows.Documents.TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text;
			code = "(WSH:vbscript|AaoEntry)\n\rFunction AaoEntry()\n\rEnd Function";
			new System.Windows.Documents.TextRange(rtbEdition.Document.ContentStart, rtbEdition.Document.ContentEnd).Text = code;
		}

		/// <summary>
		/// The wheel over the font size box zooms the editor without Ctrl, with the same 5-point
		/// floor, and updates the box.
		/// </summary>
		private void tbFontSize_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta > 0)
			{
				this.rtbEdition.FontSize++;
			}
			else
			{
				if (this.rtbEdition.FontSize > 5)
				{
					this.rtbEdition.FontSize--;
				}
			}
			tbFontSize.Text = this.rtbEdition.FontSize.ToString();
			e.Handled = true;
		}
	}
}
