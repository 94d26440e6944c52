using System;

namespace TormeLia
{
    /// <summary>
    /// Great-circle maths on a spherical earth: distances in feet, bearings in degrees
    /// (0..360, true), FindPointAtDistanceFrom takes its distance in nautical miles like the
    /// distances the scripts and maps work with.
    /// </summary>
    public static class GeoCalc
    {
        public const double EarthRadiusKm = 6371.0;
        public const double FeetInKm = 3280.839895;

        public static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static double RadiansToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        public static double distanceFeet(GeoLocation from, GeoLocation to)
        {
            return distanceFeet(from.Latitude, from.Longitude, to.Latitude, to.Longitude);
        }

        /// <summary>
        /// Haversine distance between two points given in degrees.
        /// </summary>
        public static double distanceFeet(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = DegreesToRadians(lat2 - lat1);
            double dLon = DegreesToRadians(lon2 - lon1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(DegreesToRadians(lat1)) * Math.Cos(DegreesToRadians(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return EarthRadiusKm * c * FeetInKm;
        }

        public static double degreeBearing(GeoLocation from, GeoLocation to)
        {
            return degreeBearing(from.Latitude, from.Longitude, to.Latitude, to.Longitude);
        }

        /// <summary>
        /// Initial true course from the first point to the second, 0..360 degrees.
        /// </summary>
        public static double degreeBearing(double lat1, double lon1, double lat2, double lon2)
        {
            double phi1 = DegreesToRadians(lat1);
            double phi2 = DegreesToRadians(lat2);
            double dLon = DegreesToRadians(lon2 - lon1);
            double y = Math.Sin(dLon) * Math.Cos(phi2);
            double x = Math.Cos(phi1) * Math.Sin(phi2) - Math.Sin(phi1) * Math.Cos(phi2) * Math.Cos(dLon);
            return (RadiansToDegrees(Math.Atan2(y, x)) + 360.0) % 360.0;
        }

        /// <summary>
        /// Signed difference from the first heading to the second, -180..180 degrees.
        /// </summary>
        public static double GetAngleBetween(double from, double to)
        {
            double diff = (to - from) % 360.0;
            if (diff > 180.0) diff -= 360.0;
            if (diff < -180.0) diff += 360.0;
            return diff;
        }

        public static GeoLocation FindPointAtDistanceFrom(GeoLocation start, double bearingDegrees, double distanceNm)
        {
            return FindPointAtDistanceFrom(start, bearingDegrees, distanceNm, start.Altitude);
        }

        /// <summary>
        /// Destination reached from start on the given true bearing after distanceNm along the
        /// great circle; the new point gets the given altitude.
        /// </summary>
        public static GeoLocation FindPointAtDistanceFrom(GeoLocation start, double bearingDegrees, double distanceNm, double altitude)
        {
            double phi1 = DegreesToRadians(start.Latitude);
            double lambda1 = DegreesToRadians(start.Longitude);
            double brg = DegreesToRadians(bearingDegrees);
            double delta = distanceNm * Definitions.NmInFeet / (EarthRadiusKm * FeetInKm);
            double phi2 = Math.Asin(Math.Sin(phi1) * Math.Cos(delta) + Math.Cos(phi1) * Math.Sin(delta) * Math.Cos(brg));
            double lambda2 = lambda1 + Math.Atan2(Math.Sin(brg) * Math.Sin(delta) * Math.Cos(phi1), Math.Cos(delta) - Math.Sin(phi1) * Math.Sin(phi2));
            double lon = (RadiansToDegrees(lambda2) + 540.0) % 360.0 - 180.0;
            return new GeoLocation(RadiansToDegrees(phi2), lon, altitude);
        }

        /// <summary>
        /// Traffic advisory state of another aircraft: RA within 2 NM and 600 ft, TA within 6 NM
        /// and 1200 ft, else NONE.
        /// </summary>
        public static TCASRES GetTCAS(GeoLocation own, GeoLocation other)
        {
            double distNm = distanceFeet(own, other) / Definitions.NmInFeet;
            double vert = Math.Abs(own.Altitude - other.Altitude);
            if (distNm < 2.0 && vert < 600.0)
            {
                return TCASRES.RA;
            }
            if (distNm < 6.0 && vert < 1200.0)
            {
                return TCASRES.TA;
            }
            return TCASRES.NONE;
        }
    }
}
