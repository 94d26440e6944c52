/*
 * Shows a window listing the voice names handed in by the caller. On confirmation, it copies the
 * registry tokens of the selected voices from the OneCore voice branch under HKEY_LOCAL_MACHINE
 * into the SAPI voice branch. The copy method records any failure in a field instead of throwing.
 * The button handler reads that field right after the call to choose between an
 * administrator-rights message and a restart prompt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace TormeLia.VoiceControl {
    /// <summary>
    /// Interaction logic for CopyWinRTVoices.xaml
    /// </summary>
    public partial class CopyWinRTVoices : Window
    {
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// The window's own copy of the caller's list, filled once in the constructor and shown in
        /// the list box each time the window loads.
        /// </summary>
        private List<string> WinRTVoices = new List<string>();
        /// <summary>
        /// Set by CopySpeechRegistryEntryFromOneCore and only meaningful directly after that call.
        /// </summary>
        private bool copyFailed;

        public CopyWinRTVoices(List<string> winRtVoiceNames)
        {
            InitializeComponent();
            Topmost = Definitions.Instance.BringToFront;
            WinRTVoices.AddRange(winRtVoiceNames);
            this.Loaded += CopyWinRTVoices_Loaded;
        }

        private void CopyWinRTVoices_Loaded(object sender, RoutedEventArgs e)
        {
            // Cleared first so a second Loaded event doesn't add every name twice.
            lbVoices.Items.Clear();
            foreach (string vi in WinRTVoices)
            {
                lbVoices.Items.Add(vi);
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Copies the registry entries of the selected voices from
        /// the OneCore branch to the SAPI branch to make them accessible.
        /// </summary>
        public void CopySpeechRegistryEntryFromOneCore()
        {
            if (lbVoices.SelectedItems == null)
                return;

            // The selected entries are strings that are compared to OneCore token subkey names by
            // exact, case-sensitive match.
            var requestedVoices = new List<string>();
            foreach (object itm in lbVoices.SelectedItems)
            {
                requestedVoices.Add(itm.ToString());
            }

            // Reset before each attempt; any exception inside the try, such as missing rights,
            // sets it to true, and keys created before the failure remain in the SAPI branch.
            copyFailed = false;
            try
            {
                // Opening the destination with FullControl needs administrative rights; without
                // them an exception is thrown and caught below, which records the failure so
                // the caller can report it.
                using (RegistryKey rootKeyOrig = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Speech_OneCore\\Voices\\Tokens"))
                using (RegistryKey rootKeyDest = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Speech\\Voices\\Tokens", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    // Is Speech_OneCore present ?
                    if (rootKeyOrig != null)
                    {
                        foreach (string subKeyName in rootKeyOrig.GetSubKeyNames())
                        {
                            // A voice is copied only when it was selected and has no token under
                            // the SAPI branch yet, so existing SAPI tokens are not overwritten and
                            // a repeat run adds nothing for voices already present.
                            if (requestedVoices.Contains(subKeyName.ToString()) && rootKeyDest.OpenSubKey(subKeyName) == null)
                            {
                                RegistryKey subKeyDest = rootKeyDest.CreateSubKey(subKeyName);
                                foreach (string valueName in rootKeyOrig.OpenSubKey(subKeyName).GetValueNames())
                                {
                                    object val = rootKeyOrig.OpenSubKey(subKeyName).GetValue(valueName);
                                    if (val is string)
                                    {
                                        // String.Replace is case-sensitive, so only paths spelled
                                        // exactly C:\WINDOWS are rewritten to %windir%; the value
                                        // kind read next is reused unchanged.
                                        val = (val as string).Replace("C:\\WINDOWS", "%windir%");
                                    }
                                    var valKind = rootKeyOrig.OpenSubKey(subKeyName).GetValueKind(valueName);
                                    subKeyDest.SetValue(valueName, val, valKind);
                                }
                                // Only one level of subkeys below each token is copied, together
                                // with their values; anything nested deeper is not carried over.
                                foreach (string subSubKeyName in rootKeyOrig.OpenSubKey(subKeyName).GetSubKeyNames())
                                {
                                    RegistryKey subSubKeyDest = subKeyDest.CreateSubKey(subSubKeyName);
                                    foreach (string valueName in rootKeyOrig.OpenSubKey(subKeyName).OpenSubKey(subSubKeyName).GetValueNames())
                                    {
                                        object val = rootKeyOrig.OpenSubKey(subKeyName).OpenSubKey(subSubKeyName).GetValue(valueName);
                                        var valKind = rootKeyOrig.OpenSubKey(subKeyName).OpenSubKey(subSubKeyName).GetValueKind(valueName);
                                        // Values named SayAsSupport are left out of the copied
                                        // subkeys.
                                        if (valueName != "SayAsSupport")
                                            subSubKeyDest.SetValue(valueName, val, valKind);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { copyFailed = true; }
        }

        private void bHack_Click(object sender, RoutedEventArgs e)
        {
            if(AaoMessageBox.Show(this, "Do you really want to add your WinRT voices to SAPI?", "AxisAndOhs", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                CopySpeechRegistryEntryFromOneCore();
                if (copyFailed)
                {
                    AaoMessageBox.Show(this, "The voices could not be copied to SAPI.\nPlease run the program with administrative rights and try again.", "AxisAndOhs", MessageBoxButton.OK);
                    return;
                }
                // The window closes only when the final message returns OK.
                if (AaoMessageBox.Show(this, "Done!\nPlease restart your computer now.", "AxisAndOhs", MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    Close();
                }
            }
        }
    }
}
