/*
 * Fetches METAR reports as XML from the address in Definitions.Instance.NoaaURL and turns one
 * report into a weather string for the simulator. NoaaClient either queries a bounding box around
 * a position and keeps the nearest station, or queries one station code. Both paths parse every
 * METAR node through GetMetarFromNode and return null on any failure. Metar holds the parsed
 * values, and GetSimMetar builds the output from them, padding numbers with the makeNDigits
 * helpers. Upper wind and visibility layers are invented with a shared Random, so repeated calls
 * give different strings, except for the visibility part once it is cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

namespace TormeLia.NoaaClient
{
    /// <summary>
    /// Holds the parsed values of one report: qnh in whole hectopascals, temp and dewpoint in whole
    /// degrees Celsius, wind in degrees and knots, visibility in statute miles and elevation in
    /// metres, as filled by GetMetarFromNode.
    /// </summary>
    public class Metar
    {
        public string station;
        public double latitude;
        public double longitude;
        public int qnh;
        public int temp;
        public int dewpoint;
        public int winddir;
        /// <summary>
        /// Holds the wind direction text when it does not parse as a number; when set, WindString
        /// writes this text instead of the randomised direction in every upper wind layer.
        /// </summary>
        public string windDirStr;
        public int windspeed;
        public int windgust;
        public int elevation_m;
        public double visibility;
        public string wxstring;
        /// <summary>
        /// After parsing, holds hour, minute and Z (e.g. 1651Z) when the source text had 20
        /// characters; otherwise it holds the text unchanged.
        /// </summary>
        public string zuluObservationTime;
        public DateTime ObservationTime;
        public string raw;

        private GeoLocation _loc = null;
        /// <summary>
        /// Built on first access and then cached, so later changes to latitude or longitude are not
        /// reflected.
        /// </summary>
        public GeoLocation Location {
            get {
                if (_loc == null)
                {
                    _loc = new GeoLocation(latitude, longitude);
                }
                return _loc; 
            }
        }
        public List<SkyCondition> skyConditions = new();
        Random rnd = new();
        /// <summary>
        /// Turbulence and shear codes that WindString picks at random; when the surface wind has
        /// gusts, the surface pick skips the first entry of each.
        /// </summary>
        string[] turbulence = { "N", "O", "M", "H", "S" };
        string[] shear = { "G", "M", "S", "I" };
        /// <summary>
        /// Cache shared by VisibilityString and VisibilityLayers: whichever getter fills it first
        /// decides what both return from then on.
        /// </summary>
        public string _VisibilityString = null;

        /// <summary>
        /// Drops the first token of the raw report and puts the station plus METAR in front, e.g.
        /// raw "KXYZ 121651Z ..." becomes "KXYZ METAR 121651Z ...". A trailing NOSIG is removed
        /// together with the character before it, and the result is empty when raw is null.
        /// </summary>
        public string GetSimMetarOld() {
            string simMetar = "";
            if (raw != null)
            {
                simMetar = station + " METAR " + raw.Substring(raw.IndexOf(" ") + 1);
                if (simMetar.EndsWith("NOSIG"))
                {
                    simMetar = simMetar.Substring(0, simMetar.Length - 6);
                }
            }
            return simMetar;
        }

        /// <summary>
        /// Create a Metar in the format the simulator expects
        /// </summary>
        /// <returns></returns>
        public string GetSimMetar(bool global)
        {
            // Builds, in order, the header (GLOB when global is true), time, wind layers,
            // visibility layers, first weather group, cloud layers or SKC, temperature/dewpoint,
            // and Q with four-digit pressure. The result is empty when raw is null, even if other
            // fields are set.
            string simMetar = "";
            if (raw != null)
            {
                if(global)
                {
                    simMetar = "GLOB METAR ";
                } else
                {
                    simMetar = station + " METAR ";
                }
                simMetar += zuluObservationTime + " " + WindString;
                string weather = "";
                if (wxstring != null)
                {
                    // Keeps only the first weather group, e.g. "-RA BR" yields "-RA ".
                    weather = wxstring.Split(' ')[0] + " ";
                }
                string skyC = "";
                foreach (var sc in skyConditions)
                {
                    // Converts cloud bases to height above sea level in hundreds of feet by adding
                    // the elevation converted with Definitions.MetersInFeet; e.g. a BKN layer at
                    // 2500 ft with zero elevation gives BKN025.
                    skyC += sc.skyCover + make3Digits(Convert.ToInt32((sc.cloudBaseFt + elevation_m * Definitions.MetersInFeet)/100)) + " ";
                }
                if (skyC == "")
                {
                    skyC = "SKC ";
                }
                // make2Digits keeps the minus sign, so -5 °C is written -05.
                simMetar += VisibilityLayers + " " + weather + skyC + make2Digits(temp) + "/" + make2Digits(dewpoint) + " Q" +  make4Digits(qnh);
            }

            return simMetar;
        }

        /// <summary>
        /// Builds the surface wind group plus a stack of random upper layers; every read of this
        /// property draws new random values.
        /// </summary>
        private string WindString {
            get { 
                string windString = make3Digits(winddir) + make3Digits(windspeed);
                int turbIdx = 0;
                // A gust raises the lower bound of both random picks to 1, so a gusty surface
                // layer never gets the first turbulence or shear code.
                if(windgust> 0)
                {
                    windString += "G" + make2Digits(windgust);
                    turbIdx = 1;
                }
                windString += "KT";

                // Tags the surface layer with &D1000 followed by one turbulence letter and one
                // shear letter; e.g. 270° at 15 kt gusting 25 gives 270015G25KT&D1000 plus the two
                // letters.
                windString += "&D1000" + turbulence[rnd.Next(turbIdx, turbulence.Length)] + shear[rnd.Next(turbIdx, shear.Length)] + " ";

                turbIdx = 0;
                // The layer altitude starts at 305 and rises by 2000 to 3999 per layer. The last
                // layer is clamped to 9998, which also ends the loop, so there are always three to
                // five upper layers.
                int H = 305;
                int speed = windspeed;
                while (H < 9998)
                {
                    int st = rnd.Next(2000, 4000);
                    H += st;
                    if (H > 9999)
                        H = 9998;

                    // Shifts the direction by up to 59 degrees either way with even odds, then
                    // wraps it back into 0 to 360.
                    int dir = winddir + (rnd.Next(10) < 5 ? rnd.Next(60) : -rnd.Next(60));
                    if (dir < 0)
                        dir = dir + 360;
                    if (dir > 360)
                        dir = dir - 360;
                    int hc = H / 100;

                    // hc is at least 23 here, so the speed drops by up to 4 kt with chance 5/hc
                    // and otherwise rises by up to 39 kt. It never goes below zero and carries
                    // over from one layer to the next.
                    speed += (rnd.Next(hc) < 5 ? -rnd.Next(5) : rnd.Next(40));
                    if (speed < 0)
                        speed = 0;

                    // The gust is the speed plus a random amount below it; at speed 0, rnd.Next(0)
                    // returns 0, so the gust is 0 too.
                    int gust = speed + rnd.Next(speed);

                    windString += (windDirStr != null ? windDirStr : make3Digits(dir)) + make3Digits(speed);
                    windString += "G" + make2Digits(gust) + "KT";

                    // Upper layers use the full code lists because turbIdx was reset to 0; the
                    // altitude is written with four digits, e.g. &A2805.
                    windString += "&A" + make4Digits(H) + turbulence[rnd.Next(turbIdx, turbulence.Length)] + shear[rnd.Next(turbIdx, shear.Length)] + " ";
                }

                return windString;
            }
        }

        /// <summary>
        /// Builds a single visibility group: metres below 10000, whole kilometres below 100,
        /// otherwise 99KM, each followed by &amp;B0000 and a random &amp;D value from 1500 to 2998.
        /// Zero visibility returns an empty string without caching.
        /// </summary>
        private string VisibilityString { 
            get 
            {
                if (_VisibilityString == null)
                {
                    double metrVis = 1609.34 * visibility;
                    if (metrVis == 0)
                    {
                        return "";
                    }

                    int ftVis = 0;
                    if (ftVis < 0)
                        ftVis = 0;

                    if (metrVis < 10000)
                    {
                        _VisibilityString = make4Digits(Convert.ToInt32(metrVis)) + "M&B" + make4Digits(ftVis) + "&D" + make4Digits(rnd.Next(1500, 2999));
                    }
                    else
                    {
                        int kmVis = Convert.ToInt32(metrVis / 1000);
                        if (kmVis < 100)
                        {
                            _VisibilityString = make2Digits(kmVis) + "KM&B" + make4Digits(ftVis) + "&D" + make4Digits(rnd.Next(1500, 2999));
                        }
                        else
                        {
                            _VisibilityString = "99KM&B" + make4Digits(ftVis) + "&D" + make4Digits(rnd.Next(1500, 2999));
                        }
                    }

                }
                return _VisibilityString;
            }
        }

        /// <summary>
        /// Builds several visibility layers from the surface up and caches the joined result in
        /// _VisibilityString; this is the getter GetSimMetar uses.
        /// </summary>
        private string VisibilityLayers { 
            get {


                if (_VisibilityString == null)
                {
                    string res = "";

                    if (visibility == 0)
                    {
                        return res;
                    }

                    // ftVis is the base of the current layer: it starts at 1 and rises by the
                    // previous layer's depth d, where d is a random depth from 1500 to 2998.
                    int ftVis = 1;
                    if (ftVis < 0)
                        ftVis = 0;
                    int d = rnd.Next(1500, 2999);
                    // Converts statute miles to metres, e.g. 3 mi gives about 4828 m, written
                    // 4828M.
                    double metrVis = 1609.34 * visibility;
                    while (metrVis < 99000)
                    {
                        if (metrVis < 10000)
                        {
                            res +=  make4Digits(Convert.ToInt32(metrVis)) + "M&B" + make4Digits(ftVis) + "&D" + make4Digits(d) + " ";
                        }
                        else
                        {
                            int kmVis = Convert.ToInt32(metrVis / 1000);
                            if (kmVis < 100)
                            {
                                res += make2Digits(kmVis) + "KM&B" + make4Digits(ftVis) + "&D" + make4Digits(d) + " ";
                            }
                        }
                        // Each step adds 1.0 to 2.9 times the current value, so the distance grows
                        // two- to almost fourfold per layer until it reaches 99000 m. For example,
                        // 4828 m doubled is 9656 m, still written in metres, and the next step
                        // passes 10 km and switches to the KM form.
                        metrVis += metrVis * rnd.Next(10, 30) / 10;
                        ftVis += d;
                        d = rnd.Next(1500, 2999);
                    }

                    // When the starting value is already 99000 m or more, no layer is produced and
                    // 99KM is returned without caching.
                    if (res.Length == 0)
                        return "99KM";
                    _VisibilityString = res.Trim(); 
                }

                return _VisibilityString;
            }
        }


        /// <summary>
        /// Pads the magnitude to at least two digits and restores the sign: 7 gives 07, -3 gives
        /// -03, and 123 stays 123.
        /// </summary>
        private string make2Digits(int val)
        {
            int v = Math.Abs(val);
            string res = v.ToString() ?? "";
            if (v < 10)
            {
                res = "0" + v.ToString();
            }
            if (val < 0)
            {
                res = "-" + res;
            }
            return res;
        }
        /// <summary>
        /// Pads with leading zeros to three digits, e.g. 5 gives 005 and 45 gives 045; values of
        /// 100 or more are unchanged.
        /// </summary>
        private string make3Digits(int val)
        {
            string res = val.ToString() ?? "";
            if (val < 10)
            {
                res = "00" + res;
            }
            else if (val < 100)
            {
                res = "0" + res;
            }
            return res;

        }
        /// <summary>
        /// Pads with leading zeros to four digits, e.g. 305 becomes 0305 and 1013 stays 1013.
        /// </summary>
        public string make4Digits(int val)
        {

            string res = val.ToString() ?? "";
            if (val < 10)
            {
                res = "000" + res;
            }
            else if (val < 100)
            {
                res = "00" + res;
            }
            else if (val < 1000)
            {
                res = "0" + res;
            }
            return res;

        }
    }

    /// <summary>
    /// Both queries ask for METARs from the last hour in XML and catch every exception, so a
    /// network, HTTP or parse failure shows up only as a null result.
    /// </summary>
    public static class NoaaClient
    {
        /// <summary>
        /// Returns the report nearest the given position within a box around it, or null when no
        /// report with coordinates was parsed.
        /// </summary>
        public static Metar RequestStationReports(double latitude, double longitude)
        {
            List<String> fetchedMetars = new();
            Dictionary<String, Metar> metars = new();
            Metar nearestMetar = null;
            try
            {
                double dist;
                double minDist = 0;
                GeoLocation sp = new GeoLocation(latitude, longitude);

                // One box corner lies 120 GeoCalc distance units south and then west of the
                // position, the other 120 north and then east, giving the south-west and
                // north-east corners.
                GeoLocation Waypoint = GeoCalc.FindPointAtDistanceFrom(sp, 180, 120);
                Waypoint = GeoCalc.FindPointAtDistanceFrom(Waypoint, 270, 120);

                GeoLocation WaypointR = GeoCalc.FindPointAtDistanceFrom(GeoCalc.FindPointAtDistanceFrom(sp, 0, 120),
                                        90, 120);
                string BboxWaypoint1y = Math.Round(Waypoint.Latitude, 2).ToString();
                string BboxWaypoint1x = Math.Round(Waypoint.Longitude, 2).ToString();
                string BboxWaypoint2y = Math.Round(WaypointR.Latitude, 2).ToString();
                string BboxWaypoint2x = Math.Round(WaypointR.Longitude, 2).ToString();
                // Coordinates are rounded to two decimals, and any comma decimal separator from
                // the current culture becomes a dot. %2C is the URL-encoded comma between the four
                // values, in the order lat1, lon1, lat2, lon2.
                string strBbox = BboxWaypoint1y.Replace(',', '.') + "%2C" + BboxWaypoint1x.Replace(',', '.') +
                                 "%2C" + BboxWaypoint2y.Replace(',', '.') + "%2C" + BboxWaypoint2x.Replace(',', '.');
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Definitions.Instance.NoaaURL + "?requestType=retrieve&dataSource=metars" +
                    "&hoursBeforeNow=1&format=xml&boundingBox=" + strBbox);
                request.Method = "GET";
                request.ContentLength = 0;
                request.ContentType = "text/xml";

                using (HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse())
                {
                    string content = String.Empty;
                    // A non-OK status becomes an exception, which the outer catch absorbs.
                    if (httpResponse.StatusCode != HttpStatusCode.OK)
                    {
                        throw new ApplicationException(string.Format("Request failed. Received HTTP {0}", httpResponse.StatusCode));
                    }

                    string contentDate = httpResponse.Headers["date"];

                    using (Stream stream = httpResponse.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (StreamReader sr = new(stream))
                            {
                                content = sr.ReadToEnd();
                                XmlDocument resDoc = new();
                                resDoc.LoadXml(content);

                                var res = resDoc.SelectSingleNode("response");

                                if (res != null)
                                {
                                    foreach (XmlNode metar in res.SelectNodes("data/METAR"))
                                    {
                                        Metar met = GetMetarFromNode(metar);
                                        // Only the first report per station is considered; later
                                        // reports from the same station within the hour are
                                        // skipped.
                                        if(!metars.ContainsKey(met.station))
                                        {
                                            metars.Add(met.station, met);
                                            // Suche nun nach dem nächsten Ort im entsprechenden Suchbereich
                                            var node = metar.SelectSingleNode("latitude");
                                            if (node != null)
                                            {
                                                try
                                                {
                                                    // Coordinates are set here rather than in
                                                    // GetMetarFromNode; a report without a parseable
                                                    // latitude and longitude never competes for nearest.
                                                    met.latitude = Double.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                                    node = metar.SelectSingleNode("longitude");
                                                    if (node != null)
                                                    {
                                                        try
                                                        {
                                                            met.longitude = Double.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                                            dist = GeoCalc.distanceFeet(sp, new GeoLocation(met.latitude, met.longitude));
                                                            // minDist has a meaning only once nearestMetar is
                                                            // set, so the null check lets the first located
                                                            // report win regardless of the 0 starting value.
                                                            if ((nearestMetar == null || dist < minDist))
                                                            {
                                                                nearestMetar = met;
                                                                minDist = dist;
                                                            }
                                                        }
                                                        catch
                                                        {
                                                            // don't care
                                                        }

                                                    }

                                                }
                                                catch
                                                {
                                                    // don't care
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return nearestMetar;
        }

        /// <summary>
        /// Looks up one station code and returns the first report of the last station in the
        /// response, or null on failure or when nothing matched.
        /// </summary>
        public static Metar RequestStationReports(string icao)
        {
            List<String> fetchedMetars = new();
            Dictionary<String, Metar> metars = new();
            Metar retMetar = null;
            try
            {

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Definitions.Instance.NoaaURL + "?requestType=retrieve&dataSource=metars" +
                    "&hoursBeforeNow=1&format=xml&stationString=" + icao);
                request.Method = "GET";
                request.ContentLength = 0;
                request.ContentType = "text/xml";

                using (HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse())
                {
                    string content = String.Empty;
                    if (httpResponse.StatusCode != HttpStatusCode.OK)
                    {
                        throw new ApplicationException(string.Format("Request failed. Received HTTP {0}", httpResponse.StatusCode));
                    }

                    string contentDate = httpResponse.Headers["date"];

                    using (Stream stream = httpResponse.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (StreamReader sr = new(stream))
                            {
                                content = sr.ReadToEnd();
                                XmlDocument resDoc = new();
                                resDoc.LoadXml(content);

                                var res = resDoc.SelectSingleNode("response");

                                if (res != null)
                                {
                                    foreach (XmlNode metar in res.SelectNodes("data/METAR"))
                                    {
                                        Metar met = GetMetarFromNode(metar);
                                        if (!metars.ContainsKey(met.station))
                                        {
                                            metars.Add(met.station, met);
                                            var node = metar.SelectSingleNode("latitude");
                                            if (node != null)
                                            {
                                                try
                                                {
                                                    met.latitude = Double.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                                    node = metar.SelectSingleNode("longitude");
                                                    if (node != null)
                                                    {
                                                        try
                                                        {
                                                            met.longitude = Double.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                                        }
                                                        catch
                                                        {
                                                            // don't care
                                                        }

                                                    }

                                                }
                                                catch
                                                {
                                                    // don't care
                                                }
                                            }
                                            // This is overwritten for each new station, so when
                                            // the reply holds several stations the last one wins.
                                            retMetar = met;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return retMetar;
        }

        /// <summary>
        /// Reads each child element separately, each inside its own try, so a missing or malformed
        /// field leaves that member at its default (0 or null) without affecting the others.
        /// </summary>
        private static Metar GetMetarFromNode(XmlNode metar)
        {
            Metar met = new();
            var node = metar.SelectSingleNode("altim_in_hg");
            if (node != null)
            {
                try
                {
                    double alt_inhg = Double.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    // Converts inches of mercury to hectopascals and rounds, e.g. 29.92 inHg gives
                    // 1013.
                    met.qnh = Convert.ToInt32(alt_inhg * 33.86666);

                }
                catch
                {
                    // don't care
                }

            }

            node = metar.SelectSingleNode("station_id");
            if (node != null)
            {
                try
                {
                    met.station = node.InnerText;
                }
                catch
                {
                    // don't care
                }
            }

            node = metar.SelectSingleNode("raw_text");
            if (node != null)
            {
                try
                {
                    met.raw = node.InnerText;
                }
                catch
                {
                    // don't care
                }
            }

            node = metar.SelectSingleNode("wx_string");
            if (node != null)
            {
                try
                {
                    met.wxstring = node.InnerText;
                }
                catch
                {
                    // don't care
                }
            }

            node = metar.SelectSingleNode("temp_c");
            if (node != null)
            {
                try
                {
                    // Convert.ToInt32 rounds half to even, so 12.5 gives 12 and 13.5 gives 14; the
                    // same applies to the other integer fields.
                    met.temp = Convert.ToInt32(Double.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch
                {
                    // don't care
                }

            }

            node = metar.SelectSingleNode("elevation_m");
            if (node != null)
            {
                try
                {
                    met.elevation_m = Convert.ToInt32(Double.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch
                {
                    // don't care
                }

            }

            node = metar.SelectSingleNode("dewpoint_c");
            if (node != null)
            {
                try
                {
                    met.dewpoint = Convert.ToInt32(Double.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch
                {
                    // don't care
                }

            }
            node = metar.SelectSingleNode("wind_dir_degrees");
            if (node != null)
            {
                try
                {
                    double winDir = -1;
                    // Numeric text sets winddir; any other text leaves winddir at 0 and keeps the
                    // text in windDirStr for WindString.
                    if (Double.TryParse(node.InnerText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out winDir))
                    {
                        met.winddir = Convert.ToInt32(winDir);
                    } else
                    {
                        // Variable wind
                        met.windDirStr = node.InnerText;
                    }
                }
                catch
                {
                    met.windDirStr = node.InnerText;
                    // don't care
                }
            }

            node = metar.SelectSingleNode("wind_speed_kt");
            if (node != null)
            {
                try
                {
                    met.windspeed = Convert.ToInt32(Double.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch
                {
                    // don't care
                }
            }

            node = metar.SelectSingleNode("wind_gust_kt");
            if (node != null)
            {
                try
                {
                    met.windgust = Convert.ToInt32(Double.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch
                {
                    // don't care
                }
            }

            node = metar.SelectSingleNode("observation_time");
            if (node != null)
            {
                try
                {
                    met.zuluObservationTime = node.InnerText;
                    try
                    {
                        // If parsing fails, ObservationTime keeps its default value while
                        // zuluObservationTime is still reduced below.
                        met.ObservationTime = DateTime.Parse(met.zuluObservationTime);
                    } catch { }
                    if (met.zuluObservationTime.Length == 20)
                    {
                        // Takes characters 11 to 15, removes the colon and appends Z, e.g. 16:51
                        // becomes 1651Z.
                        met.zuluObservationTime = met.zuluObservationTime.Substring(11, 5).Replace(":", "") + "Z";
                    }
                }
                catch
                {
                    // don't care
                }
            }

            node = metar.SelectSingleNode("visibility_statute_mi");
            if (node != null)
            {
                try
                {
                    string v = node.InnerText;
                    // A value ending in 6+ is replaced by a random whole number of miles from 10
                    // to 39, drawn from a Random seeded with the current millisecond.
                    if(v.EndsWith("6+"))
                    {
                        v = new Random(DateTime.Now.Millisecond).Next(10, 40).ToString();
                    }
                    met.visibility = Double.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
                    // A value of exactly 6.21 is replaced by a random value from 40.00 to 79.99
                    // miles.
                    if(met.visibility == 6.21)
                    {
                        met.visibility = new Random(DateTime.Now.Millisecond).Next(4000, 8000) / 100d;
                    }
                }
                catch
                {
                    // don't care
                }

            }

            var skyNodes = metar.SelectNodes("sky_condition");
            if (skyNodes != null)
            {
                foreach (XmlNode sky in skyNodes)
                {
                    try
                    {
                        SkyCondition sc = new();
                        // A missing sky_cover attribute makes Value throw on null, and the catch
                        // skips just that layer; OVX is stored as OVC.
                        sc.skyCover = sky.Attributes["sky_cover"].Value;
                        if (sc.skyCover.Equals("OVX"))
                        {
                            sc.skyCover = "OVC";
                        }
                        XmlAttribute att = sky.Attributes["cloud_base_ft_agl"];
                        // Layers without cloud_base_ft_agl are dropped; if none remain,
                        // GetSimMetar falls back to SKC.
                        if (att != null)
                        {
                            sc.cloudBaseFt = Double.Parse(att.Value, System.Globalization.CultureInfo.InvariantCulture);
                            met.skyConditions.Add(sc);
                        }
                    }
                    catch
                    {
                        // don't care
                    }
                }
            }

            return met;
        }

    }

    /// <summary>
    /// One cloud layer: the cover code and the base in feet above ground level, as read from the
    /// sky_condition attributes.
    /// </summary>
    public class SkyCondition
    {
        public string skyCover;
        public double cloudBaseFt;
    }
}
