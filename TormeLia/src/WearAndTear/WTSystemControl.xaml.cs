/*
 * A status row for one system: its name, its wear percent and a wear bar. A DispatcherTimer
 * refreshes it every second, from Loaded until Close. Reset acts only when the row's checkbox is
 * checked.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using System;
using TormeLia.Scripting;
using System.Windows.Media;
using System.Globalization;
using System.Net.Mime;


namespace TormeLia.WearAndTear
{
	/// <summary>
	/// Interaction logic for WTSystemControl.xaml
	/// </summary>
	public partial class WTSystemControl : UserControl
	{
		private WTSystem wtSys;
		private DispatcherTimer updateTimer;
		public WTSystemControl(WTSystem wtSys)
		{
			InitializeComponent();
			this.Loaded += WTSystemControl_Loaded;
			this.wtSys = wtSys;
			updateTimer = new DispatcherTimer();
			updateTimer.Interval = new TimeSpan(0, 0, 1);
			updateTimer.Tick += UpdateTimer_Tick;
			// Fills the row at once instead of waiting the first second.
			UpdateTimer_Tick(null, null);
			if (this.wtSys.consequences == null || this.wtSys.consequences.Count == 0)
			{
				cbSelected.Visibility = System.Windows.Visibility.Hidden;
				lbSysStatePercent.Visibility = System.Windows.Visibility.Hidden;
				statusBackGround.Visibility = System.Windows.Visibility.Hidden;
				statusForeGround.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		private void UpdateTimer_Tick(object sender, EventArgs e)
		{
			this.lbSysName.Content = this.wtSys.description;
			// Six decimals: 12.5 shows as "12.500000%".
			this.lbSysStatePercent.Content = this.wtSys.stateOfWearPercent.ToString("F6", CultureInfo.InvariantCulture) + "%";
			// Maps 0..100% onto 230 units, so 50% gives 115.
			this.statusForeGround.Width = (this.wtSys.stateOfWearPercent / 100.0) * 230.0;
			if (this.wtSys.consequences != null)
			{
				foreach (WTConsequence conseq in this.wtSys.consequences)
				{
					// Red once wear passes a threshold by more than 5, which ends the loop; yellow
					// above threshold minus 10. At threshold 50, wear 41 to 55 is yellow and above
					// 55 is red.
					if (this.wtSys.stateOfWearPercent > (conseq.thresholdMin + 5))
					{
						this.statusForeGround.Fill = Brushes.Red;
						break;
					}
					if (this.wtSys.stateOfWearPercent > (conseq.thresholdMin - 10))
						this.statusForeGround.Fill = Brushes.Yellow;
				}
			}
		}

		private void WTSystemControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.updateTimer.Start();
		}

		public void Close()
		{
			this.updateTimer.Stop();

		}

		public void Reset()
		{
			if (cbSelected.IsChecked.Value)
			{
				this.wtSys.Reset();
			}
		}
	}
}
