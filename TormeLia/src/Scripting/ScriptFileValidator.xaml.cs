using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Shows the result of the syntax check of script files: every line is checked with the
    /// RPN validator, and each faulty line is listed with its number and the errors found.
    /// </summary>
    public partial class ScriptFileValidator : Window
    {
        private RPNValidator rpnValid = new RPNValidator();

        public ScriptFileValidator()
        {
            InitializeComponent();
        }

        public void ClearBox()
        {
            tbResult.Clear();
        }

        /// <summary>
        /// Empty lines and comment lines (starting with ';') are skipped by the validator.
        /// </summary>
        public void LoadFile(string fileName)
        {
            tbResult.AppendText(fileName + Environment.NewLine);
            int errors = 0;
            try
            {
                string[] lines = File.ReadAllLines(fileName);
                for (int i = 0; i < lines.Length; i++)
                {
                    List<string> errList = new List<string>();
                    if (!rpnValid.IsRpnValid(lines[i], errList))
                    {
                        errors++;
                        tbResult.AppendText("  " + (i + 1) + ": " + lines[i].Trim() + Environment.NewLine);
                        foreach (string err in errList)
                        {
                            tbResult.AppendText("      " + err + Environment.NewLine);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errors++;
                tbResult.AppendText("  " + ex.Message + Environment.NewLine);
            }
            tbResult.AppendText((errors == 0 ? "  OK" : "  " + errors + " error(s)") + Environment.NewLine);
            tbResult.ScrollToEnd();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
