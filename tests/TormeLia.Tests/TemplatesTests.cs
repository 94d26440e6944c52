/*
 * Checks several independent parts against known answers. GeoCalc's distance, bearing, destination
 * point and heading difference are checked on a Paris–London pair. A template is serialized to
 * XML, removed from the shared Definitions profile and imported back with its scripts. The weather
 * client parses a fixed METAR reply served by a local HTTP listener and returns null for a
 * truncated one. The wear-and-tear catch-up is run at construction, and the disabled flag must
 * survive a config clone. Tests that change the profile's URL, scripts or templates put them back
 * in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using TormeLia.NoaaClient;
using TormeLia.Scripting;
using TormeLia.SimConnectDefinitions;
using TormeLia.Templates;
using TormeLia.WearAndTear;
using Xunit;

namespace TormeLia.Tests
{
    public class TemplatesTests
    {
        /// <summary>
        /// Feet per kilometre, which turns the distanceFeet results into kilometres for the range
        /// check.
        /// </summary>
        private const double FeetInKm = 3280.839895;

        [Fact]
        public void GeoCalc_DistanceBearingAndDestination_ParisToLondon()
        {
            GeoLocation paris = new GeoLocation(48.8566, 2.3522);
            GeoLocation london = new GeoLocation(51.5074, -0.1278);

            // The ranges bracket about 343.5 km and a bearing near 330 degrees. The third line
            // checks that the GeoLocation overload and the four-number overload agree to six
            // places.
            Assert.InRange(GeoCalc.distanceFeet(paris, london) / FeetInKm, 342.5, 344.5);
            Assert.InRange(GeoCalc.degreeBearing(paris, london), 329.5, 330.5);
            Assert.Equal(GeoCalc.distanceFeet(paris, london), GeoCalc.distanceFeet(48.8566, 2.3522, 51.5074, -0.1278), 6);

            // The point found 100 NM out on 045 lies 100 NM away on that bearing.
            GeoLocation p = GeoCalc.FindPointAtDistanceFrom(paris, 45, 100, 3000);
            // The 3000 passed in is carried into the returned point, while its distance and
            // bearing are measured back with distanceFeet and degreeBearing.
            Assert.Equal(3000, p.Altitude);
            Assert.InRange(GeoCalc.distanceFeet(paris, p) / Definitions.NmInFeet, 99.9, 100.1);
            Assert.InRange(GeoCalc.degreeBearing(paris, p), 44.9, 45.1);

            // Heading differences wrap around north.
            Assert.Equal(20, GeoCalc.GetAngleBetween(350, 10), 6);
            // Swapping the arguments flips the sign, so the result is the signed short turn from
            // the first heading to the second, not 340.
            Assert.Equal(-20, GeoCalc.GetAngleBetween(10, 350), 6);
        }

        // TemplateExporter and TemplateImporter are windows: this takes the path they share outside
        // them, the file's shape, the scripts the template uses and the profile calls of the import.
        [Fact]
        public void TemplateExport_ImportsBackWithItsScriptsAndAssignments()
        {
            // Definitions.Instance is the shared profile. The GUID-suffixed group keeps these
            // scripts and this template apart from anything else in it.
            Definitions profile = Definitions.Instance;
            string group = "Tmpl" + Guid.NewGuid().ToString("N");
            // The beacon script calls two sub-scripts, which the export takes along.
            Script strobe = new Script() { group = group, label = "Strobe", script = "1 (>K:STROBES_ON)" };
            Script nav = new Script() { group = group, label = "Nav", script = "1 (>K:NAV_LIGHTS_ON)" };
            // The beacon script names the other two by scriptId inside (>K:…) writes. No button or
            // axis uses strobe or nav directly, yet both are expected among the scripts in use
            // below.
            Script beacon = new Script() { group = group, label = "Beacon", script = "1 (>K:TOGGLE_BEACON_LIGHTS) (>K:" + strobe.scriptId + ") (>K:" + nav.scriptId + ")" };
            Script throttle = new Script() { group = group, label = "Throttle", script = "(L:THR) (>K:THROTTLE_SET)" };
            profile.AddNewScript(strobe, true, false);
            profile.AddNewScript(nav, true, false);
            profile.AddNewScript(beacon, true, false);
            profile.AddNewScript(throttle, true, false);
            Guid stick = Guid.NewGuid();
            AircraftConfiguration templ = new AircraftConfiguration(group, null);
            // The button's down event runs the beacon script, and the axis sends to the throttle
            // script's id, so both kinds of input feed GetScriptsInUse.
            templ.buttons.Add(new GlobalHotkey(true) { joystickGuid = stick, joystickName = "Stick", joystickButton = 4, midiDeviceId = -1, midiChannel = -1, downEvent = new FlightSimEvent(beacon) });
            FlightSimAxis axis = new FlightSimAxis("Throttle", null, null, 0, 100) { SimulatorEventName = throttle.scriptId };
            templ.axis.Add(new GlobalAxis(axis, "Z", stick, "Stick", -1, -1, -1, null, 1));

            // As the exporter builds it and ScriptsInTemplate writes it with every script checked.
            TemplateExport tex = new TemplateExport() { template = templ, midiVersion = Definitions.MidiVersion, scripts = templ.GetScriptsInUse() };
            // The stick's name and GUID are written beside the template; the name is read back
            // after import.
            tex.JoysticksUsed = new List<TemplateDevice>() { new TemplateDevice(1000, "Stick", stick) };
            XmlSerializer ser = new XmlSerializer(typeof(TemplateExport));
            StringWriter file = new StringWriter();
            // Serializing to a StringWriter keeps the whole round trip in memory, with no file on
            // disk.
            ser.Serialize(file, tex);

            // Imported where neither the template nor its scripts are known, as the importer adds them.
            foreach (Script s in new[] { beacon, strobe, nav, throttle })
                profile.DeleteScript(s.scriptId, false);
            // With the scripts deleted first, each imported script takes the AddNewScript branch
            // below, the one for scripts the profile does not know. UpdateScript is the branch for
            // scripts it already holds.
            TemplateExport imported = (TemplateExport)ser.Deserialize(new StringReader(file.ToString()));
            try
            {
                foreach (Script script in imported.scripts)
                {
                    if (profile.GetScript(script.scriptId) == null)
                        profile.AddNewScript(script, true, false);
                    else
                        profile.UpdateScript(script, false);
                }
                // The template goes straight into configDb.templates, where GetTemplate then finds
                // it by its group name.
                profile.configDb.templates.Add(imported.template);

                AircraftConfiguration back = profile.GetTemplate(group);
                Assert.Equal(4, back.buttons[0].joystickButton);
                Assert.Equal(stick, back.axis[0].joystickGuid);
                Assert.Equal("Stick", imported.JoysticksUsed[0].name);
                // The expected order is beacon, its two sub-scripts, then the axis script.
                // GetScriptCode returning the original text shows the script body came through
                // serialization unchanged.
                Assert.Equal(new[] { beacon.scriptId, strobe.scriptId, nav.scriptId, throttle.scriptId }, back.GetScriptsInUse().Select(s => s.scriptId));
                Assert.Equal(throttle.script, profile.GetScriptCode(throttle.scriptId));
            }
            finally
            {
                // Cleanup runs even after a failed assertion, so no template or script of this
                // group stays in the profile.
                profile.DeleteTemplate(group);
                foreach (Script s in new[] { beacon, strobe, nav, throttle })
                    profile.DeleteScript(s.scriptId, false);
            }
        }

        /// <summary>
        /// A single-station reply in the weather service's XML shape, with the raw report and the
        /// separate fields carrying matching values such as wind 250 at 12 knots gusting 22 and
        /// temperature 8 over dewpoint 3.
        /// </summary>
        private const string NoaaReply =
            "<response><data num_results=\"1\"><METAR>" +
            "<raw_text>EDDF 121250Z 25012G22KT 9999 FEW030 BKN045 08/03 Q1013 NOSIG</raw_text>" +
            "<station_id>EDDF</station_id><observation_time>2026-12-12T12:50:00Z</observation_time>" +
            "<latitude>50.03</latitude><longitude>8.55</longitude><temp_c>8.0</temp_c><dewpoint_c>3.0</dewpoint_c>" +
            "<wind_dir_degrees>250</wind_dir_degrees><wind_speed_kt>12</wind_speed_kt><wind_gust_kt>22</wind_gust_kt>" +
            "<visibility_statute_mi>3.0</visibility_statute_mi><altim_in_hg>29.92</altim_in_hg>" +
            "<sky_condition sky_cover=\"FEW\" cloud_base_ft_agl=\"3000\" /><sky_condition sky_cover=\"BKN\" cloud_base_ft_agl=\"4500\" />" +
            "<elevation_m>111.0</elevation_m></METAR></data></response>";

        [Fact]
        public void Metar_ParsesReportAndRejectsMalformedReply()
        {
            // Binding port 0 lets the system pick a free port. Stopping the probe releases that
            // port for the HttpListener, which needs an explicit port in its prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The handler reads reply on every request, so reassigning it later changes what the
            // next request receives.
            string reply = NoaaReply;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/metar/");
            listener.Start();
            // The loop answers each request with the current reply until Close makes GetContext
            // throw. The empty catch absorbs that, so the background thread just ends.
            Thread server = new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes(reply);
                        ctx.Response.ContentType = "text/xml";
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch { }
            });
            // As a background thread it cannot keep the test process alive while blocked in
            // GetContext.
            server.IsBackground = true;
            server.Start();
            string oldUrl = Definitions.Instance.NoaaURL;
            try
            {
                // Pointing the profile's NOAA URL at the listener sends the station request there;
                // the old value is restored in finally.
                Definitions.Instance.NoaaURL = "http://localhost:" + port + "/metar/";
                Metar met = NoaaClient.NoaaClient.RequestStationReports("EDDF");
                Assert.NotNull(met);
                Assert.Equal("EDDF", met.station);
                Assert.Equal(1013, met.qnh);
                Assert.Equal(8, met.temp);
                Assert.Equal(3, met.dewpoint);
                Assert.Equal(250, met.winddir);
                Assert.Equal(22, met.windgust);
                // The observation time is expected as hours and minutes only, 1250Z from the raw
                // 121250Z. The sim METAR is expected to start with station, METAR, that time and
                // wind written as 250012G22KT, and to end with temperature/dewpoint and Q1013.
                Assert.Equal("1250Z", met.zuluObservationTime);
                Assert.Equal(2, met.skyConditions.Count);
                Assert.Equal(4500, met.skyConditions[1].cloudBaseFt);
                Assert.Equal(50.03, met.Location.Latitude, 6);
                Assert.StartsWith("EDDF METAR 1250Z 250012G22KT", met.GetSimMetar(false));
                Assert.EndsWith("08/03 Q1013", met.GetSimMetar(false));

                // A reply cut off inside an element must give null; a thrown exception would fail
                // the test.
                reply = "<response><data><METAR><station_id>EDDF";
                Assert.Null(NoaaClient.NoaaClient.RequestStationReports("EDDF"));
            }
            finally
            {
                Definitions.Instance.NoaaURL = oldUrl;
                listener.Close();
            }
        }

        // The consequences themselves fire on WTHandler's timer, which goes through
        // ScriptHandlerWorker (a WPF window) and so cannot run under Mono; this covers the
        // catch-up that carries the wear past a consequence's threshold.
        [Fact]
        public void WTHandler_CatchUpAddsWholeRulePeriodsOfConstantRulesOnly()
        {
            // Three rules: a constant 5 every 10 ticks, one whose value reads a simulator
            // variable, and a constant with frequency 0. The expected total shows that only the
            // first counts in the catch-up. The consequence's threshold of 50 lies below that
            // total.
            WTSystem sys = new WTSystem()
            {
                description = "Brakes",
                rules = new List<WTRule>()
                {
                    new WTRule() { valuescript = "5", frequency = 10 },
                    new WTRule() { valuescript = "(A:GENERAL ENG RPM:1, rpm) 0.001 *", frequency = 10 },
                    new WTRule() { valuescript = "7", frequency = 0 }
                },
                consequences = new List<WTConsequence>() { new WTConsequence() { thresholdMin = 50, script = "1 (>L:BRAKE_FAIL)" } }
            };
            // Only the constructor runs before the check, so the catch-up happens there, with
            // disabled set on the config.
            WTConfig cfg = new WTConfig() { systems = new List<WTSystem>() { sys }, disabled = true };
            // 20.5 s since the last update: 205 ticks, 20 whole periods of the 5 % rule.
            cfg.lastUpdate = DateTime.Now.Ticks - TimeSpan.FromSeconds(20.5).Ticks;

            WTHandler handler = new WTHandler(cfg);
            handler._stop = true;

            // 20 × 5 = 100. The RPM rule and the zero-frequency rule add nothing to it.
            Assert.Equal(100, sys.stateOfWearPercent, 6);
        }

        // The config editor works on a clone and Apply copies its flag back.
        [Fact]
        public void WTConfig_CloneKeepsTheDisabledFlag()
        {
            WTConfig cfg = new WTConfig() { description = "C172", disabled = true, systems = new List<WTSystem>() };
            Assert.True(cfg.clone().disabled);
        }
    }
}
