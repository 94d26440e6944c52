/*
 * Dialog for the SimBrief user name stored on Definitions. Loading shows the current name. Test
 * sends a GET request to SimBriefUrl plus the typed name plus "&json=1" and reports the user_id
 * found under "params". Apply stores the typed name and closes. Testing never stores anything.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;

namespace TormeLia
{
    public partial class SimBriefSettings : Window
    {
        private Definitions profile = Definitions.Instance;

        public SimBriefSettings()
        {
            InitializeComponent();
            this.Loaded += GlobalSettings_Loaded;
        }

        private void GlobalSettings_Loaded(object sender, RoutedEventArgs e)
        {
             this.tbUserName.Text = profile.SimBriefUser == null ? "" : profile.SimBriefUser;
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The typed name is appended directly, so the configured base URL has to end where
                // the user name belongs.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Definitions.Instance.SimBriefUrl + this.tbUserName.Text + "&json=1");
                request.Method = "GET";
                request.ContentType = "application/json";


                using (var reader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    JObject jobj = JsonConvert.DeserializeObject<JObject>(reader.ReadToEnd());


                    // The success label appears only if "params" contains a user_id property. If
                    // the response parses but lacks it, the label is left unchanged.
                    foreach (JToken result in jobj["params"])
                    {
                        // The children of a JObject are JProperty tokens, so this cast holds when
                        // "params" is an object.
                        JProperty res = (JProperty)result;
                        if(res.Name.Equals("user_id"))
                        {
                            this.lbWsTest.Content = "WebService OK, received data for user_id: " + res.Value;
                            this.lbWsTest.Foreground = Brushes.LawnGreen;
                            this.lbWsTest.Visibility = Visibility.Visible;
                            break;
                        }
                    }
                }
                
            }
            catch
            {
                // This catches any failure: a network error, an HTTP error status (which
                // GetResponse throws as an exception), invalid JSON, or a missing "params".
                this.lbWsTest.Content = "WebService failed!";
                this.lbWsTest.Foreground = Brushes.Red;
                this.lbWsTest.Visibility = Visibility.Visible;
            }
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                profile.SimBriefUser = this.tbUserName.Text;
                this.Close();
            } catch { }
        }
    }
}
