/*
 * Holds one flight plan (a departure, a destination and intermediate waypoints) and writes it as
 * an AceXML .pln file. The file path is fixed in the constructor under the profile's configPath.
 * writeIFRPlanToFile and writeVFRPlanToFile differ only in the FPType text they pass to
 * writePlanToFile, which formats every position through getlatLonStr and then records that the
 * file exists and when it was written. DeleteFile removes the file and stops trying after repeated
 * failures. SetLocationOnFlightplan places a copy of the current location among the waypoints next
 * to the nearest one and returns a position value for it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace TormeLia.Helpers
{
    public class AiFlightPlan
    {
        /// <summary>
        /// Full path of the .pln file, chosen once in the constructor; the new GUID gives each
        /// instance its own file name.
        /// </summary>
        public string flightPlanFile;
        /// <summary>
        /// Destination identifier, name and position (latitude, longitude, altitude), written to
        /// the title, DestinationID, DestinationName, DestinationLLA and the last ATCWaypoint.
        /// </summary>
        public string aicao;
        public string aname;
        public double aplat;
        public double aplon;
        public double apalt;
        /// <summary>
        /// Departure identifier, name and position, written to the title, DepartureID,
        /// DepartureName, DepartureLLA and the first ATCWaypoint.
        /// </summary>
        public string dicao;
        public string dname;
        public double dplat;
        public double dplon;
        public double dpalt;
        /// <summary>
        /// Values of zero or below are written as 30000.
        /// </summary>
        public int cruiseAlt;
        /// <summary>
        /// Intermediate points, written in list order between departure and destination;
        /// SetLocationOnFlightplan inserts into this list.
        /// </summary>
        public List<GeoLocation> waypoints = new List<GeoLocation>();
        /// <summary>
        /// Set by a completed write; cleared by a successful DeleteFile, or once more than ten
        /// deletes have failed.
        /// </summary>
        public bool fileExists;
        /// <summary>
        /// Counts exceptions from DeleteFile and is never reset in this class.
        /// </summary>
        public int delErrorCount;
        public DateTime fileWritten;
        private Definitions profile = Definitions.Instance;
        public double fpPos = -1;
        public string lineColor, fillColor, blineColor, bfillColor;

        public AiFlightPlan(
            string dicao,
            string dname,
            double dplat,
            double dplon,
            double dpalt,
            string aicao,
            string aname,
            double aplat,
            double aplon,
            double apalt,
            int cruiseAlt
            )
        {
            this.dicao = dicao;
            this.dname = dname;
            this.dplat = dplat;
            this.dplon = dplon;
            this.dpalt = dpalt;

            this.aicao = aicao;
            this.aname = aname;
            this.aplat = aplat;
            this.apalt = apalt;
            this.aplon = aplon;

            this.cruiseAlt = cruiseAlt;

            this.flightPlanFile = Path.Combine(profile.configPath, Guid.NewGuid().ToString() + ".pln");
        }

        /// <summary>
        /// Creates Instrument Flightplan File
        /// </summary>
        public void writeIFRPlanToFile()
        {
            writePlanToFile("IFR");

        }

        /// <summary>
        /// Creates Visual Flightplan File
        /// </summary>
        public void writeVFRPlanToFile()
        {
            writePlanToFile("VFR");
        }

        private void writePlanToFile(string fpType)
        {
            // Overwrites any existing file. The file is closed before fileExists and fileWritten
            // are set, so an exception during writing leaves both unchanged.
            using (StreamWriter sw = new StreamWriter(this.flightPlanFile, false, Encoding.UTF8))
            {
                sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                sw.WriteLine("<SimBase.Document Type=\"AceXML\" version=\"1,0\">");
                sw.WriteLine("<Descr>AceXML Document</Descr>");
                sw.WriteLine("<FlightPlan.FlightPlan>");
                // Airport names are XML-escaped; other values are concatenated as is.
                sw.WriteLine("    <Title>" + this.dicao + " to " + this.aicao + "</Title>");
                sw.WriteLine("    <FPType>" + fpType + "</FPType>");
                sw.WriteLine("    <RouteType>HighAlt</RouteType>");
                // For example, a cruiseAlt of 0 writes 30000, while 35000 is written as 35000.
                sw.WriteLine("    <CruisingAlt>" + ((cruiseAlt > 0) ? cruiseAlt : 30000).ToString() + "</CruisingAlt>");
                sw.WriteLine("    <DepartureID>" + this.dicao + "</DepartureID>");
                sw.WriteLine("    <DepartureLLA>" + getlatLonStr(dplat, dplon, dpalt) + "</DepartureLLA>");
                sw.WriteLine("    <DestinationID>" + this.aicao + "</DestinationID>");
                sw.WriteLine("    <DestinationLLA>" + getlatLonStr(aplat, aplon, apalt) + "</DestinationLLA>");
                sw.WriteLine("    <DepartureName>" + System.Security.SecurityElement.Escape(dname) + "</DepartureName>");
                sw.WriteLine("    <DestinationName>" + System.Security.SecurityElement.Escape(aname) + "</DestinationName>");
                sw.WriteLine("    <Descr>AAO temp plan</Descr>");
                // The departure airport is always the first ATCWaypoint and the destination the
                // last, with the waypoints list between them.
                sw.WriteLine("        <ATCWaypoint id=\"" + this.dicao + "\">");
                sw.WriteLine("        <ATCWaypointType>Airport</ATCWaypointType>");
                sw.WriteLine("        <WorldPosition>" + getlatLonStr(dplat, dplon, dpalt) + "</WorldPosition>");
                sw.WriteLine("        <ICAO>");
                sw.WriteLine("        <ICAOIdent>" + this.dicao + "</ICAOIdent>");
                sw.WriteLine("        </ICAO>");
                sw.WriteLine("        </ATCWaypoint>");

                // Each waypoint uses Icao as id and ident, Description as the waypoint type, and
                // Altitude as an AT_OR_ABOVE constraint with SpeedMaxFP -1.
                foreach (GeoLocation gl in waypoints)
                {
                    sw.WriteLine("        <ATCWaypoint id=\"" + gl.Icao + "\">");
                    sw.WriteLine("        <ATCWaypointType>" + gl.Description + "</ATCWaypointType>");
                    sw.WriteLine("        <WorldPosition>" + getlatLonStr(gl.Latitude, gl.Longitude, gl.Altitude) + "</WorldPosition>");
                    sw.WriteLine("        <Alt1FP>" + gl.Altitude.ToString() + "</Alt1FP>");
                    sw.WriteLine("        <AltDescFP>AT_OR_ABOVE</AltDescFP>");
                    sw.WriteLine("        <SpeedMaxFP>-1</SpeedMaxFP>");
                    sw.WriteLine("        <ICAO>");
                    sw.WriteLine("        <ICAOIdent>" + gl.Icao + "</ICAOIdent>");
                    sw.WriteLine("        </ICAO>");
                    sw.WriteLine("        </ATCWaypoint>");
                }

                sw.WriteLine("        <ATCWaypoint id=\"" + this.aicao + "\">");
                sw.WriteLine("        <ATCWaypointType>Airport</ATCWaypointType>");
                sw.WriteLine("        <WorldPosition>" + getlatLonStr(aplat, aplon, apalt) + "</WorldPosition>");
                sw.WriteLine("        <ICAO>");
                sw.WriteLine("        <ICAOIdent>" + this.aicao + "</ICAOIdent>");
                sw.WriteLine("        </ICAO>");
                sw.WriteLine("        </ATCWaypoint>");
                sw.WriteLine("</FlightPlan.FlightPlan>");
                sw.WriteLine("</SimBase.Document>");
            }

            fileExists = true;
            fileWritten = DateTime.Now;
        }

        /// <summary>
        /// Formats latitude and longitude as a hemisphere letter, whole degrees, whole minutes and
        /// seconds to two decimals, then adds a signed altitude padded to six digits.
        /// </summary>
        private string getlatLonStr(double lat, double lon, double alt)
        {
            string ret = "";
            string retLat = "";
            string retLon = "";
            string retAlt = "";

            if (lat >= 0)
            {
                retLat = "N";
            }
            else
            {
                lat = Math.Abs(lat);
                retLat = "S";
            }
            // Example: lat -33.8688 becomes S, deg 33, min 60 × 0.8688 = 52.128, min3 52, sec 60 ×
            // 0.128 = 7.68, giving S33° 52' 7.68".
            double deg = Math.Truncate(lat);
            double min = 60 * (lat - deg);
            double min3 = Math.Truncate(min);
            double sec = 60 * (min - min3);
            retLat = retLat + deg.ToString() + "° " + min3.ToString() + "' " + sec.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "\"";

            if (lon >= 0)
            {
                retLon = "E";
            }
            else
            {
                lon = Math.Abs(lon);
                retLon = "W";
            }
            deg = Math.Truncate(lon);
            min = 60 * (lon - deg);
            min3 = Math.Truncate(min);
            sec = 60 * (min - min3);
            retLon = retLon + deg.ToString() + "° " + min3.ToString() + "' " + sec.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "\"";

            // Altitude is truncated and zero-padded to six digits; the sign prefix follows the
            // altitude, so a negative altitude gives "-000012.00".
            retAlt = Math.Truncate(Math.Abs(alt)).ToString() ?? "";
            while (retAlt.Length < 6) retAlt = "0" + retAlt;
            retAlt += ".00";

            // Example: (47.5, -122.25, 433) gives N47° 30' 0.00",W122° 15' 0.00",+000433.00.
            ret = retLat + "," + retLon + (alt < 0 ? ",-" : ",+") + retAlt;
            return ret;
        }

        /// <summary>
        /// Delete the Fltplan file
        /// </summary>
        public void DeleteFile()
        {
            // A file that is already gone counts as deleted. Any exception only increments
            // delErrorCount and leaves fileExists set, so a later call can retry.
            try
            {
                if (File.Exists(this.flightPlanFile))
                {
                    File.Delete(this.flightPlanFile);
                }
                fileExists = false;
            }
            catch
            {
                delErrorCount++;
            }
            if (delErrorCount > 10)
            {
                // have stopped trying if not removable
                fileExists = false;
            }

        }

        /// <summary>
        /// Adds a copy of currLoc to waypoints beside the nearest existing waypoint and returns the
        /// copy's 1-based index plus 0.1. If a waypoint lies at distance zero, nothing is inserted
        /// and that waypoint's value is returned instead.
        /// </summary>
        public double SetLocationOnFlightplan(GeoLocation currLoc)
        {
            double minDist = -1d;
            int minDistPos = 0;

            // Linear search using GeoCalc.distanceFeet; -1 marks that no distance has been seen
            // yet, and on ties the earlier waypoint is kept.
            for (int i = 0; i < waypoints.Count; i++)
            {
                double f = GeoCalc.distanceFeet(currLoc, waypoints[i]);
                if (minDist == -1d || f < minDist)
                {
                    minDist = f;
                    minDistPos = i;
                    if (f == 0)
                    {
                        return i + 1.1d;
                    }
                }
            }

            // When GeoCalc.GetAngleBetween puts the heading within 90 degrees of the bearing to
            // the nearest waypoint, the copy goes before that waypoint; otherwise it goes after
            // it.
            double bearing = GeoCalc.degreeBearing(currLoc, waypoints[minDistPos]);

            if (Math.Abs(GeoCalc.GetAngleBetween(currLoc.Heading, bearing)) < 90)
            {
                // we are coming from the direction of the closest waypoint
                waypoints.Insert(minDistPos, currLoc.clone());
            }
            else
            {
                // The last waypoint has no successor, so the copy is appended and minDistPos
                // becomes the old count.
                if (minDistPos == waypoints.Count - 1)
                {
                    // append at the end
                    minDistPos = waypoints.Count;
                    waypoints.Add(currLoc.clone());
                }
                else
                {
                    // insert after
                    minDistPos++;
                    waypoints.Insert(minDistPos, currLoc.clone());
                }
            }

            // need to re-get location after insert
            for (int i=0;i<waypoints.Count;i++)
            {
                // If no waypoint matches, minDistPos keeps the index used for the insert.
                if (waypoints[i].Latitude == currLoc.Latitude &&
                    waypoints[i].Longitude == currLoc.Longitude)
                {
                    minDistPos = i;
                    break;
                }
            }

            // Example: with waypoints A, B, C and B nearest, a copy inserted before B sits at
            // index 1 and returns 2.1; a copy inserted after B returns 3.1.
            return Convert.ToDouble(minDistPos) + 1.1d;
        }

    }
}
