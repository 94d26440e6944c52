/*
 * Loads a flight plan XML file into a cruise altitude string and an ordered list of waypoints. The
 * constructor that takes a path reads the file at once; the parameterless one leaves the plan
 * empty. Each ATCWaypoint's WorldPosition text is split into latitude, longitude and altitude. The
 * degree-minute-second parts are converted to signed decimal degrees.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace TormeLia
{
    public class FlightPlan
    {

        public String flightPlanFile;
        public String cruiseAlt;
        public List<GeoLocation> waypoints = new List<GeoLocation>();
        public int MapZoom = 80;

        public FlightPlan() { }

        public FlightPlan(String flightPlanFile)
        {
            // A null path yields an empty plan without touching the file system.
            if (flightPlanFile != null)
            {
                this.flightPlanFile = flightPlanFile;
                ReadFlightPlan();
            }
        }

        private void ReadFlightPlan()
        {
            var doc = new XmlDocument();
            doc.Load(flightPlanFile);
            XmlNode alt = doc.DocumentElement.SelectSingleNode("/SimBase.Document/FlightPlan.FlightPlan/CruisingAlt");
            if (alt!= null)
            {
                try
                {
                    this.cruiseAlt = alt.InnerText;
                } catch { }
            }
            // Waypoints keep document order. An "id" attribute, matched case-insensitively,
            // becomes the location's Icao.
            foreach (XmlNode wpnode in doc.DocumentElement.SelectNodes("/SimBase.Document/FlightPlan.FlightPlan/ATCWaypoint"))
            {
                XmlNode pos = wpnode.SelectSingleNode("WorldPosition");
                GeoLocation glocation = getLocationFromLLAString(pos.InnerText);
                foreach (XmlAttribute attribute in wpnode.Attributes)
                {
                    if (attribute.Name.ToLower().Equals("id"))
                    {
                        glocation.Icao = attribute.Value;
                    }
                }
                this.waypoints.Add(glocation);
            }
        }

        private GeoLocation getLocationFromLLAString(String lla)
        {
            String[] lasplit = lla.Split(',');
            // Anything other than exactly three comma-separated parts yields null.
            if (lasplit.Length == 3)
            {
                return new GeoLocation(parseLlStr(lasplit[0]), parseLlStr(lasplit[1]), parseAltStr(lasplit[2]));
            }
            return null;
        }

        private double parseLlStr(String lastr)
        {
            double laval = 0;
            String[] lacomps = lastr.Split(' ');
            laval = ParseNumerics(lacomps[0]);
            // Example: "N47° 27' 30.00\"" splits into "N47°", "27'" and "30.00\"". ParseNumerics
            // gives 47, the minutes drop their last character and add 27/60 = 0.45, and the
            // seconds add 30/3600 ≈ 0.0083. The result is ≈ 47.4583.
            laval += Convert.ToDouble(Decimal.Parse(lacomps[1].Substring(0,lacomps[1].Length-1), CultureInfo.InvariantCulture)) / 60;
            laval += Convert.ToDouble(Decimal.Parse(lacomps[2].Substring(0, lacomps[2].Length - 1), CultureInfo.InvariantCulture)) / 3600;
            // The hemisphere letter decides the sign: S or W negates the value.
            if (lacomps[0].StartsWith("S") || lacomps[0].StartsWith("W"))
            {
                laval *= -1;
            }
            return laval;
        }

        private double parseAltStr(String altstr)
        {
            // The first character is dropped before parsing, so "+000500.00" gives 500.
            return Convert.ToDouble(Decimal.Parse(altstr.Substring(1), CultureInfo.InvariantCulture));
        }

        private double ParseNumerics(string anyString)
        {
            string result = "";

            // Only digits are kept. A non-digit between two digits becomes a decimal point, but
            // only once at least one digit has been collected. So "N47°" gives 47 and "12x5" gives
            // 12.5.
            for (int i = 0; i < anyString.Length; i++)
            {
                if (isNumeric(anyString[i]))
                {
                    result += anyString[i];
                }
                else if (i + 1 < anyString.Length && result.Length > 0 && isNumeric(anyString[i + 1]))
                {
                    result += ".";
                }
            }
            return double.Parse(result, CultureInfo.InvariantCulture);
        }

        private bool isNumeric(char checkChr)
        {
            if (checkChr >= '0' && checkChr <= '9')
            {
                return true;
            } 
            return false;
        }
    }
}
