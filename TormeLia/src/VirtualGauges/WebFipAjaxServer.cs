/*
 * Runs a small HTTP endpoint on HttpListener that serves one embedded HTML page plus JSON, PNG and
 * plain-text answers, choosing the answer from the query parameters. Producers outside the request
 * path enqueue into the public queues. DrainQueues folds those queues into the keyed dictionaries
 * under the lock on images, and it runs both from a 100 ms timer and at the start of every
 * request. layoutVersion counts structural changes so the polling page knows when to fetch the
 * layout again. Page clicks and typed values travel the other way, through _mouseEvents and
 * _inputEvents, for a consumer to dequeue. Start must run before any request is accepted, and Stop
 * tears down the timer and the listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// HTTP server of the web gauges (under /webfips/). The handler fills the queues from its own
    /// thread; requests drain them into the current image set, which the page in
    /// Resources/WebFips.html polls, and mouse clicks and typed input come back through
    /// _mouseEvents and _inputEvents.
    /// </summary>
    public class WebFipAjaxServer
    {
        /// <summary>
        /// New image items: DrainQueues stores each one under its "gaugeIdx_imgIdx" key, copies its
        /// wui into updates when present, and bumps layoutVersion.
        /// </summary>
        public ConcurrentQueue<WebImageItem> _images = new ConcurrentQueue<WebImageItem>();
        /// <summary>
        /// Per-image updates; DrainQueues skips null entries, so enqueuing null has no effect.
        /// </summary>
        public ConcurrentQueue<WebUpdateItem> _imageUpdates = new ConcurrentQueue<WebUpdateItem>();
        public ConcurrentQueue<WebMouseEvent> _mouseEvents = new ConcurrentQueue<WebMouseEvent>();
        public ConcurrentQueue<WebInputEvent> _inputEvents = new ConcurrentQueue<WebInputEvent>();
        /// <summary>
        /// Only the count of entries matters: each dequeued value, true or false, bumps
        /// layoutVersion once.
        /// </summary>
        public ConcurrentQueue<bool> _forceRefresh = new ConcurrentQueue<bool>();
        /// <summary>
        /// Gauge numbers whose images, updates and place are all dropped on the next drain.
        /// </summary>
        public ConcurrentQueue<int> _toRemove = new ConcurrentQueue<int>();

        // current state, keyed "gaugeIdx_imgIdx"; guarded by itself
        private readonly Dictionary<string, WebImageItem> images = new Dictionary<string, WebImageItem>();
        /// <summary>
        /// Same keys as images and guarded by the same lock on images; this is what the updates
        /// request returns.
        /// </summary>
        private readonly Dictionary<string, WebUpdateItem> updates = new Dictionary<string, WebUpdateItem>();
        // last place and size of each gauge, "x,y,w,h"
        private readonly Dictionary<int, string> places = new Dictionary<int, string>();
        // bumped on each forced refresh; the page reloads its layout when it sees a new value
        private int layoutVersion = 0;
        /// <summary>
        /// HTML loaded from the embedded resource on the first Start that gets that far, then
        /// reused by later Starts.
        /// </summary>
        private string page;
        // drains the queues while no page polls, so the handler's updates don't pile up
        private System.Threading.Timer drainTimer;

        protected HttpListener Listener;
        protected bool IsStarted;

        /// <summary>
        /// Returns false when already started or when any step throws, because the exception is
        /// swallowed. A UrlBase that HttpListener rejects, for example one without a trailing
        /// slash, ends up here as false.
        /// </summary>
        public bool Start(String UrlBase)
        {
            if (IsStarted) return false;
            try
            {
                // The first tick comes after 100 ms and then one every 100 ms on a pool thread;
                // the lock inside DrainQueues lets ticks overlap with requests.
                if (drainTimer == null)
                    drainTimer = new System.Threading.Timer(_ => DrainQueues(), null, 100, 100);
                if (page == null)
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TormeLia.Resources.WebFips.html"))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        page = reader.ReadToEnd();
                    }
                }
                if (Listener == null)
                    Listener = new HttpListener();
                Listener.Prefixes.Add(UrlBase);
                Listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
                IsStarted = true;
                Listener.Start();
                // Arms only the first accept; each callback re-arms the next one itself.
                Listener.BeginGetContext(new AsyncCallback(WebRequestCallback), Listener);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// The timer is disposed even when no listener exists. IsStarted is reset only when there
        /// was a listener, and a later Start builds a new HttpListener because the field is nulled.
        /// </summary>
        public void Stop()
        {
            drainTimer?.Dispose();
            drainTimer = null;
            if (Listener != null)
            {
                Listener.Close();
                Listener = null;
                IsStarted = false;
            }
        }

        /// <summary>
        /// Re-arms the accept before handling the request, so several ProcessRequest calls can run
        /// at once on different threads. After Stop, EndGetContext throws and the catch ends the
        /// loop.
        /// </summary>
        protected void WebRequestCallback(IAsyncResult result)
        {
            if (Listener == null) return;
            try
            {
                HttpListenerContext context = Listener.EndGetContext(result);
                Listener.BeginGetContext(new AsyncCallback(WebRequestCallback), Listener);
                ProcessRequest(context);
            }
            catch { }
        }

        /// <summary>
        /// Moves what the handler queued into the current image set: removals first, then new
        /// images, then the latest update of each image.
        /// </summary>
        private void DrainQueues()
        {
            // Removals run before additions so that a gauge removed and re-added in the same drain
            // keeps its new images. For example, with 3 in _toRemove and item 3_0 in _images, the
            // old 3_* keys go first and then 3_0 is stored.
            lock (images)
            {
                while (_toRemove.TryDequeue(out int gaugeId))
                {
                    // The trailing underscore keeps gauge 1 from matching keys of gauge 12, such
                    // as "12_0".
                    string prefix = gaugeId.ToString(CultureInfo.InvariantCulture) + "_";
                    // The keys are copied with ToList because removing from a dictionary while
                    // enumerating its Keys would throw.
                    foreach (string key in images.Keys.Where(k => k.StartsWith(prefix)).ToList())
                    {
                        images.Remove(key);
                        updates.Remove(key);
                    }
                    places.Remove(gaugeId);
                    layoutVersion++;
                }
                while (_images.TryDequeue(out WebImageItem img))
                {
                    images[img.gaugeIdx + "_" + img.imgIdx] = img;
                    if (img.wui != null)
                        updates[img.gaugeIdx + "_" + img.imgIdx] = img.wui;
                    layoutVersion++;
                }
                while (_imageUpdates.TryDequeue(out WebUpdateItem upd))
                {
                    if (upd == null) continue;
                    updates[upd.gaugeIdx + "_" + upd.imgIdx] = upd;
                    // a gauge moved or resized in the layout: the page lays the gauges out again
                    string place = upd.gauX + "," + upd.gauY + "," + upd.gauW + "," + upd.gauH;
                    // The first update of a gauge only records its place. A later one with a
                    // different place bumps the version, for example "0,0,200,200" followed by
                    // "10,0,200,200".
                    if (places.TryGetValue(upd.gaugeIdx, out string last) && last != place)
                        layoutVersion++;
                    places[upd.gaugeIdx] = place;
                }
                while (_forceRefresh.TryDequeue(out bool _))
                {
                    layoutVersion++;
                }
            }
        }

        /// <summary>
        /// Checks the parameters in a fixed order (evt, input, img, layout, updates) and answers
        /// only the first one present; with none of them, the path decides between the page and
        /// 404.
        /// </summary>
        protected virtual void ProcessRequest(HttpListenerContext Context)
        {
            HttpListenerRequest request = Context.Request;
            HttpListenerResponse response = Context.Response;
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Cache-Control", "no-cache");

            // Draining here lets the response reflect anything queued since the last timer tick.
            DrainQueues();
            // UTF-8, as the page encodes; request.QueryString would decode with the system code page
            var query = System.Web.HttpUtility.ParseQueryString(request.Url.Query, Encoding.UTF8);

            if (query["evt"] != null)
            {
                // mouse: evt=click|release|wheel&g=gauge&x=..&y=..[&b=0|1][&d=delta]
                try
                {
                    int g = int.Parse(query["g"], CultureInfo.InvariantCulture);
                    // Coordinates may arrive as fractions and are truncated toward zero, so "12.7"
                    // becomes 12. Any parse failure drops the event but still answers OK.
                    int x = (int)double.Parse(query["x"], CultureInfo.InvariantCulture);
                    int y = (int)double.Parse(query["y"], CultureInfo.InvariantCulture);
                    // A missing b, or any value other than "1", means the left button.
                    MOUSE_BUTTON b = query["b"] == "1" ? MOUSE_BUTTON.RIGHT : MOUSE_BUTTON.LEFT;
                    switch (query["evt"])
                    {
                        case "click":
                            _mouseEvents.Enqueue(new WebMouseEvent(g, x, y, b));
                            break;
                        case "release":
                            _mouseEvents.Enqueue(new WebMouseEvent(g, x, y, b, true));
                            break;
                        case "wheel":
                            // Wheel events need d. An evt value other than the three cases
                            // enqueues nothing.
                            _mouseEvents.Enqueue(new WebMouseEvent(g, x, y, int.Parse(query["d"], CultureInfo.InvariantCulture)));
                            break;
                    }
                }
                catch { }
                WriteText(response, "OK", "text/plain");
                return;
            }

            if (query["input"] != null)
            {
                // typed value of an input element: input=text&g=gauge&e=element number (1-based)
                try
                {
                    _inputEvents.Enqueue(new WebInputEvent(int.Parse(query["g"], CultureInfo.InvariantCulture),
                        int.Parse(query["e"], CultureInfo.InvariantCulture), query["input"]));
                }
                catch { }
                WriteText(response, "OK", "text/plain");
                return;
            }

            if (query["img"] != null)
            {
                // picture of one image item: img=gauge_image
                WebImageItem item = null;
                lock (images)
                {
                    // The lookup uses the parameter verbatim, so it must match the
                    // "gaugeIdx_imgIdx" key exactly.
                    images.TryGetValue(query["img"], out item);
                }
                byte[] data = null;
                try
                {
                    // Items with empty content get 404. So do marker values such as "mousearea" or
                    // "input", because they are not valid base64, so decoding throws and the catch
                    // leaves data null.
                    if (item != null && item.base64 != null && item.base64.Length > 0)
                        data = Convert.FromBase64String(item.base64);
                }
                catch { }
                if (data == null)
                {
                    NotFound(response);
                    return;
                }
                response.ContentType = "image/png";
                response.ContentLength64 = data.Length;
                response.StatusCode = 200;
                response.StatusDescription = "OK";
                // Disposing the output stream completes the response.
                using (Stream out_ = response.OutputStream)
                {
                    out_.Write(data, 0, data.Length);
                }
                return;
            }

            if (query["layout"] != null)
            {
                // the gauges and their image items: sent when the page loads and on each new version;
                // transparent pages (profile setting) get no background picture (image 0)
                StringBuilder sb = new StringBuilder();
                bool transparent = Definitions.Instance.WebFipsTransparent;
                lock (images)
                {
                    // Every value, numbers included, is written as a JSON string.
                    sb.Append("{\"version\": \"").Append(layoutVersion).Append("\", \"columns\": \"").Append(Columns())
                      .Append("\", \"transparent\": \"").Append(transparent ? 1 : 0).Append("\", \"images\": [");
                    bool first = true;
                    foreach (WebImageItem img in images.Values.OrderBy(i => i.gaugeIdx).ThenBy(i => i.imgIdx))
                    {
                        if (!first) sb.Append(",");
                        first = false;
                        // Checked in this order: in transparent mode image 0 is "none" whatever it
                        // holds. Next come the two marker values. Then non-empty content is
                        // "image", and null or empty content is "text".
                        string kind = transparent && img.imgIdx == 0 ? "none" : img.base64 == "mousearea" ? "mousearea" : img.base64 == "input" ? "input" : (img.base64 != null && img.base64.Length > 0 ? "image" : "text");
                        // the gauge's place and size as last updated (the layout may have moved it)
                        WebUpdateItem cur = img.wui;
                        // Place and size come from the item's attached wui when it has one,
                        // otherwise from the item's own fields.
                        sb.Append("{\"gaugeIdx\": \"").Append(img.gaugeIdx).Append("\", \"imgIdx\": \"").Append(img.imgIdx)
                          .Append("\", \"gauX\": \"").Append(cur != null ? cur.gauX : img.gauX).Append("\", \"gauY\": \"").Append(cur != null ? cur.gauY : img.gauY)
                          .Append("\", \"gauW\": \"").Append(cur != null ? cur.gauW : img.gauW).Append("\", \"gauH\": \"").Append(cur != null ? cur.gauH : img.gauH)
                          .Append("\", \"kind\": \"").Append(kind).Append("\"}");
                    }
                    sb.Append("]}");
                }
                WriteText(response, sb.ToString(), "application/json");
                return;
            }

            if (query["updates"] != null)
            {
                // current state of every image item, plus the layout version
                StringBuilder sb = new StringBuilder();
                lock (images)
                {
                    sb.Append("{\"version\": \"").Append(layoutVersion).Append("\", \"items\": [");
                    // Each item serializes itself through GetJSON. The order follows the
                    // dictionary, not gauge or image number.
                    sb.Append(string.Join(",", updates.Values.Select(u => u.GetJSON())));
                    sb.Append("]}");
                }
                WriteText(response, sb.ToString(), "application/json");
                return;
            }

            string path = request.Url.AbsolutePath;
            int idx = path.IndexOf("/webfips", StringComparison.OrdinalIgnoreCase);
            // Strips the case-insensitive "/webfips" prefix, which is 8 characters, along with
            // slashes. For example, "/WebFips/index.html" gives "index.html" and "/webfips/" gives
            // an empty name.
            string file = idx >= 0 ? path.Substring(idx + 8).Trim('/') : path.Trim('/');
            if (file.Length == 0 || file.Equals("index.html", StringComparison.OrdinalIgnoreCase))
            {
                WriteText(response, page ?? "", "text/html; charset=utf-8");
                return;
            }
            NotFound(response);
        }

        /// <summary>
        /// Number of gauge columns the page lays out (profile setting).
        /// </summary>
        private static int Columns()
        {
            // Read on each layout request, so a change to the setting shows on the page's next
            // layout fetch.
            return Definitions.Instance.WebFipColumns;
        }

        /// <summary>
        /// Encodes the text as UTF-8 and sets the length from the encoded bytes rather than the
        /// character count. Disposing the stream ends the response.
        /// </summary>
        private static void WriteText(HttpListenerResponse response, string text, string contentType)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            response.ContentType = contentType;
            response.ContentLength64 = buffer.Length;
            response.StatusCode = 200;
            response.StatusDescription = "OK";
            using (Stream out_ = response.OutputStream)
            {
                out_.Write(buffer, 0, buffer.Length);
            }
        }

        private static void NotFound(HttpListenerResponse response)
        {
            // Sends 404 with an empty body; closing the output stream is what completes the
            // response.
            response.ContentLength64 = 0;
            response.StatusCode = 404;
            response.StatusDescription = "File not found";
            response.OutputStream.Close();
        }
    }
}
