/*
 * Shows the voice-recognition words for letters, digits, back and space in one text box each, read
 * from and written back to the shared profile's NatoRecognitionPattern as a comma-separated list.
 * The list's order is what ties the two directions together: indexes 0 to 25 are A to Z, 26 to 35
 * are 0 to 9, 36 is back and 37 is space, and PopulateTextboxes and BClose_Click must keep the
 * same order. The profile is changed only by the close button or the default button.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia
{
    public partial class NatoPattern : Window
    {
        private Definitions profile = Definitions.Instance;

        public NatoPattern()
        {
            InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;
            PopulateTextboxes();
        }
        /// <summary>
        /// The pattern must hold at least 37 entries. The space entry at index 37 is read only when
        /// present, so a 37-entry pattern still loads and tbSpace keeps its XAML text. An entry
        /// such as "xray|x-ray" contains no comma, so it stays one entry and is shown whole in one
        /// box.
        /// </summary>
        private void PopulateTextboxes()
        { 
            String[] sArr = profile.NatoRecognitionPattern.Split(',');
            tbA.Text = sArr[0];
            tbB.Text = sArr[1];
            tbC.Text = sArr[2];
            tbD.Text = sArr[3];
            tbE.Text = sArr[4];
            tbF.Text = sArr[5];
            tbG.Text = sArr[6];
            tbH.Text = sArr[7];
            tbI.Text = sArr[8];
            tbJ.Text = sArr[9];
            tbK.Text = sArr[10];
            tbL.Text = sArr[11];
            tbM.Text = sArr[12];
            tbN.Text = sArr[13];
            tbO.Text = sArr[14];
            tbP.Text = sArr[15];
            tbQ.Text = sArr[16];
            tbR.Text = sArr[17];
            tbS.Text = sArr[18];
            tbT.Text = sArr[19];
            tbU.Text = sArr[20];
            tbV.Text = sArr[21];
            tbW.Text = sArr[22];
            tbX.Text = sArr[23];
            tbY.Text = sArr[24];
            tbZ.Text = sArr[25];
            tb0.Text = sArr[26];
            tb1.Text = sArr[27];
            tb2.Text = sArr[28];
            tb3.Text = sArr[29];
            tb4.Text = sArr[30];
            tb5.Text = sArr[31];
            tb6.Text = sArr[32];
            tb7.Text = sArr[33];
            tb8.Text = sArr[34];
            tb9.Text = sArr[35];
            tbBack.Text = sArr[36];
            if (sArr.Length > 37)
                tbSpace.Text = sArr[37];
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the list in the same index order. The result always has 38 entries, because
            // tbSpace is appended even when the loaded pattern had no space entry.
            profile.NatoRecognitionPattern = tbA.Text + "," + tbB.Text + "," + tbC.Text + "," + tbD.Text + "," + tbE.Text + "," + tbF.Text + "," + tbG.Text + "," + tbH.Text + "," + tbI.Text + "," + tbJ.Text + "," +
                tbK.Text + "," + tbL.Text + "," + tbM.Text + "," + tbN.Text + "," + tbO.Text + "," + tbP.Text + "," + tbQ.Text + "," + tbR.Text + "," + tbS.Text + "," + tbT.Text + "," +
                tbU.Text + "," + tbV.Text + "," + tbW.Text + "," + tbX.Text + "," + tbY.Text + "," + tbZ.Text + "," + tb0.Text + "," + tb1.Text + "," + tb2.Text + "," + tb3.Text + "," +
                tb4.Text + "," + tb5.Text + "," + tb6.Text + "," + tb7.Text + "," + tb8.Text + "," + tb9.Text + "," + tbBack.Text + "," + tbSpace.Text;
            this.Close();
        }

        private void bDefault_Click(object sender, RoutedEventArgs e)
        {
            // The default has 38 entries: 26 letters, 10 digits, back and space. It is written to
            // the profile at once, before the window closes, and then shown again through
            // PopulateTextboxes.
            profile.NatoRecognitionPattern = "alfa,bravo,charlie,delta,echo,foxtrot,golf,hotel,india,juliett,kilo,lima,mike,november,oscar,papa,quebec,romeo,sierra,tango,uniform,victor,whiskey,xray|x-ray,yankee,zulu,zero,one,two,three,four,five,six,seven,eight,nine,back,space";
            PopulateTextboxes();
        }
    }
}
