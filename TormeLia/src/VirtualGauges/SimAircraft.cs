/*
 * Refreshes an aircraft's inherited loc in place with new position, altitude, heading, airspeed
 * and vertical speed values.
 */
using System;

namespace TormeLia.VirtualGauges
{
    public class SimAircraft : SimFacility
    {
        public void Update(Double lat, Double lon, Double alt, Double altAGL, Double hdg, Double ias, Double vs)
        {
            this.loc.Latitude = lat;
            this.loc.Longitude = lon;
            this.loc.Altitude = alt;
            this.loc.Heading = hdg;
            this.loc.AltAGL = altAGL;
            this.loc.AirSpeed = ias;
            this.loc.VerticalSpeed = vs;
            // Stamps the update time in local-clock ticks.
            this.lastUpdatedTicks = DateTime.Now.Ticks;
        }
    }
}
