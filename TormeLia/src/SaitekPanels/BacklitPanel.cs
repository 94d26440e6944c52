using HidLibrary;
using System.Collections.Generic;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Drives one backlit information panel: 24 tiles in three rows of eight, each lit black, red,
    /// green or yellow by the "(&gt;BIP:bip:led)" script targets through SetTile. It has no input.
    /// The feature report is the report id, then one green byte per row, then one red byte per
    /// row, one bit per tile; yellow lights both.
    /// </summary>
    public class BacklitPanel : SaitekPanel
    {
        public const int TileCount = 24;
        const byte ReportId = 0xB8;

        /// <summary>
        /// Colour per tile as BipScriptItem lists them: 0 black, 1 red, 2 green, 3 yellow.
        /// </summary>
        private readonly int[] tiles = new int[TileCount];

        public BacklitPanel(HidDevice device, bool hasDisplay, bool hasInput) : base(device, hasDisplay, hasInput)
        {
            firstOutput = true;
        }

        /// <summary>
        /// Sets one tile's colour; the display timer writes it on its next tick. Tiles outside 0 to
        /// 23 and colours outside 0 to 3 are ignored.
        /// </summary>
        public void SetTile(int tile, int color)
        {
            if (tile < 0 || tile >= TileCount || color < 0 || color > 3)
                return;
            tiles[tile] = color;
        }

        protected override void SetDisplayBuffer()
        {
            for (int x = 0; x < displayBuffer.Length; x++)
            {
                displayBuffer[x] = 0;
            }
            displayBuffer[0] = ReportId;

            for (int i = 0; i < TileCount; i++)
            {
                int row = i / 8;
                byte bit = (byte)(1 << (i % 8));
                // bit 1 of the colour is green, bit 0 is red
                if ((tiles[i] & 2) != 0)
                    displayBuffer[1 + row] |= bit;
                if ((tiles[i] & 1) != 0)
                    displayBuffer[4 + row] |= bit;
            }
        }

        protected override void ClearDisplay()
        {
            for (int x = 1; x < displayBuffer.Length; x++)
            {
                displayBuffer[x] = 0;
            }
            displayBuffer[0] = ReportId;
            device.WriteFeatureData(displayBuffer);
        }

        protected override void TurnOffDisplay()
        {
            for (int i = 0; i < TileCount; i++)
            {
                tiles[i] = 0;
            }
            ClearDisplay();
        }

        /// <summary>
        /// Resends the tiles after the device comes back.
        /// </summary>
        protected override void Revive()
        {
            firstOutput = true;
        }

        protected override void ShutDown() { }

        // No input on this device.
        protected override void ProcessInput(byte[] data) { }

        public override List<SaitekEvent> GetDefaultAssignments()
        {
            return new List<SaitekEvent>();
        }

        public override List<SaitekVariable> GetAvailableVariables()
        {
            return new List<SaitekVariable>();
        }
    }
}
