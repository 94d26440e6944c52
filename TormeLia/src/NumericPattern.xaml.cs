using System.Windows;

namespace TormeLia
{
    /// <summary>
    /// Interaction logic for NumericPattern.
    /// </summary>
    public partial class NumericPattern : Window
    {
        /// <summary>
        /// The definitions profile.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Instantiates a new instance of the <see cref="NumericPattern"/> class.
        /// </summary>
        public NumericPattern()
        {
            InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;
            PopulateTextboxes();
        }

        /// <summary>
        /// Populates the textboxes.
        /// </summary>
        private void PopulateTextboxes()
        {
            // The pattern is a comma-separated list in a fixed order: digits zero to nine,
            // decimal, hundred, thousand, back, then ten. Fewer than fourteen entries throws here,
            // and a word containing a comma would shift every later entry.
            string[] vals = profile.NumericRecognitionPattern.Split(',');
            tbZero.Text = vals[0];
            tbOne.Text = vals[1];
            tbTwo.Text = vals[2];
            tbThree.Text = vals[3];
            tbFour.Text = vals[4];
            tbFive.Text = vals[5];
            tbSix.Text = vals[6];
            tbSeven.Text = vals[7];
            tbEight.Text = vals[8];
            tbNine.Text = vals[9];
            tbDecimal.Text = vals[10];
            // Index 11 is hundred, not ten; ten was appended last so that older fourteen-entry
            // patterns still load.
            tbHundred.Text = vals[11];
            tbThousand.Text = vals[12];
            tbBack.Text = vals[13];
            // Ten is optional on load so a pattern saved before it existed leaves tbTen at its
            // empty default.
            if (vals.Length > 14)
            {
                tbTen.Text = vals[14];
            }
        }

        /// <summary>
        /// Handles the Click event of the BClose control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            // Must write fields in the same order PopulateTextboxes reads them, with ten last;
            // reordering the boxes' layout is fine, reordering this list is not.
            profile.NumericRecognitionPattern = tbZero.Text + "," +
                                                tbOne.Text + "," +
                                                tbTwo.Text + "," +
                                                tbThree.Text + "," +
                                                tbFour.Text + "," +
                                                tbFive.Text + "," +
                                                tbSix.Text + "," +
                                                tbSeven.Text + "," +
                                                tbEight.Text + "," +
                                                tbNine.Text + "," +
                                                tbDecimal.Text + "," +
                                                tbHundred.Text + "," +
                                                tbThousand.Text + "," +
                                                tbBack.Text + "," +
                                                tbTen.Text;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the bDefault control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void bDefault_Click(object sender, RoutedEventArgs e)
        {
            // Resets the shared profile immediately, before Close is pressed, then reloads the
            // boxes from it.
            profile.NumericRecognitionPattern = "zero,one,two,three,four,five,six,seven,eight,nine,decimal,hundred,thousand,back,ten";
            PopulateTextboxes();
        }
    }
}
