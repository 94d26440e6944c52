/*
 * A WPF dialog that edits the mail server settings held in the shared Definitions instance. When
 * the window loads, it fills its boxes from the profile. The port box accepts digits only and can
 * be stepped with the mouse wheel. Test sends a mail asynchronously using the current box values
 * without saving them. Apply writes every box back to the profile and closes the window, while
 * Close discards the edits.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia
{
    /// <summary>
    /// Interaction logic for MailServerSettings.xaml
    /// </summary>
    public partial class MailServerSettings : Window
    {
        /// <summary>
        /// Definitions.Instance is shared, so values written here are seen by every other user of
        /// the profile.
        /// </summary>
        Definitions profile = Definitions.Instance;

        public MailServerSettings()
        {
            InitializeComponent();
            Loaded += GlobalSettings_Loaded;
        }

        private void GlobalSettings_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbServerName.Text = profile.Mailserver != null ? profile.Mailserver : "";
            // A stored port of 0 is shown as 25; any other value is shown as plain digits.
            this.tbServerPort.Text = profile.Mailserverport != 0 ? profile.Mailserverport.ToString("F0") : "25";
            this.tbUserName.Text = profile.Mailserveruser != null ? profile.Mailserveruser : "";
            this.tbPassword.Text = profile.Mailserverpassword != null ? profile.Mailserverpassword : "";
            this.tbFromAddress.Text = profile.Sendaddress != null ? profile.Sendaddress : "";
            this.cbSSL.IsChecked = profile.Mailserverssl;
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// The wheel steps the port by 1 when the pointer is more than 40 units right of the
        /// control's left edge, and by 10 otherwise. Going down never leaves it below 10; going up
        /// has no upper limit. Text that is not a whole number, such as an empty box, counts as 0.
        /// </summary>
        private void TbAPIPort_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            int value;
            int.TryParse(this.tbServerPort.Text, out value);
            Point p = Mouse.GetPosition((IInputElement)sender);
            if (e.Delta > 0)
            {
                if (p.X > 40)
                {
                    value = value + 1;
                }
                else
                {
                    value = value + 10;
                }
            }
            else
            {
                if (p.X > 40)
                {
                    value = value - 1;
                }
                else
                {
                    value = value - 10;
                }
                if (value < 10)
                {
                    value = 10;
                }
            }
            // For an int, "F0" gives plain digits with no group separators, which the digit filter
            // and int.Parse both accept.
            this.tbServerPort.Text = value.ToString("F0");
        }

        /// <summary>
        /// Despite the name, this takes KeyEventArgs; it rebuilds the text from its digit
        /// characters only, so "8a0" becomes "80" and text with no digits becomes empty.
        /// </summary>
        private void TbAPIPort_TextChanged(object sender, KeyEventArgs e)
        {
            string s = "";
            if (this.tbServerPort.Text != null)
            {
                for (int i = 0; i < this.tbServerPort.Text.Length; i++)
                {
                    char c = this.tbServerPort.Text[i];
                    if (c >= '0' && c <= '9')
                    {
                        s = s + c;
                    }
                }
            }
            this.tbServerPort.Text = s;
        }

        /// <summary>
        /// The test mail is sent from and addressed to the sender address typed in the box. A
        /// parse or address error is swallowed, so the dialog gives no feedback on bad input.
        /// </summary>
        private void bTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var smtpClient = new System.Net.Mail.SmtpClient(this.tbServerName.Text, int.Parse(this.tbServerPort.Text));
                smtpClient.SendCompleted += SmtpClient_SendCompleted;
                var credentials = new System.Net.NetworkCredential(this.tbUserName.Text, this.tbPassword.Text);
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = credentials;
                smtpClient.EnableSsl = this.cbSSL.IsChecked == true;
                // International delivery lets the server be sent non-ASCII addresses and headers
                // when it supports that.
                smtpClient.DeliveryFormat = System.Net.Mail.SmtpDeliveryFormat.International;
                smtpClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                smtpClient.Timeout = 10;
                System.Net.Mail.MailAddress fromAddress = new System.Net.Mail.MailAddress(this.tbFromAddress.Text);
                System.Net.Mail.MailAddress toAddress = new System.Net.Mail.MailAddress(this.tbFromAddress.Text);
                var message = new System.Net.Mail.MailMessage(fromAddress, toAddress)
                {
                    Subject = "Testmail from AxisAndOhs",
                    SubjectEncoding = Encoding.UTF8,
                    IsBodyHtml = false,
                    BodyEncoding = Encoding.UTF8,
                    Body = "Success"
                };
                // The message is passed as the user state so that SmtpClient_SendCompleted can
                // dispose it once sending ends.
                smtpClient.SendAsync(message, message);

            }
            catch
            {
            }
        }
        /// <summary>
        /// The handler ignores e.Error and e.Cancelled; it only disposes the message from the user
        /// state and the client from the sender.
        /// </summary>
        private void SmtpClient_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                ((System.Net.Mail.MailMessage)e.UserState).Dispose();
            }
            catch (Exception) { }
            try
            {
                ((System.Net.Mail.SmtpClient)sender).Dispose();
            }
            catch (Exception) { }
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                profile.Mailserver = this.tbServerName.Text;
                // If the port text is empty or too large for an int, int.Parse throws after
                // Mailserver is already stored; the later fields keep their old values and the
                // window stays open.
                profile.Mailserverport = int.Parse(this.tbServerPort.Text);
                profile.Mailserveruser = this.tbUserName.Text;
                profile.Mailserverpassword = this.tbPassword.Text;
                profile.Sendaddress = this.tbFromAddress.Text;
                // The cast assumes the box has a checked or unchecked state.
                profile.Mailserverssl = (bool)this.cbSSL.IsChecked;
                this.Close();
            }
            catch (Exception)
            {

            }
        }
    }
}
