/*
 * Enumerations for the desktop FIP system: IMAGE_REQUESTER tells which kind of FIP asked for an
 * image, and GAUGE_STATE_ACTION lists the window, layout, visibility and refresh commands applied
 * to the gauge handler and its FIPs.
 */
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using TormeLia.Helpers;
using TormeLia.SimConnectDefinitions;
using TormeLia.Scripting;
using TormeLia.VirtualGauges;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Collections.Concurrent;

namespace TormeLia
{
    public enum IMAGE_REQUESTER {
        DESKTOP_FIP,
        WEB_FIP,
        HARDWARE_FIP
    }

    public enum GAUGE_STATE_ACTION { 
        MINIMIZE_HANDLER, 
        MAXIMIZE_HANDLER, 
        MINIMIZE_FIPS, 
        MAXIMIZE_FIPS, 
        TOGGLE_FIPS, 
        RELOAD_LAYOUT, 
        NEXT_LAYOUT, 
        PREVIOUS_LAYOUT, 
        HIDE_FIP, 
        SHOW_FIP,
        REFRESH,
        FIP_IN_LVAR
    }
}
