/*
 * Edits a WTConsequence in place. The constructor copies its fields into the controls, Apply
 * writes them back and closes the window, and Close leaves the object unchanged.
 */
using System.Windows;

namespace TormeLia.WearAndTear {
    public partial class WTEditConsequence : Window {
        private WTConsequence farConsq;

        public WTEditConsequence(WTConsequence farConsq) {
            InitializeComponent();

            this.farConsq = farConsq;
            tbDescr.Text = farConsq.description;
            tbScript.Text = farConsq.script;
            tbThreshold.Text = farConsq.thresholdMin.ToString();
            // The threshold box allows 0 to 100 in steps of 1.
            tbThreshold.Min = 0;
            tbThreshold.Max = 100;
            tbThreshold.SmallIncrement = 1;
            tbThreshold.LargeIncrement = 1;
            cbContinuous.IsChecked = farConsq.continuous;
        }

        private void bApply_Click(object sender, RoutedEventArgs e) {
            int threshold;
            if (!int.TryParse(tbThreshold.Text, out threshold)) {
                return;
            }
            // These writes happen only after the threshold has parsed, so a rejected Apply changes
            // no field.
            farConsq.description = tbDescr.Text;
            farConsq.script = tbScript.Text;
            // Empty or non-numeric text keeps the dialog open; the range limits of the box are not
            // rechecked here.
            farConsq.thresholdMin = threshold;
            farConsq.continuous = cbContinuous.IsChecked.Value;
            Close();
        }

        private void bClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
