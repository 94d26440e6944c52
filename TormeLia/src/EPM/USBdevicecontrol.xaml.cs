/*
 * A row control that shows a device label and a checkbox for its EPM state. The caption reads "EPM
 * on" or "EPM off" to match the checkbox. EPMManager reads cbEPMOn and device directly when
 * applying.
 */
using System.Windows.Controls;

namespace TormeLia.EPM
{
	/// <summary>
	/// Interaction logic for USBdevicecontrol.xaml
	/// </summary>
	public partial class USBdeviceControl : UserControl
	{
		public USBDevice device;
		Definitions profile = Definitions.Instance;

		public delegate void ControlChecked(USBDevice _args);

		public USBdeviceControl(USBDevice dev)
		{
			InitializeComponent();
			device = dev;
			lbDevice.FontSize = 14;
			lbDevice.Content = dev.DisplayString;
			cbEPMOn.IsChecked = dev.EPMEnabled;
		}

		private void CbEPMOn_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			cbEPMOn.Content = "EPM on";
		}

		private void CbEPMOn_Unchecked(object sender, System.Windows.RoutedEventArgs e)
		{
			cbEPMOn.Content = "EPM off";
		}
	}
}
