/*
 * Reads a plain-text saved flight and collects the waypoints of its first ATC active or requested
 * flight plan section as GeoLocation entries. The constructor scans for either section name, then
 * reads until a line holding '[' starts another section, splitting each waypoint key's value on
 * commas. Coordinate text is converted from degrees, minutes and optional seconds to signed
 * decimal degrees, and altitude to a whole number.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;

using System.Globalization;
using System.Text;

namespace TormeLia
{
    public class SavedSimText
    {
        public List<GeoLocation> waypoints = new List<GeoLocation>();

        public SavedSimText(string filename)
        {
            // Encoding.Default is only the fallback; a byte order mark at the start of the file
            // selects the encoding instead.
            using (StreamReader sr = new StreamReader(filename, Encoding.Default, true))
            {
                string line;
                bool hitNextSection = false;
                // Once hitNextSection is set the outer loop stops, so only the first matching
                // section is read even if the other name appears later.
                while ((line = sr.ReadLine()) != null && !hitNextSection)
                {
                    // The case-insensitive substring test finds the section header anywhere in the
                    // line.
                    if (!line.ToLower().Contains("ATC_ActiveFlightPlan.0".ToLower()) &&
                    !line.ToLower().Contains("ATC_RequestedFlightPlan.0".ToLower()))
                        continue;
                    line = sr.ReadLine();
                    while (line != null && !hitNextSection)
                    {
                        // Remove commented portion of line
                        if (!(line.Trim().StartsWith("//") || line.Trim().StartsWith(";")))
                        {
                            // Lines whose trimmed text starts with // or ; are skipped whole; here
                            // a mid-line // cuts off the rest of the line.
                            if (line.Contains("//"))
                            {
                                line = line.Substring(0, line.IndexOf("//"));
                            }

                            if (line.Contains("["))
                            {
                                // Any '[' left after comment stripping ends collection; the
                                // continue skips the next read and the inner loop condition then
                                // exits.
                                hitNextSection = true;
                                continue;
                            }

                            string[] keyrem = line.Split(new char[] { '=' });
                            // The line must split into exactly two parts on '=', so a value that
                            // itself contains '=' is ignored; the key test is case-insensitive.
                            if (keyrem.Length == 2 && keyrem[0].ToLower().Contains("waypoint.".ToLower()))
                            {
                                string[] waypoints = keyrem[1].Split(new char[] { ',' });
                                GeoLocation geoLocation = new GeoLocation();

                                // Fields are taken by position: index 3 is the Icao and 5 to 7 are
                                // latitude, longitude and altitude, so fewer than eight fields
                                // throws IndexOutOfRangeException.
                                geoLocation.Icao = waypoints[3];
                                geoLocation.Latitude = ParseLatitude(waypoints[5].Trim());
                                geoLocation.Longitude = ParseLongitude(waypoints[6].Trim());
                                geoLocation.Altitude = ParseAltitude(waypoints[7].Trim());

                                this.waypoints.Add(geoLocation);
                            }
                        }
                        line = sr.ReadLine();
                    }
                }
            }
        }

        public double ParseLatitude(string latStr)
        {
            double lat = 0;
            // Entity forms are turned into the degree, minute and second marks before splitting on
            // spaces.
            string[] parts = latStr.Replace("&#xB0;", "°").Replace("&apos;", "'").Replace("&quot;", "\"").Split(new char[] { ' ' });
            // The first token loses its first character (the hemisphere letter) and its last (the
            // degree sign); N47° 30' 36.00" gives 47 + 30/60 + 36/3600 = 47.51.
            lat = double.Parse(parts[0].Substring(1, parts[0].Length - 2), System.Globalization.CultureInfo.InvariantCulture);
            lat += (double.Parse(parts[1].Substring(0, parts[1].Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 60.0);
            // Seconds are optional; with two tokens the value stops at minutes.
            if (parts.Length > 2)
            {
                lat += (double.Parse(parts[2].Substring(0, parts[2].Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 60.0 / 60.0);
            }
            // The sign comes from the hemisphere letter, so S47° 30' gives -47.5.
            if (parts[0].ToLower().StartsWith("s"))
            {
                lat *= -1;
            }
            return lat;
        }

        public double ParseLongitude(string lonStr)
        {
            double lon = 0;
            string[] parts = lonStr.Replace("&#xB0;", "°").Replace("&apos;", "'").Replace("&quot;", "\"").Split(new char[] { ' ' });
            lon = double.Parse(parts[0].Substring(1, parts[0].Length - 2), System.Globalization.CultureInfo.InvariantCulture);
            lon += (double.Parse(parts[1].Substring(0, parts[1].Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 60.0);
            if (parts.Length > 2)
            {
                lon += (double.Parse(parts[2].Substring(0, parts[2].Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 60.0 / 60.0);
            }
            // Only a leading W negates the result, so W122° 15' gives -122.25 and any other letter
            // stays positive.
            if (parts[0].ToLower().StartsWith("w"))
            {
                lon *= -1;
            }
            return lon;
        }

        public double ParseAltitude(string altStr)
        {
            double alt = 0;
            int end = altStr.IndexOf('.');
            // Skips the first character, which is read as the sign, and cuts at the first '.',
            // dropping the fraction: +001500.75 parses as 1500.
            string altNumb = altStr.Substring(1, end - 1);
            // Only failures inside this block are caught, and they leave the altitude at 0.
            try
            {
                alt = int.Parse(altNumb);
                // The sign is read from the untrimmed string because the substring already skipped
                // that character.
                if (altStr.StartsWith("-"))
                {
                    alt *= -1;
                }
            }
            catch
            {

            }

            return alt;
        }
    }
}
