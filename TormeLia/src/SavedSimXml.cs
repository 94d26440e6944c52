/*
 * Loads an XML saved flight and collects the waypoints of the first section named
 * ATC_RequestedFlightPlan.0 or ATC_ActiveFlightPlan.0 as GeoLocation entries. The constructor
 * opens the file with shared read-write access in a five-pass loop that sleeps 250 ms after a
 * failed load. It then walks the Section elements and their Property children whose Name holds
 * waypoint. Each comma-split Value goes through degree, minute and second conversion, giving
 * signed decimal degrees and a whole-number altitude.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Threading;
using System.Collections.Generic;

using System.Globalization;
using System.Text;

namespace TormeLia
{
    public class SavedSimXml
    {
        private XmlDocument fltdoc;
        public List<GeoLocation> waypoints = new List<GeoLocation>();

        public SavedSimXml(string filename)
        {
            // Counts loop passes; a pass that throws while opening or parsing sleeps 250 ms before
            // the next one.
            int try_count = 0;
            while (try_count < 5)
            {
                // Wait for file to exist and be ready to read by another thread
                // Using try/catch because File.Exists appears to only rule if the
                // full file is there, but the file may still be incomplete
                try_count++;
                try
                {
                    // FileShare.ReadWrite lets the open succeed while another process still holds
                    // the file open for writing.
                    using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader sr = new StreamReader(fs, Encoding.UTF8, true))
                        {
                            this.fltdoc = new XmlDocument();
                            // A parse error on an incomplete file throws here and lands in the
                            // catch below.
                            this.fltdoc.Load(sr);
                        }
                    }
                }
                catch
                {
                    Thread.Sleep(250);
                }

            }

            //<Section Name="ATC_RequestedFlightPlan.0">

            foreach (XmlElement section in this.fltdoc.SelectNodes("/SimBase.Document/Flight.Sections/Section"))
            {
                // Names are compared exactly and case-sensitively, and the break after the first
                // match means only one section is read.
                if (section.GetAttribute("Name").Equals("ATC_RequestedFlightPlan.0") || section.GetAttribute("Name").Equals("ATC_ActiveFlightPlan.0"))
                {
                    foreach (XmlElement prop in section.SelectNodes("Property"))
                    {
                        // Contains is case-sensitive here, so only a lowercase waypoint. in the
                        // Name matches.
                        if (prop.GetAttribute("Name").Contains("waypoint."))
                        {
                            string val = prop.GetAttribute("Value").Trim();
                            if (val != null)
                            {
                                string[] parts = val.Split(new char[] { ',' });
                                GeoLocation geoLocation = new GeoLocation();

                                // Fields are used by position: 3 for the Icao and 5 to 7 for
                                // latitude, longitude and altitude; fewer than eight parts throws
                                // IndexOutOfRangeException.
                                geoLocation.Icao = parts[3].Trim();
                                geoLocation.Latitude = ParseLatitude(parts[5].Trim());
                                geoLocation.Longitude = ParseLongitude(parts[6].Trim());
                                geoLocation.Altitude = ParseAltitude(parts[7].Trim());

                                this.waypoints.Add(geoLocation);
                            }
                        }
                    }
                    break;
                }
            }
        }

        public double ParseLatitude(string latStr)
        {
            double lat = 0;
            // Entity forms are mapped to the degree, minute and second marks before the value is
            // split on spaces.
            string[] parts = latStr.Replace("&#xB0;", "°").Replace("&apos;", "'").Replace("&quot;", "\"").Split(new char[] { ' ' });
            // Drops the hemisphere letter and the degree sign: S33° 52' 12.00" gives 33 + 52/60 +
            // 12/3600 = 33.87, negated below to -33.87.
            lat = double.Parse(parts[0].Substring(1, parts[0].Length - 2), System.Globalization.CultureInfo.InvariantCulture);
            lat += (double.Parse(parts[1].Substring(0, parts[1].Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 60.0);
            // The seconds token is optional; two tokens stop at minutes.
            if (parts.Length > 2)
            {
                lat += (double.Parse(parts[2].Substring(0, parts[2].Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 60.0 / 60.0);
            }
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
            // E151° 12' gives 151 + 12/60 = 151.2; a leading W would negate it below.
            lon = double.Parse(parts[0].Substring(1, parts[0].Length - 2), System.Globalization.CultureInfo.InvariantCulture);
            lon += (double.Parse(parts[1].Substring(0, parts[1].Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 60.0);
            if (parts.Length > 2)
            {
                lon += (double.Parse(parts[2].Substring(0, parts[2].Length - 1), System.Globalization.CultureInfo.InvariantCulture) / 60.0 / 60.0);
            }
            // Any hemisphere letter other than W leaves the value positive.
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
            // The first character is skipped as the sign and the text is cut at the first '.':
            // -000250.50 yields 000250, which parses as 250 and becomes -250. The fraction is
            // dropped, not rounded.
            string altNumb = altStr.Substring(1, end - 1);
            // A failed integer parse is swallowed and the altitude stays 0.
            try
            {
                alt = int.Parse(altNumb);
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
