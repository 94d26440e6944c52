/*
 * Shows one row per system of the configuration that has consequences. Reset clears every system
 * in the configuration. Reset selected clears only the checked rows. Reload stops the row timers
 * and rebuilds the rows, and closing the window stops every row timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using TormeLia.Scripting;
using Newtonsoft.Json;


namespace TormeLia.WearAndTear
{
	/// <summary>
	/// Interaction logic for WTStatus.xaml
	/// </summary>
	public partial class WTStatus : Window
	{
		private WTConfig currentConfig;

		public WTStatus(WTConfig currentConfig)
		{
			InitializeComponent();
			Loaded += WTStatus_Loaded;
			Closing += WTStatus_Closing;
			this.currentConfig = currentConfig;
		}

		private void WTStatus_Closing(object sender, CancelEventArgs e)
		{
			// The cast holds because PopulatePanel adds only WTSystemControl rows.
			foreach (Object child in sysPanel.Children)
			{
				((WTSystemControl)child).Close();
			}
		}

		private void WTStatus_Loaded(object sender, RoutedEventArgs e)
		{
			PopulatePanel();
		}

		private void PopulatePanel()
		{
			sysPanel.Children.Clear();
			if (this.currentConfig != null && this.currentConfig.systems != null)
			{
				foreach (WTSystem sys in this.currentConfig.systems)
				{
					// Systems without consequences get no row.
					if (sys.consequences != null && sys.consequences.Count > 0)
					{
						WTSystemControl sControl = new WTSystemControl(sys);
						sysPanel.Children.Add(sControl);
					}
				}
			}
		}

		private void bReset_Click(object sender, RoutedEventArgs e)
		{
			if (this.currentConfig != null && this.currentConfig.systems != null)
			{
				foreach (WTSystem sys in this.currentConfig.systems)
				{
					// Also resets systems that have no row in the panel.
					sys.Reset();
				}
			}
		}

		private void bClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void bResetSelected_Click(object sender, RoutedEventArgs e)
		{
			foreach (Object child in sysPanel.Children)
			{
				((WTSystemControl)child).Reset();
			}
		}

		private void bReload_Click(object sender, RoutedEventArgs e)
		{
			foreach (Object child in sysPanel.Children)
			{
				((WTSystemControl)child).Close();
			}
			PopulatePanel();
		}
	}
}
