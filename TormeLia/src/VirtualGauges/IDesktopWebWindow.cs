/*
 * Contract for a desktop web window: integer position and size, an id and a DesktopWebDef, lock,
 * topmost and visibility switches, Navigate, and an OnLocationChange event carrying a
 * DesktopFipLocationChangeParam.
 */
using System;
using Microsoft.Web.WebView2.Wpf;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using TormeLia.Scripting;

namespace TormeLia.VirtualGauges
{
    public interface IDesktopWebWindow {
        event EventHandler<DesktopFipLocationChangeParam> OnLocationChange;
        int myId {get;set;}
        int iTop {get;set;}
        int iLeft {get;set;}
        int iWidth {get;set;}
        int iHeight {get;set;}
        bool PositionChanged {get;}
        DesktopWebDef myDefinition {get;set;}
        void Navigate();
        void SetLockMode(bool mode);
        void SetTopMostMode(bool mode);
        void SetVisibility(bool mode);
	  }
    }
