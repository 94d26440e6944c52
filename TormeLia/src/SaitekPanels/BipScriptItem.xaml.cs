/*
 * Edits one LED of a Saitek BIP panel as a fragment of RPN script: a condition, a colour index
 * when it is true, one when it is false, and a write to "(>BIP:bip:led)". GetScriptText builds
 * that fragment from the row, and Populate reads an existing script back into the row. The
 * condition box shows every space as "·" while editing, and GetScriptText turns the "·" back into
 * spaces. A right click opens a VariableTree dialog, and the chosen variable is inserted at the
 * caret position saved when the box last lost focus.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TormeLia.Scripting;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Interaction logic for BipScriptItem.xaml
    /// </summary>
    public partial class BipScriptItem : UserControl
    {
        private int ledId = 0;
        /// <summary>
        /// Caret position of tbCondition saved by TbCondition_LostFocus and used by
        /// VarTree_OnItemSelected. It stays 0 until the box has lost focus once.
        /// </summary>
        private int tbScriptCaret = 0;

        public BipScriptItem(int ledId)
        {
            this.InitializeComponent();
            
            this.ledId = ledId;
            this.lbLedId.Content = ledId;
            // The selected index is written into the script as the colour number, so the order
            // matters: Black=0, Red=1, Green=2, Yellow=3. Populate sets SelectedIndex straight
            // from the number it reads back.
            this.cbColor.Items.Clear();
            this.cbColor.Items.Add("Black");
            this.cbColor.Items.Add("Red");
            this.cbColor.Items.Add("Green");
            this.cbColor.Items.Add("Yellow");
            this.cbColor.SelectedIndex = 0;

            this.cbElseColor.Items.Clear();
            this.cbElseColor.Items.Add("Black");
            this.cbElseColor.Items.Add("Red");
            this.cbElseColor.Items.Add("Green");
            this.cbElseColor.Items.Add("Yellow");
            this.cbElseColor.SelectedIndex = 0;

        }

        public string GetScriptText(int bipId)
        {
            string retStr = "";

            // An empty condition, or one starting with "(A:var,", gives an empty string, and
            // ManageBipScript leaves that row out of the script.
            if (this.tbCondition.Text != string.Empty && this.tbCondition.Text != string.Empty && !this.tbCondition.Text.StartsWith("(A:var,"))
            {
                // remove space replacement marker
                retStr = this.tbCondition.Text.Replace("·", " ").Trim() + " if{ " + this.cbColor.SelectedIndex.ToString() + " } els{ " + this.cbElseColor.SelectedIndex.ToString() + " } (>BIP:" + bipId.ToString() + ":" + this.ledId + ")";
            }

            return retStr;
        }

        private void TbVariable_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                VariableTree variableTree = new VariableTree(true, true, true, true, true, false, false, false);
                variableTree.OnItemSelected += VarTree_OnItemSelected;
                variableTree.Closed += VarTree_Closed;
                variableTree.ShowDialog();
            }
        }

        private void VarTree_Closed(object sender, EventArgs e)
        {
            this.tbCondition.CaretIndex = this.tbCondition.Text.Length;
            this.tbCondition.Focus();
        }

        private void VarTree_OnItemSelected(EventTreeSelection _args)
        {
            this.tbCondition.Text = this.tbCondition.Text.Insert(this.tbScriptCaret, "(" + _args.eventId.Trim() + ")");
        }

        public void Populate(Script scr)
        {
            string scrText = scr.script;

            // Each fragment ends with "(>BIP:b:l)", and its condition starts right after the ")"
            // that closes the previous fragment. lastIx tracks that start point.
            int ix = scrText.IndexOf("(>BIP:");
            int lastIx = 0;

            while (ix > 0)
            {
                // Index of the ")" that closes this "(>BIP:b:l)" target.
                int endIx = scrText.IndexOf(")", ix);
                try
                {
                    string led = "";
                    // go backwards from endIx to find the ledId
                    for (int i = endIx - 1; i >= 0 && scrText[i] != ':'; i--)
                    {
                        led = scrText[i].ToString() + led;
                    }

                    // has this script the correct binding led?
                    if (this.ledId == int.Parse(led))
                    {
                        // Example: in "(L:a) if{ 1 } els{ 0 } (>BIP:0:3) (L:b) if{ 2 } els{ 3 }
                        // (>BIP:0:4)", row 4 gets reString "(L:b) if{ 2 } els{ 3 }". That yields
                        // condition "(L:b)", colour 2 and else colour 3.
                        string reString = scrText.Substring(lastIx, ix - lastIx).Trim();

                        // what comes before "if" is the condition
                        int startIx = reString.IndexOf("if{");
                        this.tbCondition.Text = reString.Substring(0, startIx).Trim();

                        int endIx2 = reString.IndexOf("}", startIx);
                        int color = int.Parse(reString.Substring(startIx + 3, endIx2 - startIx - 3).Trim());
                        
                        this.cbColor.SelectedIndex=color;

                        startIx = reString.IndexOf("els{", startIx);
                        endIx2 = reString.IndexOf("}", startIx);
                        int elseColor = int.Parse(reString.Substring(startIx + 4, endIx2 - startIx - 4).Trim());

                        this.cbElseColor.SelectedIndex = elseColor;
                        // Only the first fragment for this LED is loaded.
                        break;
                    }
                }
                catch { }

                lastIx = endIx + 1;
                ix = scrText.IndexOf("(>BIP:", lastIx);
            }
        }

        private void TbCondition_LostFocus(object sender, RoutedEventArgs e)
        {
            this.tbScriptCaret = this.tbCondition.CaretIndex;
        }

        private void TbCondition_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Assigning Text moves the caret, so it is saved here and restored after the
            // replacement.
            int caret = this.tbCondition.CaretIndex;

            //replace all "where we should have spaces, if there are none" by a replacement char which is still understood by MSFS RPN
            this.tbCondition.Text = this.tbCondition.Text.Replace("  ", "·").Replace(" ", "·").Replace(")(", ")·(");

            this.tbCondition.CaretIndex = caret;
        }
    }
}
