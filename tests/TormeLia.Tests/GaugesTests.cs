using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using TormeLia.SaitekPanels.XmlConfiguration;
using TormeLia.VirtualGauges;
using TormeLia.WebAPI;
using Xunit;

namespace TormeLia.Tests
{
    // one collection with DefinitionsTests: both point the profile folder (XDG_DATA_HOME) elsewhere
    [Collection("Profile")]
    public class GaugesTests
    {
        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static HttpWebResponse Send(string url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = 5000;
            try
            {
                return (HttpWebResponse)req.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return (HttpWebResponse)ex.Response;
            }
        }

        private static byte[] Bytes(HttpWebResponse resp)
        {
            using (resp)
            using (MemoryStream ms = new MemoryStream())
            {
                resp.GetResponseStream().CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static string Text(HttpWebResponse resp)
        {
            return Encoding.UTF8.GetString(Bytes(resp));
        }

        // A profile built by the program's own constructor in a fresh profile folder.
        private static void WithFreshProfile(Action<Func<Definitions>> test)
        {
            string old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            string dir = Path.Combine(Path.GetTempPath(), "gauge_tests_" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            try
            {
                test(() => (Definitions)Activator.CreateInstance(typeof(Definitions), true));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        // A fresh profile extracts the gauge set the build puts beside the program (FipGauges.zip):
        // the desktop and FIP lists each name a gauge whose definition and pictures are there, as
        // the handlers resolve them (RootFolder Relative, pictures in "1024" beside the definition).
        [Fact]
        public void ShippedGaugeSet_LoadsIntoAFreshProfile()
        {
            WithFreshProfile(load =>
            {
                Definitions profile = load();
                foreach (GaugesDefinitionFile list in new[] { profile.melbetraGauges, profile.saitekGauges })
                {
                    FlightSimGauge gauge = list.config.GaugeList[0];
                    Assert.Equal("Relative", gauge.RootFolder);
                    Assert.Equal("Default", gauge.ToString());
                    string pictures = Path.Combine(Path.GetDirectoryName(Path.Combine(list.baseFolder, gauge.File)), "1024");
                    Assert.True(File.Exists(Path.Combine(pictures, gauge.gaugeDef.background.Name)));
                    Assert.True(File.Exists(Path.Combine(pictures, gauge.gaugeDef.elements[0].Image.Name)));
                }
            });
        }

        // The FIP page list the pages window edits is written to SaitekGauges.xml and read back,
        // by name, at the next start; pages may name a gauge by its full path (the user's gauges).
        [Fact]
        public void FipPageList_SavedIsReadBackByAFreshLoad()
        {
            WithFreshProfile(load =>
            {
                Definitions profile = load();
                FlightSimGauge shipped = profile.saitekGauges.config.GaugeList[0];
                string file = Path.Combine(profile.saitekGauges.baseFolder, shipped.File);
                profile.saitekGauges.config.GaugeList = new List<FlightSimGauge>() { new FlightSimGauge() { RootFolder = "Absolute", File = file } };
                profile.WriteSaitekGauges();

                FlightSimGauge page = Assert.Single(load().saitekGauges.config.GaugeList);
                Assert.Equal(file, page.File);
                Assert.Equal("Default", page.ToString());
            });
        }

        // Start reads the client script (AaoWebApi.js) from the program's resources before it
        // listens; without it the web API never starts. Its request handling cannot run under
        // Mono: ProcessRequest's body reads ScriptHandler.Instance (a WPF window), so Mono cannot
        // compile the method without PresentationFramework (BadImageFormatException), and every
        // request, ?conn included, goes unanswered.
        [Fact]
        public void WebApiServer_StartsWithItsEmbeddedScript()
        {
            WebAPIAjaxServer server = new WebAPIAjaxServer();
            try
            {
                Assert.True(server.Start("http://127.0.0.1:" + FreePort() + "/webapi/", false));
            }
            finally
            {
                server.Stop();
            }
        }

        // A gauge definition loads as the handlers read it (XmlSerializer over GaugeDefinition) and
        // its values evaluate with the RPN parser GaugeHelper hands them to, clamped to their
        // limits. (GaugeHelper itself cannot run under Mono: it reaches the script handler, a WPF
        // window, for script-backed variables.)
        [Fact]
        public void GaugeDefinition_LoadsAndItsRpnValuesEvaluate()
        {
            string xml =
                "<Gauge Name=\"TestSpeed\" Version=\"1\">" +
                "<Image Name=\"bg.png\" ImageSizes=\"200,100\" />" +
                "<Element><Position X=\"100\" Y=\"50\" /><Image Name=\"needle.png\" />" +
                "<Rotate><Value Minimum=\"0\" Maximum=\"3\">250 100 /</Value></Rotate>" +
                "<Visible>1 2 &lt;</Visible></Element>" +
                "<Mouse><Area><Area><Position X=\"10\" Y=\"10\" /><Size X=\"20\" Y=\"20\" />" +
                "<Click Event=\"AP_MASTER\"><Value>2 3 *</Value></Click></Area></Area></Mouse>" +
                "</Gauge>";
            GaugeDefinition gd = (GaugeDefinition)new XmlSerializer(typeof(GaugeDefinition)).Deserialize(new StringReader(xml));
            Assert.Equal("TestSpeed", gd.Name);
            Assert.Equal(200, gd.background.Width);
            Assert.Equal(100, gd.background.Height);
            Element needle = gd.elements[0];
            Assert.Equal(50f, needle.Position.Y);
            Area area = gd.mouses[0].areas[0].areas[0];
            Assert.Equal("AP_MASTER", area.Click.Event);

            RPNParser parser = new RPNParser();
            Value rotate = needle.Rotate.Value;
            Assert.Equal(2.5, rotate.Validate(parser.Parse(rotate.RPN)), 6);
            rotate.RPN = "450 100 /";
            Assert.Equal(3.0, rotate.Validate(parser.Parse(rotate.RPN)), 6);
        }

        // A gauge entry whose definition did not load (gaugeDef null) still copies, without one.
        [Fact]
        public void GaugeEntry_WithoutDefinitionClones()
        {
            FlightSimGauge entry = new FlightSimGauge() { File = "missing.xml", buttons = new List<FlightSimGaugeButton>() };
            FlightSimGauge copy = entry.Clone();
            Assert.Equal("missing.xml", copy.File);
            Assert.Null(copy.gaugeDef);
        }

        // Gauge text goes to the browser inside a JSON update; a quote in it must not break it.
        [Fact]
        public void WebUpdate_TextWithQuoteGivesValidJson()
        {
            WebUpdateItem item = new WebUpdateItem(3, 1);
            item.UpdateText("GAP 2\" \\ 3", "Arial", 12, "left", "top", "0xFFFFFF", false, false, true);
            Assert.Equal("GAP 2\" \\ 3", (string)Newtonsoft.Json.Linq.JObject.Parse(item.GetJSON())["gaugeText"]);
        }

        // The route map joins only waypoints that follow each other in the flight plan: two near
        // groups (north, south) with distant waypoints between them (east, far, west) show no leg
        // from east to west across the map centre.
        [Fact]
        public void RouteMap_DrawsNoLegBetweenWaypointsThatAreNotNeighbours()
        {
            FlightPlan route = new FlightPlan() { MapZoom = 10 };
            foreach (double[] p in new[] { new[] { 0.05, 0 }, new[] { 0, 1.0 }, new[] { 5.0, 0 }, new[] { 0, -1.0 }, new[] { -0.05, 0 } })
                route.waypoints.Add(new GeoLocation(p[0], p[1]) { Icao = "" });
            using (System.Drawing.Bitmap map = new RoutePicture().GetLiveCut(route, new GeoLocation(0, 0), new SimFacilitiesList(), "-", 200, 200))
            {
                for (int y = 98; y <= 102; y++)
                    Assert.Equal(0, map.GetPixel(100, y).A);
            }
        }

        // With "Transparent Web Pages" the layout the page loads says so and lists the gauge's
        // background (image 0) as nothing to show, so the page neither paints nor fetches it.
        [Fact]
        public void WebFipServer_TransparentLayoutListsNoBackground()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/webfips/";
            WebFipAjaxServer server = new WebFipAjaxServer();
            Assert.True(server.Start(url));
            bool old = Definitions.Instance.WebFipsTransparent;
            try
            {
                for (int i = 0; i < 2; i++)
                {
                    WebImageItem img = (WebImageItem)FormatterServices.GetUninitializedObject(typeof(WebImageItem));
                    img.gaugeIdx = 3;
                    img.imgIdx = i;
                    img.base64 = "AAAA";
                    server._images.Enqueue(img);
                }
                Definitions.Instance.WebFipsTransparent = true;
                string layout = Text(Send(url + "?layout=1"));
                Assert.Contains("\"transparent\": \"1\"", layout);
                Assert.Matches("\"imgIdx\": \"0\"[^}]*\"kind\": \"none\"", layout);
                Assert.Matches("\"imgIdx\": \"1\"[^}]*\"kind\": \"image\"", layout);
            }
            finally
            {
                Definitions.Instance.WebFipsTransparent = old;
                server.Stop();
            }
        }

        // The web gauges server hands the browser a queued picture, drops a removed gauge's
        // pictures, serves its page, and passes clicks and wheel turns on to _mouseEvents and typed
        // input to _inputEvents.
        [Fact]
        public void WebFipServer_ServesQueuedImageAndTakesMouseEvents()
        {
            int port = FreePort();
            string url = "http://127.0.0.1:" + port + "/webfips/";
            WebFipAjaxServer server = new WebFipAjaxServer();
            Assert.True(server.Start(url));
            try
            {
                byte[] picture = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
                WebImageItem img = (WebImageItem)FormatterServices.GetUninitializedObject(typeof(WebImageItem));
                img.gaugeIdx = 3;
                img.imgIdx = 1;
                img.base64 = Convert.ToBase64String(picture);
                server._images.Enqueue(img);

                HttpWebResponse resp = Send(url + "?img=3_1");
                Assert.Equal("image/png", resp.ContentType);
                Assert.Equal(picture, Bytes(resp));
                Assert.Equal(404, (int)Send(url + "?img=3_2").StatusCode);
                Assert.Contains("<html", Text(Send(url)));

                Text(Send(url + "?evt=click&g=3&x=10&y=20&b=0"));
                Assert.True(server._mouseEvents.TryDequeue(out WebMouseEvent click));
                Assert.Equal(MOUSE_EVT_TYPE.CLICK, click.type);
                Assert.Equal(3, click.gaugeId);
                Assert.Equal(10, click.posX);
                Assert.Equal(20, click.posY);
                Assert.Equal(MOUSE_BUTTON.LEFT, click.button);

                Text(Send(url + "?evt=wheel&g=3&x=1&y=2&d=-1"));
                Assert.True(server._mouseEvents.TryDequeue(out WebMouseEvent wheel));
                Assert.Equal(MOUSE_EVT_TYPE.WHEEL, wheel.type);
                Assert.Equal(-1, wheel.delta);

                // typed input: the page sends the text UTF-8 encoded, with gauge and element number
                Text(Send(url + "?input=" + Uri.EscapeDataString("12\u00b05 \u00fc") + "&g=3&e=2"));
                Assert.True(server._inputEvents.TryDequeue(out WebInputEvent input));
                Assert.Equal(3, input.gaugeId);
                Assert.Equal(2, input.elenum);
                Assert.Equal("12\u00b05 \u00fc", input.value);

                server._toRemove.Enqueue(3);
                Assert.Equal(404, (int)Send(url + "?img=3_1").StatusCode);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
