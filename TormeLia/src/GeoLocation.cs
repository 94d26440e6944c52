using System;

namespace TormeLia
{
    /// <summary>
    /// A point on the earth (degrees, altitude in feet) with what the flight plan, AI route and
    /// map code attach to it: ident, waypoint type, heading, speeds and the map pen/brush.
    /// </summary>
    public class GeoLocation
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public double AltAGL;
        public double Heading;
        public double AirSpeed;
        public double VerticalSpeed;
        public int OnGround;
        public String Icao;
        public String Description;
        public System.Drawing.Pen myPen;
        public System.Drawing.Brush myBrush;

        public GeoLocation()
        {
        }

        public GeoLocation(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public GeoLocation(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public GeoLocation clone()
        {
            return (GeoLocation)MemberwiseClone();
        }
    }
}
