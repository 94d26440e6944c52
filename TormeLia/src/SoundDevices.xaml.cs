/*
 * Fills the list with an entry for the default device and then with each output device the system
 * reports, each shown with its index.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using NAudio.Wave;

namespace TormeLia
{
    /// <summary>
    /// Lists the sound output devices with the number scripts use to pick one (-1 is the
    /// system default).
    /// </summary>
    public partial class SoundDevices : Window
    {
        [DllImport("winmm.dll")]
        private static extern int waveOutGetNumDevs();
        [DllImport("winmm.dll", CharSet = CharSet.Auto)]
        private static extern int waveOutGetDevCaps(IntPtr deviceID, out WaveOutCapabilities waveOutCaps, int waveOutCapsSize);

        public SoundDevices()
        {
            InitializeComponent();
            lbDevices.Items.Add("-1: Default device");
            try
            {
                int count = waveOutGetNumDevs();
                for (int i = 0; i < count; i++)
                {
                    // A device whose capability query returns nonzero is left out, so the numbers
                    // can have gaps; an exception leaves the list as far as it got.
                    if (waveOutGetDevCaps((IntPtr)i, out WaveOutCapabilities caps, Marshal.SizeOf(typeof(WaveOutCapabilities))) == 0)
                    {
                        lbDevices.Items.Add(i.ToString() + ": " + caps.ProductName);
                    }
                }
            }
            catch { }
        }
    }
}
