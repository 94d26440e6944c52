/*
 * A Saitek panel type with no behaviour of its own. It offers no default assignments or variables,
 * ignores incoming reports, and leaves its display, turn-off and shutdown hooks empty. Only the
 * inherited firstInput and firstOutput flags are touched.
 */
using HidLibrary;using System;

using System.Collections.Generic;




using System.Windows;



namespace TormeLia.SaitekPanels
{
    public class FlightInformationPanel : SaitekPanel
    {
        public FlightInformationPanel(HidDevice device,string baseFolder):base(device,false,false)
        {
            firstInput = true;
            firstOutput = true;
        }

        /// <summary>
        /// Revival sets both flags back to true, the same state as right after construction.
        /// </summary>
        protected override void Revive()
        {
            firstInput = true;
            firstOutput = true;
        }

        public override List<SaitekEvent> GetDefaultAssignments()
        {
            return new List<SaitekEvent>();
        }

        public override List<SaitekVariable> GetAvailableVariables()
        {
            return new List<SaitekVariable>();
        }

       

       

        protected override void ClearDisplay()
        {
            return;
        }

        protected override void ProcessInput(byte[] data)
        {
            return;
        }

        protected override void SetDisplayBuffer()
        {
            return;
        }

        protected override void TurnOffDisplay()
        {
            return;
        }
        
        protected override void ShutDown()
        {
            
        }
    }
}
