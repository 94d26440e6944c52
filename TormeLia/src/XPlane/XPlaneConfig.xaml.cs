/*
 * A window that edits the X-Plane connection settings held on the shared Definitions instance. The
 * constructor copies the port, update counts, IP and path into the controls. Apply parses them
 * back and closes the window, and Close discards any edits.
 */
using System;
using System.Windows;
using System.Net;
using TormeLia;
using TormeLia.XPlane;
using TormeLia.SimConnectDefinitions;
using System.Windows.Forms;

namespace TormeLia.XPlane
{
	/// <summary>
	/// Interaction logic for XPlaneConfig.xaml
	/// </summary>
	public partial class XPlaneConfig : Window
	{
		Definitions profile = Definitions.Instance;
		public XPlaneConfig()
		{
			InitializeComponent();
			tbPort.Min = 1000;
			tbPort.Max = 65535;
			tbPort.SmallIncrement = 1;
			tbPort.LargeIncrement = 10;
			tbPort.Text = profile.XPlanePort.ToString();
			tbNumUpdates.Text = profile.XPlaneNumUpdate.ToString();
			tbStrUpdates.Text = profile.XPlaneStringUpdate.ToString();
			tbAddress.Text = profile.XPlaneIP;
			tbPath.Text = profile.XPlanePath;
		}

		private void bPath_Click(object sender, RoutedEventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				tbPath.Text = dialog.SelectedPath;
			}
		}

		/// <summary>
		/// The profile fields are written one at a time, so if a later integer parse fails, the IP
		/// and any fields set before it stay changed while the window stays open. Any parse
		/// failure, not only a bad IP, shows the same message for 3 seconds.
		/// </summary>
		private void bApply_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				IPAddress ipa = IPAddress.Parse(tbAddress.Text);
				profile.XPlaneIP = ipa.ToString();
				profile.XPlanePort = Int32.Parse(tbPort.Text);
				profile.XPlaneNumUpdate = Int32.Parse(tbNumUpdates.Text);
				profile.XPlaneStringUpdate = Int32.Parse(tbStrUpdates.Text);
				profile.XPlanePath = tbPath.Text;
				Close();
			}
			catch
			{
				TimedMessageBox.ShowDialog(this, "Invalid IP Address!", 3);
			}
		}

		private void BClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void tbPort_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{

		}
	}
}
