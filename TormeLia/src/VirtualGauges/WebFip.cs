/*
 * Turns a gauge definition into image items for the browser and keeps their state current.
 * SetCurrentGauge builds an item for the background when there is one (number 0) and one for each
 * input, image or text element (element index plus 1). UpdateImages feeds the sim data into a
 * private GaugeHelper, runs the gauge scripts and recomputes every item's WebUpdateItem through
 * ComputeElement. Mouse input from the browser comes back through the GetMouse...Event methods,
 * which map layout pixels back to gauge coordinates and look up the mouse area. ScaleX and ScaleY,
 * derived from the layout size and the background size, do that conversion both ways.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using TormeLia.SaitekPanels.XmlConfiguration;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// One gauge shown in the browser: its pictures (background and element images) go to the web
    /// server once as WebImageItems, and UpdateImages refreshes the state of each (position,
    /// rotation, mask, text, visibility) in the items' WebUpdateItem, the way the FIP renderer
    /// (SaitekPanels DirectOutputAPI FipDevice.GetPage) places them on the hardware display.
    /// Positions are sent in the size the layout gives the gauge (xSize x ySize).
    /// </summary>
    public class WebFip
    {
        /// <summary>
        /// Shared with the layout. Its xSize and ySize set the scale, and its xPos and yPos give
        /// the gauge position sent with each item.
        /// </summary>
        public DesktopFipDef myDefinition;
        public FlightSimGauge currentGauge;
        public int gaugeId;
        public WebFIPControl myControl;
        /// <summary>
        /// Replaced rather than cleared on each gauge change, so a list handed out earlier keeps
        /// the old items.
        /// </summary>
        public List<WebImageItem> myImages = new List<WebImageItem>();

        private readonly ImageManager myImgManager;
        private readonly GaugeHelper myHelper = new GaugeHelper();
        /// <summary>
        /// Last L-var string sent for each item number, so an unchanged picture is not sent again.
        /// It is cleared when the gauge changes.
        /// </summary>
        private readonly Dictionary<int, string> lastLVarImages = new Dictionary<int, string>();
        /// <summary>
        /// Set by SetVisibility and read only in UpdateImages, which marks every item of the gauge
        /// invisible while it is set.
        /// </summary>
        private bool hidden = false;

        public WebFip(DesktopFipDef def, FlightSimGauge gauge, int id, ImageManager imgManager)
        {
            this.myDefinition = def;
            this.currentGauge = gauge;
            this.gaugeId = id;
            this.myImgManager = imgManager;
            SetCurrentGauge(gauge);
        }

        /// <summary>
        /// Shows another gauge under this id: the image items are built anew for it.
        /// </summary>
        public void SetCurrentGauge(FlightSimGauge gauge)
        {
            currentGauge = gauge;
            myImages = new List<WebImageItem>();
            lastLVarImages.Clear();
            int id = gaugeId;
            DesktopFipDef def = myDefinition;
            ImageManager imgManager = myImgManager;
            // gaugeDef must not be null here; the list control leaves out gauges without one.
            GaugeDefinition gd = gauge.gaugeDef;
            if (gd.background != null)
            {
                myImages.Add(new WebImageItem(id, 0, imgManager.GetImage(IMAGE_REQUESTER.WEB_FIP, gd.Name, gd.background.Name), def, gd.Name, WebImageItemType.IMAGE));
            }
            if (gd.elements != null)
            {
                // image number = element number (1-based), which input events refer to
                for (int i = 0; i < gd.elements.Count; i++)
                {
                    Element el = gd.elements[i];
                    // The order of the tests decides the item kind. An element with both Input and
                    // Image becomes an input, and one with both Image and GaugeText becomes an
                    // image. An element with none of the three gets no item, so item numbers can
                    // have gaps.
                    if (el.Input != null)
                    {
                        myImages.Add(new WebImageItem(id, i + 1, null, def, gd.Name, WebImageItemType.INPUT));
                    }
                    else if (el.Image != null)
                    {
                        myImages.Add(new WebImageItem(id, i + 1, imgManager.GetImage(IMAGE_REQUESTER.WEB_FIP, gd.Name, el.Image.Name), def, gd.Name, WebImageItemType.IMAGE));
                    }
                    else if (el.GaugeText != null)
                    {
                        // A text element starts with an empty picture; its content comes from
                        // UpdateText in ComputeElement.
                        myImages.Add(new WebImageItem(id, i + 1, "", def, gd.Name));
                    }
                }
            }
            // Items built without an update record are skipped. For the rest, the initial picture
            // and the item's gauge bounds are copied into the record.
            foreach (WebImageItem item in myImages)
            {
                if (item.wui == null) continue;
                if (item.base64 != null)
                    item.wui.UpdateBase64(item.base64);
                item.wui.gauX = item.gauX;
                item.wui.gauY = item.gauY;
                item.wui.gauW = item.gauW;
                item.wui.gauH = item.gauH;
            }
        }

        public void SetVisibility(bool visible)
        {
            hidden = !visible;
        }

        private double ScaleX
        {
            get
            {
                GaugeDefinition gd = currentGauge.gaugeDef;
                // Layout pixels per gauge pixel, e.g. a background 320 wide shown 480 wide gives
                // 1.5. With no background, or a width of 0, the scale is 1 and coordinates pass
                // through unchanged.
                return (gd.background != null && gd.background.Width > 0) ? myDefinition.xSize / gd.background.Width : 1.0;
            }
        }

        private double ScaleY
        {
            get
            {
                GaugeDefinition gd = currentGauge.gaugeDef;
                return (gd.background != null && gd.background.Height > 0) ? myDefinition.ySize / gd.background.Height : 1.0;
            }
        }

        /// <summary>
        /// Runs the gauge's scripts and recomputes the state of every image item.
        /// </summary>
        public void UpdateImages(GaugeHelper.variableDataStruct sus, Dictionary<string, uint> variableList, Dictionary<string, uint> stringList, SimFacilitiesList facilities)
        {
            // The helper receives this update's variables before anything else, so every value
            // computed below reads the same data.
            myHelper.UpdateData(sus, variableList, stringList);
            GaugeDefinition gd = currentGauge.gaugeDef;
            RunScripts(gd);

            // hidden takes precedence over the gauge's Visible script, and with no Visible value
            // the gauge shows.
            bool gaugeVisible = !hidden && (gd.Visible == null || gd.Visible.Value == null || myHelper.GetVisibleValue(gd.Visible.Value));
            string redirect = "";
            if (gd.redirect != null)
            {
                // A url script takes precedence over a fixed url; with neither, the redirect is an
                // empty string.
                redirect = gd.redirect.urlScript != null ? myHelper.GetStrValue(gd.redirect.urlScript) : (gd.redirect.url ?? "");
            }
            double sx = ScaleX;
            double sy = ScaleY;

            foreach (WebImageItem item in myImages)
            {
                WebUpdateItem wui = item.wui;
                if (wui == null) continue;
                wui.gaugeInVisible = !gaugeVisible;
                wui.redirect = redirect;
                if (item.imgIdx == 0)
                {
                    // The background always fills the whole layout size from 0,0, e.g. 480 x 480,
                    // and needs no element state.
                    wui.UpdateBase(0, 0, Convert.ToInt32(myDefinition.xSize), Convert.ToInt32(myDefinition.ySize), true, myDefinition);
                    continue;
                }
                // Item number n maps back to element n-1, the numbering set in SetCurrentGauge.
                Element el = gd.elements[item.imgIdx - 1];
                ComputeElement(myHelper, el, wui, sx, sy);
                // The gauge's own position and size in the layout are set on every element item
                // after ComputeElement, rounded to whole pixels.
                wui.gauX = Convert.ToInt32(myDefinition.xPos);
                wui.gauY = Convert.ToInt32(myDefinition.yPos);
                wui.gauW = Convert.ToInt32(myDefinition.xSize);
                wui.gauH = Convert.ToInt32(myDefinition.ySize);
                // Only image elements can have a picture that changes while running.
                if (el.Image != null && el.Input == null)
                {
                    UpdateDynamicImage(item, el, sus, facilities);
                }
            }
        }

        /// <summary>
        /// Pictures that change while running: an image held as base64 in an L-var, and the route
        /// map ("RoutePicture..." names) drawn from the current flight plan.
        /// </summary>
        private void UpdateDynamicImage(WebImageItem item, Element el, GaugeHelper.variableDataStruct sus, SimFacilitiesList facilities)
        {
            string name = el.Image.Name ?? "";
            if (name.StartsWith("(L:"))
            {
                // A missing or empty L-var keeps the picture already shown. A different string
                // replaces it both on the item and in the update record.
                if (SimVarCache.LocalVariables.TryGetValue(name, out LVarValue lv) && !string.IsNullOrEmpty(lv.strVal))
                {
                    if (!lastLVarImages.TryGetValue(item.imgIdx, out string last) || last != lv.strVal)
                    {
                        lastLVarImages[item.imgIdx] = lv.strVal;
                        item.base64 = lv.strVal;
                        item.wui.UpdateBase64(lv.strVal);
                    }
                }
            }
            else if (name.StartsWith("RoutePicture") && facilities != null)
            {
                // The route map is drawn again on every update. A null result, e.g. when no flight
                // plan is loaded, keeps the previous picture.
                Bitmap map = DrawRoute(name, el, sus, facilities);
                if (map != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        map.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        item.base64 = Convert.ToBase64String(ms.ToArray());
                    }
                    item.wui.UpdateBase64(item.base64);
                }
            }
        }

        internal static Bitmap DrawRoute(string name, Element el, GaugeHelper.variableDataStruct sus, SimFacilitiesList facilities)
        {
            FlightPlan plan = MainWindow.Instance != null ? MainWindow.Instance.currentPlan : null;
            if (plan == null) return null;
            // RoutePictureBoeing names also start with RoutePicture, which is how they reach this
            // method; the prefix then picks the subclass.
            RoutePicture pic = name.StartsWith("RoutePictureBoeing") ? new RoutePictureBoeing() : new RoutePicture();
            GeoLocation userLoc = new GeoLocation(sus.maSus.latitude, sus.maSus.longitude, sus.maSus.altitude);
            // The picture size comes from the element's image, falling back to 320 for a width or
            // height of 0 or less.
            return pic.GetLiveCut(plan, userLoc, facilities, sus.maSus.currWp, el.Image.Width > 0 ? el.Image.Width : 320, el.Image.Height > 0 ? el.Image.Height : 320);
        }

        public MouseEvent GetMouseClickEvent(int posX, int posY)
        {
            // Layout pixels are divided by the scale to reach gauge coordinates, e.g. a click at
            // 300 with scale 1.5 tests the point 200.
            Area area = FindArea(currentGauge.gaugeDef, myHelper, posX / ScaleX, posY / ScaleY);
            // Only an area with a non-blank Click event yields an event, and ValueToSet comes from
            // the Click value when one is present.
            if (area == null || area.Click == null || string.IsNullOrWhiteSpace(area.Click.Event)) return null;
            MouseEvent mevt = new MouseEvent(area.guid, area.Click.Event);
            if (area.Click.Value != null) mevt.ValueToSet = myHelper.GetDblValue(area.Click.Value);
            // The event repeats when the area or its Click asks for it; Click.Repeat is text, read
            // through IsTrue.
            mevt.repeat = area.Repeat || IsTrue(area.Click.Repeat);
            return mevt;
        }

        public MouseEvent GetMouseReleaseEvent(int posX, int posY)
        {
            Area area = FindArea(currentGauge.gaugeDef, myHelper, posX / ScaleX, posY / ScaleY);
            if (area == null) return null;
            if (area.Release == null || string.IsNullOrWhiteSpace(area.Release.Event))
            {
                // a release over a repeating area without a Release action still ends the repeat
                return (area.Click != null && area.Click.Event != null) ? new MouseEvent(area.guid, "") : null;
            }
            MouseEvent mevt = new MouseEvent(area.guid, area.Release.Event);
            if (area.Release.Value != null) mevt.ValueToSet = myHelper.GetDblValue(area.Release.Value);
            return mevt;
        }

        public MouseEvent GetMouseWheelEvent(int posX, int posY, int delta)
        {
            Area area = FindArea(currentGauge.gaugeDef, myHelper, posX / ScaleX, posY / ScaleY);
            // The wheel uses the same area lookup as clicks, then WheelEvent picks the up or down
            // action.
            return WheelEvent(area, myHelper, delta);
        }

        internal static bool IsTrue(string s)
        {
            // Accepts only true in any letter case, or 1, after trimming. For example, " TRUE " is
            // true, while yes and 2 are false.
            return s != null && (s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) || s.Trim() == "1");
        }

        internal static MouseEvent WheelEvent(Area area, GaugeHelper helper, int delta)
        {
            if (area == null || area.Wheel == null) return null;
            // Any delta that is not positive, including 0, picks the down event and the down
            // value.
            string evt = delta > 0 ? area.Wheel.UpEvent : area.Wheel.DownEvent;
            Value val = delta > 0 ? area.Wheel.ValueUp : area.Wheel.ValueDown;
            // A blank event name gives no event even when a value is set.
            if (string.IsNullOrWhiteSpace(evt)) return null;
            MouseEvent mevt = new MouseEvent(area.guid, evt);
            if (val != null) mevt.ValueToSet = helper.GetDblValue(val);
            return mevt;
        }

        /// <summary>
        /// The visible mouse area (the areas nested in each Mouse/Area, as the handlers prepare
        /// them) under the point, in gauge coordinates; the last one listed wins.
        /// </summary>
        internal static Area FindArea(GaugeDefinition gd, GaugeHelper helper, double x, double y)
        {
            Area found = null;
            if (gd == null || gd.mouses == null) return null;
            foreach (Mouse mouse in gd.mouses)
            {
                if (mouse.areas == null) continue;
                foreach (Area area in mouse.areas)
                {
                    // Only areas nested one level inside a Mouse area are tested; the outer area's
                    // own Position is never checked.
                    if (area.areas == null) continue;
                    foreach (Area a in area.areas)
                    {
                        if (a.Position == null || a.Size == null) continue;
                        // The left and top edges are inside and the right and bottom edges
                        // outside, e.g. Position 10 with Size 20 covers 10 up to but not including
                        // 30.
                        if (x >= a.Position.X && x < a.Position.X + a.Size.X && y >= a.Position.Y && y < a.Position.Y + a.Size.Y)
                        {
                            // An invisible area is passed over, so a hidden area listed later does
                            // not cover a visible one beneath it.
                            if (a.Visible == null || a.Visible.Value == null || helper.GetVisibleValue(a.Visible.Value))
                                found = a;
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Runs the Initialize script once and each Update script at its Frequency (per second; 0
        /// runs it every time), timed from its first run as the FIP renderer does.
        /// </summary>
        internal static void RunScripts(GaugeDefinition gd)
        {
            // firestart doubles as a run-once flag for Initialize, where 0 means it has not run
            // yet.
            if (gd.initialize != null && gd.initialize.firestart == 0)
            {
                gd.initialize.firestart = 1;
                Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(gd.initialize.Script);
            }
            if (gd.updates != null)
            {
                // Timing is kept in DateTime ticks of 100 ns and stored on each Update object
                // between calls.
                long now = DateTime.Now.Ticks;
                foreach (Update update in gd.updates)
                {
                    if (update.firestart == 0)
                        update.firestart = now;
                    // A firenext of 0 means the script is due now; otherwise it waits until the
                    // clock has passed firenext.
                    if (update.firenext == 0 || update.firenext < now)
                    {
                        Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(update.Script);
                        update.firecount++;
                        // The next run is firestart plus firecount periods, not the last run plus
                        // one period, so delays do not add up. A late gauge runs once per call
                        // until it catches up. Frequency 4 gives 250 ms, which is 2,500,000 ticks,
                        // so after 3 runs firenext is firestart + 7,500,000.
                        update.firenext = update.Frequency > 0 ? Convert.ToInt64(update.firestart + (update.firecount * ((1000.0 / update.Frequency) * 10000))) : 0;
                    }
                }
            }
        }

        /// <summary>
        /// State of one element in the given scale: visibility, top-left, size, rotation about
        /// (rotX, rotY) relative to the top-left, mask window and text, following the placement
        /// rules of the FIP renderer.
        /// </summary>
        internal static void ComputeElement(GaugeHelper helper, Element el, WebUpdateItem wui, double sx, double sy)
        {
            bool visible = el.Visible == null || el.Visible.Value == null || helper.GetVisibleValue(el.Visible.Value);
            double x = el.Position != null ? el.Position.X : 0;
            double y = el.Position != null ? el.Position.Y : 0;

            if (el.Input != null)
            {
                Input inp = el.Input;
                int fontHeight = inp.FontHeight;
                // A non-empty font height script replaces the fixed height. The box is the input's
                // width by the font height, both scaled to the layout.
                if (inp.FontHeightScript != null && !string.IsNullOrEmpty(inp.FontHeightScript.RPN))
                    fontHeight = Convert.ToInt32(helper.GetDblValue(inp.FontHeightScript));
                string color = ColorText(helper, inp.FontColor, inp.FontColorScript);
                string text = inp.Value != null ? helper.GetStringValue(inp.Value) : "";
                wui.UpdateBase(Convert.ToInt32(x * sx), Convert.ToInt32(y * sy), Convert.ToInt32(inp.Width * sx), Convert.ToInt32(fontHeight * sy), visible);
                // Inputs are always top-aligned and never italic.
                wui.UpdateText(text, inp.FontFace, Convert.ToInt32(fontHeight * sy), inp.HorizontalAlign, "top", color, inp.Bold, false, visible);
                return;
            }

            if (el.GaugeText != null && el.Image == null)
            {
                GaugeText gt = el.GaugeText;
                string text = helper.GetStringValue(gt.Value);
                int fontHeight = gt.FontHeight;
                if (gt.FontHeightScript != null && !string.IsNullOrEmpty(gt.FontHeightScript.RPN))
                {
                    fontHeight = Convert.ToInt32(helper.GetDblValue(gt.FontHeightScript));
                    // A script result of 0 falls back to 12, so the text keeps a size.
                    if (fontHeight == 0) fontHeight = 12;
                }
                // Alignment scripts take precedence over the fixed alignments.
                string vAlign = gt.VerticalAlignScript != null ? helper.GetStrValue(gt.VerticalAlignScript) : gt.VerticalAlign;
                string hAlign = gt.HorizontalAlignScript != null ? helper.GetStrValue(gt.HorizontalAlignScript) : gt.HorizontalAlign;
                // the FIP renderer draws a text 0.75 x its height above Position.Y
                wui.UpdateBase(Convert.ToInt32(x * sx), Convert.ToInt32((y - fontHeight * 0.75) * sy), 0, 0, visible);
                wui.UpdateText(text, gt.FontFace, Convert.ToInt32(fontHeight * sy), hAlign, vAlign, ColorText(helper, gt.FontColor, gt.FontColorScript), gt.Bold, gt.Italic, visible);
                return;
            }

            if (el.Image == null)
            {
                // An element with no image, text or input is sent as an empty, hidden box.
                wui.UpdateBase(0, 0, 0, 0, false);
                return;
            }

            double w = el.Image.Width;
            double h = el.Image.Height;
            // A size scale of 0 or less is ignored; a scale of 1.5 turns a 64 x 32 image into 96 x
            // 48.
            if (el.SizeScaleValue != null)
            {
                double scale = helper.GetDblValue(el.SizeScaleValue);
                if (scale > 0)
                {
                    w *= scale;
                    h *= scale;
                }
            }
            // The pivot is the image centre unless an Axis is given.
            double rotX = w / 2;
            double rotY = h / 2;
            double rotation = 0;
            // With an Axis, Position is where the axis point sits, so the top-left moves back by
            // the axis. With only a Rotate, Position is the centre; with neither, it is the
            // top-left.
            if (el.Image.Axis != null)
            {
                rotX = el.Image.Axis.X;
                rotY = el.Image.Axis.Y;
                x -= el.Image.Axis.X;
                y -= el.Image.Axis.Y;
            }
            else if (el.Rotate != null)
            {
                x -= w / 2;
                y -= h / 2;
            }
            // The angle is found before the shift because a shift on a rotating element moves
            // along the needle.
            if (el.Rotate != null && el.Rotate.Value != null)
            {
                rotation = RotationDegrees(helper, el);
            }

            int maskPosX = 0, maskPosY = 0, maskSizeX = 0, maskSizeY = 0;
            // With a mask, the shift moves the mask window, using the point table only.
            if (el.MaskImage != null)
            {
                double offX = 0, offY = 0;
                if (el.Shift != null && el.Shift.Value != null)
                {
                    double v = el.Shift.Value.Validate(helper.GetDblValue(el.Shift.Value));
                    Nonlinearity nl = el.Shift.nonLinearity ?? el.Image.nonLinearity;
                    Interpolate(nl, v, ref offX, ref offY);
                }
                if (el.MaskImage.Axis != null)
                {
                    offX += el.MaskImage.Axis.X;
                    // The mask axis is added on X but subtracted on Y.
                    offY -= el.MaskImage.Axis.Y;
                }
                maskPosX = Convert.ToInt32(offX * sx);
                maskPosY = Convert.ToInt32(offY * sy);
                // The window never exceeds the image size, and both are scaled to the layout.
                maskSizeX = Convert.ToInt32(Math.Min(el.MaskImage.Width, w) * sx);
                maskSizeY = Convert.ToInt32(Math.Min(el.MaskImage.Height, h) * sy);
            }
            else if (el.Shift != null && el.Shift.Value != null)
            {
                double v = el.Shift.Value.Validate(helper.GetDblValue(el.Shift.Value));
                // Each non-zero Scale component multiplies v, and a zero component later clears
                // that axis. For example, v 12.4 with Scale X 1 and Y 0 gives offX 12 and offY 0.
                if (el.Shift.Scale != null)
                {
                    if (el.Shift.Scale.X != 0f) v *= el.Shift.Scale.X;
                    if (el.Shift.Scale.Y != 0f) v *= el.Shift.Scale.Y;
                }
                double offX = Math.Round(v), offY = Math.Round(v);
                Nonlinearity nl = el.Shift.nonLinearity ?? el.Image.nonLinearity;
                // A point table with items replaces the rounded value on both axes.
                if (nl != null && nl.items != null && nl.items.Count > 0)
                {
                    offX = 0;
                    offY = 0;
                    Interpolate(nl, v, ref offX, ref offY);
                }
                if (el.Shift.Scale != null)
                {
                    if (el.Shift.Scale.X == 0f) offX = 0;
                    if (el.Shift.Scale.Y == 0f) offY = 0;
                }
                if (el.Rotate == null)
                {
                    x += offX;
                    y += offY;
                }
                else
                {
                    // along the needle: a pure X offset moves across it
                    double r = rotation * Math.PI / 180.0;
                    // For example, at rotation 0 an offY of 10 moves up by 10 (y minus 10). An
                    // offX of 10 alone turns r to -90 degrees, so x changes by -10 and y stays.
                    double d = offX != 0 ? offX : offY;
                    if (offX != 0 && offY == 0) r -= 0.5 * Math.PI;
                    x += Math.Sin(r) * d;
                    y -= Math.Cos(r) * d;
                }
            }

            // The pivot is sent relative to the top-left, and both are in layout scale.
            wui.UpdateBase(Convert.ToInt32(x * sx), Convert.ToInt32(y * sy), Convert.ToInt32(w * sx), Convert.ToInt32(h * sy), visible);
            wui.UpdateRotation(rotation, Convert.ToInt32(rotX * sx), Convert.ToInt32(rotY * sy), visible);
            wui.UpdateMask(maskPosX, maskPosY, maskSizeX, maskSizeY, visible);
        }

        private static string ColorText(GaugeHelper helper, string fontColor, Value fontColorScript)
        {
            // The default is black. A fixed colour has 0x turned into #, e.g. 0xFF0000 gives
            // #FF0000. A non-empty colour script takes precedence, and its result is written as
            // six hex digits, e.g. 255 gives #0000FF.
            string color = "#000000";
            if (!string.IsNullOrEmpty(fontColor)) color = fontColor.Replace("0x", "#");
            if (fontColorScript != null && !string.IsNullOrEmpty(fontColorScript.RPN))
                color = "#" + Convert.ToInt32(helper.GetDblValue(fontColorScript)).ToString("X6");
            return color;
        }

        /// <summary>
        /// Offset for value v on the point table: linear between the two items around v.
        /// </summary>
        private static void Interpolate(Nonlinearity nl, double v, ref double offX, ref double offY)
        {
            if (nl == null || nl.items == null) return;
            // Items are walked in listed order, and the first pair that brackets v wins, in either
            // direction. A v outside every pair leaves offX and offY as the caller set them. For
            // example, items at values 0 and 10 with X 0 and 100 give an X of 25 for v 2.5.
            for (int i = 1; i < nl.items.Count; i++)
            {
                double fromVal = nl.items[i - 1].Value;
                double toVal = nl.items[i].Value;
                if ((v >= fromVal && v <= toVal) || (v >= toVal && v <= fromVal))
                {
                    double progress = Math.Abs((v - fromVal) / (toVal - fromVal));
                    offX = nl.items[i - 1].X + progress * (nl.items[i].X - nl.items[i - 1].X);
                    offY = nl.items[i - 1].Y + progress * (nl.items[i].Y - nl.items[i - 1].Y);
                    return;
                }
            }
        }

        /// <summary>
        /// Needle angle in degrees from the direction the picture points to: the Rotate value is in
        /// radians, or is mapped through the table (items in degrees, or points the needle aims at).
        /// </summary>
        private static double RotationDegrees(GaugeHelper helper, Element el)
        {
            // The validated value is read as radians; without a table, the direction is simply
            // (cos a, sin a).
            double a = el.Rotate.Value.Validate(helper.GetDblValue(el.Rotate.Value));
            double dx = Math.Cos(a), dy = Math.Sin(a);
            Nonlinearity nl = el.Rotate.nonLinearity ?? el.Image.nonLinearity;
            if (nl != null && nl.items != null && nl.items.Count > 1)
            {
                // Sorting reorders the table in place by value.
                nl.SortItemsByValue();
                int i = 1;
                while (i < nl.items.Count - 1 && a > nl.items[i].Value) i++;
                NonLinearityItem from = nl.items[i - 1];
                NonLinearityItem to = nl.items[i];
                double progress = (to.Value != from.Value) ? (a - from.Value) / (to.Value - from.Value) : 0;
                // The upper item of the pair decides how the pair is read.
                if (to.IsDegrees)
                {
                    double deg = (from.degrees + progress * (to.degrees - from.degrees)) * Math.PI / 180.0;
                    dx = Math.Cos(deg);
                    dy = Math.Sin(deg);
                }
                else
                {
                    // Table points are taken relative to the element Position. The from direction
                    // is rotated toward the to direction by progress times the angle between them.
                    double px = el.Position != null ? el.Position.X : 0;
                    double py = el.Position != null ? el.Position.Y : 0;
                    double fx = from.X - px, fy = from.Y - py;
                    double between = AngleBetween(fx, fy, to.X - px, to.Y - py) * Math.PI / 180.0 * progress;
                    dx = Math.Cos(between) * fx - Math.Sin(between) * fy;
                    dy = Math.Sin(between) * fx + Math.Cos(between) * fy;
                }
            }
            double ox = 1, oy = 0;
            // The reference direction is (1, 0) unless PointsTo says north, south or west; an Axis
            // PointsTo takes precedence over the image's.
            string pointsTo = el.Image.Axis != null && el.Image.Axis.PointsTo != null ? el.Image.Axis.PointsTo : el.Image.PointsTo;
            if (pointsTo != null)
            {
                switch (pointsTo.ToLower())
                {
                    case "north": ox = 0; oy = 1; break;
                    case "south": ox = 0; oy = -1; break;
                    case "west": ox = -1; oy = 0; break;
                }
            }
            // The result is the needle's angle from the picture's own direction, e.g. a picture
            // pointing along (1, 0) and a value of pi/2 give 90.
            return AngleBetween(ox, oy, dx, dy);
        }

        private static double AngleBetween(double ax, double ay, double bx, double by)
        {
            // Signed angle from a to b in degrees, from -180 to 180, e.g. (1, 0) to (0, 1) gives
            // 90.
            return Math.Atan2(ax * by - ay * bx, ax * bx + ay * by) * 180.0 / Math.PI;
        }
    }
}
