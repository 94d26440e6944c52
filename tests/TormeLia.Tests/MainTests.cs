/*
 * Writes a saved flight to a temporary file, parses it with SavedSimText or SavedSimXml, and
 * checks the waypoint list that comes back: which sections are read, and how degree-minute-second
 * coordinates and altitudes become signed numbers. Each test deletes its file in a finally block,
 * so a failed assertion leaves no file behind.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace TormeLia.Tests
{
    /// <summary>
    /// The flight plan reload (RELOAD_FLIGHTPLAN): the flight saved by the simulator is read back
    /// into waypoints, from the .flt text form or the XML form.
    /// </summary>
    public class MainTests
    {
        /// <summary>
        /// Worked example for this waypoint: N50° 1' 59.99" gives 50 + 1/60 + 59.99/3600 ≈
        /// 50.033331, and +000364.00 gives an altitude of 364.
        /// </summary>
        private const string Wp0 = ", EDDF, , EDDF, A, N50° 1' 59.99\", E8° 34' 14.00\", +000364.00, 0.000000";
        /// <summary>
        /// This waypoint covers the negative cases: S47° 30' gives -47.5, W122° 15' gives -122.25,
        /// and -000010.00 gives -10.
        /// </summary>
        private const string Wp1 = ", KSEA, , KSEA, A, S47° 30' 0.00\", W122° 15' 0.00\", -000010.00, 0.000000";

        private static string TempFile(string ext, string content)
        {
            // A new Guid for each call gives every test its own file name.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ext);
            File.WriteAllText(path, content, Encoding.UTF8);
            return path;
        }

        [Fact]
        public void SavedTextFlightGivesThePlanWaypointsOnly()
        {
            // Decoy waypoints sit in [Main] and [Sim.0], and a commented-out line sits inside the
            // plan section. A count of 2 shows that only the uncommented lines under
            // [ATC_ActiveFlightPlan.0] are read.
            string flt = "[Main]\nWaypoint.9=, XXXX, , XXXX, A, N1° 0' 0.00\", E1° 0' 0.00\", +000001.00,\n" +
                         "[ATC_ActiveFlightPlan.0]\ntitle=EDDF to KSEA\n" +
                         "// Waypoint.8=commented out\n" +
                         "Waypoint.0=" + Wp0 + "\nWaypoint.1=" + Wp1 + "\n" +
                         "[Sim.0]\nWaypoint.2=, ZZZZ, , ZZZZ, A, N1° 0' 0.00\", E1° 0' 0.00\", +000001.00,\n";
            string path = TempFile(".flt", flt);
            try
            {
                SavedSimText s = new SavedSimText(path);
                Assert.Equal(2, s.waypoints.Count);
                // The ident is compared after Trim, so spaces kept from the comma-separated field
                // do not fail the check.
                Assert.Equal("EDDF", s.waypoints[0].Icao.Trim());
                Assert.Equal(50 + 1 / 60.0 + 59.99 / 3600.0, s.waypoints[0].Latitude, 6);
                Assert.Equal(8 + 34 / 60.0 + 14 / 3600.0, s.waypoints[0].Longitude, 6);
                Assert.Equal(364, s.waypoints[0].Altitude);
                // South, west and a negative altitude give negative values.
                Assert.Equal(-47.5, s.waypoints[1].Latitude, 6);
                Assert.Equal(-122.25, s.waypoints[1].Longitude, 6);
                Assert.Equal(-10, s.waypoints[1].Altitude);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SavedXmlFlightGivesTheFirstPlanSectionWaypoints()
        {
            // The waypoint quotes are escaped as &quot; to keep them inside the attribute. A count
            // of 2 with KSEA second shows that only the first plan section is read, and the later
            // ATC_ActiveFlightPlan.0 is ignored.
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<SimBase.Document Type=\"Flight\" version=\"1,0\">\n<Flight.Sections>\n" +
                         "<Section Name=\"Main\"><Property Name=\"waypoint.9\" Value=\"x\" /></Section>\n" +
                         "<Section Name=\"ATC_RequestedFlightPlan.0\">\n" +
                         "<Property Name=\"title\" Value=\"EDDF to KSEA\" />\n" +
                         "<Property Name=\"waypoint.0\" Value=\"" + Wp0.Replace("\"", "&quot;") + "\" />\n" +
                         "<Property Name=\"waypoint.1\" Value=\"" + Wp1.Replace("\"", "&quot;") + "\" />\n" +
                         "</Section>\n" +
                         "<Section Name=\"ATC_ActiveFlightPlan.0\"><Property Name=\"waypoint.0\" Value=\"" + Wp1.Replace("\"", "&quot;") + "\" /></Section>\n" +
                         "</Flight.Sections>\n</SimBase.Document>\n";
            string path = TempFile(".fxml", xml);
            try
            {
                SavedSimXml s = new SavedSimXml(path);
                Assert.Equal(2, s.waypoints.Count);
                Assert.Equal("EDDF", s.waypoints[0].Icao);
                Assert.Equal(50 + 1 / 60.0 + 59.99 / 3600.0, s.waypoints[0].Latitude, 6);
                Assert.Equal(364, s.waypoints[0].Altitude);
                Assert.Equal("KSEA", s.waypoints[1].Icao);
                Assert.Equal(-122.25, s.waypoints[1].Longitude, 6);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
