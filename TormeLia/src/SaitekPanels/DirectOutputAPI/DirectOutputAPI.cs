/*
 * Renders gauge pages for one display device into a reused 320×240 bitmap and turns its button
 * codes into script event names. Callers fill GaugeList with AddGaugeList, set currentPage, then
 * call GetPage on each tick. GetPage pushes fresh variable data into a private GaugeHelper, runs
 * the gauge's initialize and update scripts through ScriptHandler, and redraws text and image
 * elements. RotateImage and MaskImage produce the temporary transformed copies it draws.
 * CurrentGauge ties page selection to both GetPage and GetButtonPress, and GetButtonPress keeps
 * per-device press state so repeated codes alternate between press and release.
 */
using Candle;
using TormeLia.SaitekPanels.XmlConfiguration;
using TormeLia.Scripting;
using TormeLia.VirtualGauges;
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using HidLibrary;

namespace TormeLia.SaitekPanels.DirectOutputAPI
{
    /// <summary>
    /// Holds one device's handle, its gauge pages and the drawing surface they share; every page of
    /// a device is drawn into the same canvas.
    /// </summary>
    public class FipDevice
    {
        /// <summary>
        /// Holds the latest variable values; GetPage refreshes it before any script value,
        /// visibility test or text is read from it.
        /// </summary>
        private GaugeHelper myHelper = new GaugeHelper();

        public string serial;
        public IntPtr devPtr;
        /// <summary>
        /// Index into GaugeList. A negative value makes GetPage return null, and any value outside
        /// the list makes CurrentGauge return null.
        /// </summary>
        public int currentPage;
        public List<FlightSimGauge> GaugeList;
        /// <summary>
        /// Time of the last redraw. It starts at DateTime.MinValue, so the first GetPage call
        /// always redraws.
        /// </summary>
        private DateTime lastPageRefresh;
        public int ledState;
        public bool ledsOn = false;
        /// <summary>
        /// Font size for the button labels drawn in the left strip by GetPage.
        /// </summary>
        public float fontSize;
        /// <summary>
        /// The one bitmap GetPage returns on every call; callers get the same instance, which the
        /// next redraw overwrites.
        /// </summary>
        private Bitmap canvas;
        /// <summary>
        /// Draws onto canvas for the device's lifetime; its quality modes are set once in the
        /// constructor.
        /// </summary>
        private Graphics gr;
        private ImageManager myImgManager;
        private const double DegToRad = Math.PI / 180.0;
        /// <summary>
        /// Button codes reported an odd number of times, used by GetButtonPress to tell a press
        /// from the release that follows; it is kept per device, not per page.
        /// </summary>
        private List<uint> activeButtons = new List<uint>();

        /// <summary>
        /// Creates the fixed 320×240 ARGB canvas and its Graphics up front, so GetPage draws
        /// without allocating a surface each frame.
        /// </summary>
        public FipDevice(string serial, IntPtr devPtr, ImageManager manager)
        {
            this.serial = serial;
            this.devPtr = devPtr;
            this.GaugeList = new List<FlightSimGauge>();

            this.canvas = new Bitmap(320, 240, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            this.gr = Graphics.FromImage(this.canvas);
            this.gr.SmoothingMode = SmoothingMode.AntiAlias;
            this.gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
            this.gr.PixelOffsetMode = PixelOffsetMode.HighQuality;

            this.myImgManager = manager;
        }

        /// <summary>
        /// Releases the Graphics and swallows any exception it throws.
        /// </summary>
        public void Dispose()
        {
            try { this.gr.Dispose(); } catch { }
        }

        /// <summary>
        /// Appends pages in order, so a gauge's position in the list is the currentPage value that
        /// shows it.
        /// </summary>
        public void AddGaugeList(List<FlightSimGauge> gaugeList)
        {
            this.GaugeList.AddRange(gaugeList);
        }

        /// <summary>
        /// Maps a device button code to an event name for the current page. Codes 32 through 1024
        /// go to the gauge's side buttons when it has a buttons list; other codes are tried against
        /// the gauge's mouse areas. Returns null when there is no current gauge or no mapping
        /// applies. A returned ButtonPress may still carry no event when the list is too short.
        /// </summary>
        public ButtonPress GetButtonPress(uint buttonCode)
        {
            ButtonPress pressed = new ButtonPress();
            pressed.buttonCode = buttonCode;
            // Any code in this range toggles press state, but only the six powers of two 32, 64,
            // …, 1024 select a button.
            if (this.CurrentGauge != null && this.CurrentGauge.buttons != null && buttonCode >= 32 && buttonCode <= 1024)
            {
                // The first report of a code counts as a press (wasActive false) and is recorded;
                // the next report of the same code is the release (wasActive true) and clears it.
                if (activeButtons.Contains(buttonCode))
                {
                    pressed.wasActive = true;
                    activeButtons.Remove(buttonCode);
                }
                else
                {
                    pressed.wasActive = false;
                    activeButtons.Add(buttonCode);
                }

                switch (buttonCode)
                {
                    // Each bit maps to the next button slot, from 32→buttons[0] up to
                    // 1024→buttons[5]; a missing slot leaves evtStr unset.
                    case 32: if (CurrentGauge.buttons.Count > 0) pressed.evtStr = CurrentGauge.buttons[0].Event; break;
                    case 64: if (CurrentGauge.buttons.Count > 1) pressed.evtStr = CurrentGauge.buttons[1].Event; break;
                    case 128: if (CurrentGauge.buttons.Count > 2) pressed.evtStr = CurrentGauge.buttons[2].Event; break;
                    case 256: if (CurrentGauge.buttons.Count > 3) pressed.evtStr = CurrentGauge.buttons[3].Event; break;
                    case 512: if (CurrentGauge.buttons.Count > 4) pressed.evtStr = CurrentGauge.buttons[4].Event; break;
                    case 1024: if (CurrentGauge.buttons.Count > 5) pressed.evtStr = CurrentGauge.buttons[5].Event; break;
                }
                return pressed;
            }

            // Mouse areas are reached for codes outside 32–1024, or when the gauge has no buttons
            // list.
            if (this.CurrentGauge != null && this.CurrentGauge.gaugeDef != null && this.CurrentGauge.gaugeDef.mouses != null)
            {
                // Flattens the areas nested inside each mouse's areas into one list in document
                // order; only the inner areas are kept, so the indexes below count those.
                List<TormeLia.SaitekPanels.XmlConfiguration.Area> allAreas = new List<TormeLia.SaitekPanels.XmlConfiguration.Area>();
                foreach (TormeLia.SaitekPanels.XmlConfiguration.Mouse mouse in CurrentGauge.gaugeDef.mouses)
                {
                    if (mouse.areas != null)
                    {
                        foreach (TormeLia.SaitekPanels.XmlConfiguration.Area area in mouse.areas)
                        {
                            if (area.areas != null)
                            {
                                allAreas.AddRange(area.areas);
                            }
                        }
                    }
                }

                // Codes map out of order: 4→allAreas[0], 2→[1], 16→[2], 8→[3]. Any other code
                // returns the ButtonPress with no event, and this branch leaves wasActive at its
                // default.
                switch (buttonCode)
                {
                    case 16: if (allAreas.Count > 2) pressed.evtStr = allAreas[2].Click.Event; break;
                    case 8: if (allAreas.Count > 3) pressed.evtStr = allAreas[3].Click.Event; break;
                    case 4: if (allAreas.Count > 0) pressed.evtStr = allAreas[0].Click.Event; break;
                    case 2: if (allAreas.Count > 1) pressed.evtStr = allAreas[1].Click.Event; break;
                }
                return pressed;
            }
            // No current gauge, or no mouse definitions: nothing to report.
            return null;
        }


        /// <summary>
        /// Redraws the current page once its Timeout has elapsed and returns the shared canvas;
        /// between redraws it returns the previous frame unchanged. Any exception while updating or
        /// drawing is swallowed, and the canvas is returned as far as it was drawn. Returns null
        /// only when currentPage is negative.
        /// </summary>
        public Bitmap GetPage(GaugeHelper.variableDataStruct sus, Dictionary<string, uint> variableList, Dictionary<string, uint> stringList)
        {
            if (this.currentPage < 0)
            {
                return null;
            }

            try
            {
                // Data must reach the helper before any scripts or element values below are
                // evaluated.
                myHelper.UpdateData(sus, variableList, stringList);

                FlightSimGauge gauge = this.CurrentGauge;
                if (gauge != null && gauge.gaugeDef != null)
                {
                    // Any button with a non-blank name reserves an 80-pixel label strip on the
                    // left, and every background and element is then drawn 80 pixels further
                    // right.
                    float widthDiff = 0;
                    if (gauge.buttons != null && gauge.buttons.Count > 0)
                    {
                        foreach (FlightSimGaugeButton btn in gauge.buttons)
                        {
                            if (btn.Name != null && btn.Name.Trim().Length > 0)
                            {
                                widthDiff = 80;
                                break;
                            }
                        }
                    }

                    GaugeDefinition gaugeDef = gauge.gaugeDef;
                    // Elapsed time since the last redraw. With Timeout 100, a call 60 ms after a
                    // redraw returns the old frame and a call at 120 ms redraws.
                    TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - lastPageRefresh.Ticks);
                    if (ts.TotalMilliseconds > gauge.Timeout)
                    {
                        // The refresh time is taken before the scripts run, so their running time
                        // counts toward the next Timeout.
                        this.lastPageRefresh = DateTime.Now;

                        // firestart serves as a ran-once flag here: the initialize script runs
                        // only on the first redraw that sees this gaugeDef.
                        if (gaugeDef.initialize != null && gaugeDef.initialize.firestart == 0)
                        {
                            gaugeDef.initialize.firestart = 1;
                            ScriptHandler.Instance.ExecuteRemoteScriptCode(gaugeDef.initialize.Script);
                        }

                        if (gaugeDef.updates != null)
                        {
                            // Schedules are kept in ticks, 10,000 per millisecond.
                            long now = lastPageRefresh.Ticks;
                            foreach (TormeLia.SaitekPanels.XmlConfiguration.Update update in gaugeDef.updates)
                            {
                                // The first redraw that sees an update sets its start time. Later
                                // firings are counted from that start, so a late redraw does not
                                // push the schedule back.
                                if (update.firestart == 0)
                                {
                                    update.firestart = now;
                                }
                                // An update fires when it has never been scheduled or its due time
                                // has passed.
                                if (update.firenext == 0 || update.firenext < now)
                                {
                                    ScriptHandler.Instance.ExecuteRemoteScriptCode(update.Script);
                                    update.firecount++;
                                    if (update.Frequency > 0)
                                    {
                                        // Next due time is firestart plus firecount periods.
                                        // Frequency 4 gives 250 ms, or 2,500,000 ticks, so after
                                        // the third firing firenext is firestart + 7,500,000.
                                        update.firenext = Convert.ToInt64(update.firestart + (update.firecount * ((1000.0 / update.Frequency) * 10000)));
                                    }
                                    else
                                    {
                                        // A zero or negative Frequency leaves firenext at 0, so
                                        // the script runs on every redraw.
                                        update.firenext = 0;
                                    }
                                }
                            }
                        }

                        // Each redraw starts from a black canvas, and nothing from the previous
                        // frame survives.
                        gr.Clear(Color.Black);
                        if (gaugeDef.background != null)
                        {
                            // The background is drawn at its own size and shifted right by
                            // widthDiff. Images come from the shared ImageManager, and this method
                            // never disposes them.
                            Bitmap bmp = myImgManager.GetImage(IMAGE_REQUESTER.HARDWARE_FIP, gaugeDef.Name, gaugeDef.background.Name);
                            gr.DrawImage(bmp, widthDiff, 0, bmp.Width, bmp.Height);
                        }

                        if (gaugeDef.elements != null)
                        {
                            foreach (TormeLia.SaitekPanels.XmlConfiguration.Element element in gaugeDef.elements)
                            {
                                // An element without a Visible script is always drawn; otherwise
                                // the helper decides from current data.
                                if (element.Visible == null || myHelper.GetVisibleValue(element.Visible.Value))
                                {
                                    // Position
                                    float shiftX = 0, shiftY = 0;
                                    if (element.Position != null)
                                    {
                                        shiftX = element.Position.X;
                                        shiftY = element.Position.Y;
                                    }
                                    // Position is relative to the gauge area, so the label strip
                                    // offset is added here for text and images alike.
                                    shiftX += widthDiff;

                                    // GaugeText
                                    if (element.GaugeText != null)
                                    {
                                        string strOut = myHelper.GetStringValue(element.GaugeText.Value);
                                        // Colors end up as HTML strings for
                                        // ColorTranslator.FromHtml. A configured 0xRRGGBB becomes
                                        // #RRGGBB, and a color script's number is written as six
                                        // hex digits, so 16711680 gives #FF0000. Without either,
                                        // text is black.
                                        string fontColorStr = "#000000";
                                        if (element.GaugeText.FontColor != null && element.GaugeText.FontColor.Length > 0)
                                        {
                                            fontColorStr = element.GaugeText.FontColor.Replace("0x", "#");
                                        }
                                        if (element.GaugeText.FontColorScript != null && element.GaugeText.FontColorScript.RPN != null && element.GaugeText.FontColorScript.RPN.Length > 0)
                                        {
                                            fontColorStr = "#" + Convert.ToInt32(myHelper.GetDblValue(element.GaugeText.FontColorScript)).ToString("X6");
                                        }

                                        Brush paintColor = new SolidBrush(ColorTranslator.FromHtml(fontColorStr));
                                        int fontHeight = element.GaugeText.FontHeight;
                                        if (element.GaugeText.FontHeightScript != null && element.GaugeText.FontHeightScript.RPN != null && element.GaugeText.FontHeightScript.RPN.Length > 0)
                                        {
                                            // When a height script is present, the configured
                                            // FontHeight is ignored, and a script result of 0
                                            // falls back to a height of 12.
                                            fontHeight = Convert.ToInt32(myHelper.GetDblValue(element.GaugeText.FontHeightScript));
                                            if (fontHeight == 0) fontHeight = 12;
                                        }

                                        FontStyle fs = FontStyle.Regular;
                                        if (element.GaugeText.Bold) fs |= FontStyle.Bold;
                                        if (element.GaugeText.Italic) fs |= FontStyle.Italic;

                                        // Alignment scripts, when present, override the fixed
                                        // alignment strings.
                                        string vAlign = element.GaugeText.VerticalAlign;
                                        if (element.GaugeText.VerticalAlignScript != null)
                                        {
                                            vAlign = myHelper.GetStrValue(element.GaugeText.VerticalAlignScript);
                                        }
                                        string hAlign = element.GaugeText.HorizontalAlign;
                                        if (element.GaugeText.HorizontalAlignScript != null)
                                        {
                                            hAlign = myHelper.GetStrValue(element.GaugeText.HorizontalAlignScript);
                                        }

                                        StringFormat sf = new StringFormat();
                                        // Only the first letter is checked, ignoring case: t/m/b
                                        // for vertical and l/c/r for horizontal. Null or unmatched
                                        // values keep StringFormat's default Near.
                                        if (vAlign == null) sf.LineAlignment = StringAlignment.Near;
                                        else if (vAlign.ToLower().StartsWith("t")) sf.LineAlignment = StringAlignment.Near;
                                        else if (vAlign.ToLower().StartsWith("m")) sf.LineAlignment = StringAlignment.Center;
                                        else if (vAlign.ToLower().StartsWith("b")) sf.LineAlignment = StringAlignment.Far;

                                        if (hAlign == null) sf.Alignment = StringAlignment.Near;
                                        else if (hAlign.ToLower().StartsWith("l")) sf.Alignment = StringAlignment.Near;
                                        else if (hAlign.ToLower().StartsWith("c")) sf.Alignment = StringAlignment.Center;
                                        else if (hAlign.ToLower().StartsWith("r")) sf.Alignment = StringAlignment.Far;

                                        // Height is scaled by 0.75 both for the font size and for
                                        // raising the anchor: FontHeight 20 gives a 15-point font
                                        // drawn with y at Position.Y − 15.
                                        gr.DrawString(strOut, new Font(element.GaugeText.FontFace, Convert.ToSingle(fontHeight * 11.25 / 15.0), fs), paintColor, shiftX, Convert.ToSingle(shiftY - (fontHeight * 0.75)), sf);
                                    }

                                    // Image
                                    if (element.Image != null)
                                {
                                    // btmp starts as the manager's shared bitmap. ownedBmp only
                                    // ever points at copies made here, so the finally block
                                    // disposes those copies and never the shared image.
                                    Bitmap btmp = myImgManager.GetImage(IMAGE_REQUESTER.HARDWARE_FIP, gaugeDef.Name, element.Image.Name);
                                    Bitmap ownedBmp = null;
                                    // origin is the direction the unrotated image points, and the
                                    // rotation applied later is the angle from origin to the
                                    // computed needle direction. The default is east, and
                                    // Axis.PointsTo overrides Image.PointsTo.
                                    System.Windows.Vector origin = new System.Windows.Vector(1, 0);
                                    if (element.Image.PointsTo != null)
                                    {
                                        if (element.Image.PointsTo.ToLower().Equals("east")) origin = new System.Windows.Vector(1, 0);
                                        if (element.Image.PointsTo.ToLower().Equals("north")) origin = new System.Windows.Vector(0, 1);
                                        if (element.Image.PointsTo.ToLower().Equals("south")) origin = new System.Windows.Vector(0, -1);
                                        if (element.Image.PointsTo.ToLower().Equals("west")) origin = new System.Windows.Vector(-1, 0);
                                    }
                                    else if (element.Image.Width > element.Image.Height)
                                    {
                                        origin = new System.Windows.Vector(1, 0);
                                    }
                                    if (element.Image.Axis != null)
                                    {
                                        if (element.Image.Axis.PointsTo != null)
                                        {
                                            if (element.Image.Axis.PointsTo.ToLower().Equals("east")) origin = new System.Windows.Vector(1, 0);
                                            if (element.Image.Axis.PointsTo.ToLower().Equals("north")) origin = new System.Windows.Vector(0, 1);
                                            if (element.Image.Axis.PointsTo.ToLower().Equals("south")) origin = new System.Windows.Vector(0, -1);
                                            if (element.Image.Axis.PointsTo.ToLower().Equals("west")) origin = new System.Windows.Vector(-1, 0);
                                        }

                                        // Without rotation, the axis point acts as an anchor: the
                                        // image is moved so that point lands on Position. A
                                        // rotated image is instead centered on Position further
                                        // below.
                                        if (element.Rotate == null)
                                        {
                                            shiftX -= element.Image.Axis.X;
                                            shiftY -= element.Image.Axis.Y;
                                        }
                                    }

                                    double rotationRadians = 0;

                                    // Rotate
                                    if (element.Rotate != null)
                                    {
                                        // The value is used as radians for the default direction.
                                        // A Nonlinearity, taken from Rotate or else from the
                                        // Image, replaces that direction by interpolating between
                                        // calibration items.
                                        double angleRadians = myHelper.GetDblValue(element.Rotate.Value);
                                        angleRadians = element.Rotate.Value.Validate(angleRadians);

                                        System.Windows.Vector displacement = new System.Windows.Vector(Math.Cos(angleRadians), Math.Sin(angleRadians));

                                        TormeLia.SaitekPanels.XmlConfiguration.Nonlinearity rotateNL = element.Rotate.nonLinearity;
                                        if (rotateNL == null)
                                            rotateNL = element.Image.nonLinearity;

                                        if (rotateNL != null && rotateNL.items != null && rotateNL.items.Count > 0)
                                        {
                                            // Items are sorted by value in place. Scanning then
                                            // starts at the first item whose value is 0, or at
                                            // index 0 if there is none.
                                            rotateNL.SortItemsByValue();

                                            // A single item forms no segment, so the plain angle
                                            // direction is kept.
                                            if (rotateNL.items.Count > 1)
                                            {
                                                int zeroIndex = 0;

                                                for (int i = 0; i < rotateNL.items.Count; i++)
                                                {
                                                    if (rotateNL.items[i].Value == 0)
                                                    {
                                                        zeroIndex = i;
                                                        break;
                                                    }
                                                }

                                                // Non-negative values walk segments upward from the
                                                // zero item, and a value above the last item uses
                                                // the last segment.
                                                if (angleRadians >= 0)
                                                {
                                                    for (int i = zeroIndex + 1; i < rotateNL.items.Count; i++)
                                                    {
                                                        double fromVal = rotateNL.items[i - 1].Value;
                                                        double toVal = rotateNL.items[i].Value;
                                                        if ((angleRadians >= fromVal && angleRadians <= toVal) ||
                                                           (angleRadians >= toVal && i == rotateNL.items.Count - 1))
                                                        {
                                                            // For point-based items, both points are taken
                                                            // relative to Position, and the direction is swept
                                                            // from the lower point toward the upper one by the
                                                            // value's fraction of the segment. Example: value 0
                                                            // at relative (10,0) and value 100 at (0,10), with
                                                            // input 50, give progress 0.5 and a direction 45°
                                                            // from the first point.
                                                            if (!rotateNL.items[i].IsDegrees)
                                                            {
                                                                System.Windows.Vector newFrom = new System.Windows.Vector(rotateNL.items[i - 1].X - element.Position.X, rotateNL.items[i - 1].Y - element.Position.Y);
                                                                System.Windows.Vector newTo = new System.Windows.Vector(rotateNL.items[i].X - element.Position.X, rotateNL.items[i].Y - element.Position.Y);
                                                                // Vector.AngleBetween returns degrees, hence the
                                                                // conversion before RotateRadians.
                                                                double angleBetweenVectors = GeoCalc.DegreesToRadians(System.Windows.Vector.AngleBetween(newFrom, newTo));
                                                                double rightMinusLeft = toVal - fromVal;
                                                                double progress = (angleRadians - fromVal) / rightMinusLeft;
                                                                displacement = RotateRadians(newFrom, progress * angleBetweenVectors);
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                // Degree-based items interpolate the degrees field
                                                                // linearly: degrees 0 at value 0 and 90 at value 10,
                                                                // with input 5, give 45°.
                                                                if (rotateNL.items[i].IsDegrees)
                                                                {
                                                                    double rightMinusLeft = rotateNL.items[i].Value - rotateNL.items[i - 1].Value;
                                                                    double progress = (angleRadians - fromVal) / rightMinusLeft;

                                                                    double degLeft = rotateNL.items[i - 1].degrees;
                                                                    double degRight = rotateNL.items[i].degrees;
                                                                    double deltaDeg = Math.Abs(degRight - degLeft);
                                                                    double displacementRadians;

                                                                    if (degLeft < degRight)
                                                                    {
                                                                        displacementRadians = GeoCalc.DegreesToRadians(degLeft + (progress * deltaDeg));
                                                                        // The vector's length does not matter, because only
                                                                        // its angle is used at the AngleBetween call below.
                                                                        displacement = new System.Windows.Vector(Math.Cos(displacementRadians) * 5.0, Math.Sin(displacementRadians) * 5.0);
                                                                    }
                                                                    else
                                                                    {
                                                                        displacementRadians = GeoCalc.DegreesToRadians(degLeft - (progress * deltaDeg));
                                                                        displacement = new System.Windows.Vector(Math.Cos(displacementRadians) * 5.0, Math.Sin(displacementRadians) * 5.0);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Negative values walk segments downward from the
                                                    // zero item, and a value below the first item uses
                                                    // the first segment.
                                                    for (int i = zeroIndex; i > 0; i--)
                                                    {
                                                        double fromVal = rotateNL.items[i - 1].Value;
                                                        double toVal = rotateNL.items[i].Value;
                                                        if ((angleRadians >= fromVal && angleRadians <= toVal) ||
                                                           (angleRadians <= fromVal && i == 1))
                                                        {
                                                            if (!rotateNL.items[i].IsDegrees)
                                                            {
                                                                // Here the sweep starts at the upper point, the one
                                                                // nearer zero, and turns toward the lower one by the
                                                                // distance below toVal as a fraction of the segment.
                                                                System.Windows.Vector newFrom = new System.Windows.Vector(rotateNL.items[i - 1].X - element.Position.X, rotateNL.items[i - 1].Y - element.Position.Y);
                                                                System.Windows.Vector newTo = new System.Windows.Vector(rotateNL.items[i].X - element.Position.X, rotateNL.items[i].Y - element.Position.Y);
                                                                double angleBetweenVectors = GeoCalc.DegreesToRadians(System.Windows.Vector.AngleBetween(newTo, newFrom));
                                                                double rightMinusLeft = toVal - fromVal;
                                                                double progress = Math.Abs(angleRadians - toVal) / rightMinusLeft;
                                                                displacement = RotateRadians(newTo, progress * angleBetweenVectors);

                                                                break;
                                                            }
                                                            else
                                                            {
                                                                if (rotateNL.items[i].IsDegrees)
                                                                {
                                                                    double rightMinusLeft = rotateNL.items[i].Value - rotateNL.items[i - 1].Value;
                                                                    double progress = (angleRadians - fromVal) / rightMinusLeft;

                                                                    double degLeft = rotateNL.items[i - 1].degrees;
                                                                    double degRight = rotateNL.items[i].degrees;
                                                                    double deltaDeg = Math.Abs(degRight - degLeft);

                                                                    if (degLeft < degRight)
                                                                    {
                                                                        double displacementRadians = GeoCalc.DegreesToRadians(degLeft + (progress * deltaDeg));
                                                                        displacement = new System.Windows.Vector(Math.Cos(displacementRadians) * 5.0, Math.Sin(displacementRadians) * 5.0);
                                                                    }
                                                                    else
                                                                    {
                                                                        double displacementRadians = GeoCalc.DegreesToRadians(degLeft - (progress * deltaDeg));
                                                                        displacement = new System.Windows.Vector(Math.Cos(displacementRadians) * 5.0, Math.Sin(displacementRadians) * 5.0);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // AngleBetween gives degrees, which is what RotateImage
                                        // takes; rotationRadians therefore also holds degrees
                                        // until the shift step converts it.
                                        angleRadians = System.Windows.Vector.AngleBetween(origin, displacement);
                                        rotationRadians = angleRadians;
                                        // The rotated copy keeps the source size with its corners
                                        // clipped.
                                        btmp = RotateImage(btmp, angleRadians, false, true, Color.Black);
                                        ownedBmp = btmp;
                                        // Centers the rotated copy on the position: a 100×40 image
                                        // at (160,120) gets its top-left at (110,100).
                                        shiftX -= (btmp.Width / 2);
                                        shiftY -= (btmp.Height / 2);
                                    }

                                        // Mask
                                        if (element.MaskImage != null)
                                        {
                                            // With a mask, the shift value moves the crop window
                                            // over the image instead of moving the image. The
                                            // offset starts at 0 and comes from the Shift
                                            // nonlinearity if a segment matches; the mask axis
                                            // then adds its X and subtracts its Y.
                                            int offsetX = 0;
                                            int offsetY = 0;

                                            if (element.Shift != null)
                                            {
                                                double angleRadians = myHelper.GetDblValue(element.Shift.Value);
                                                angleRadians = element.Shift.Value.Validate(angleRadians);

                                                TormeLia.SaitekPanels.XmlConfiguration.Nonlinearity shiftNL = element.Shift.nonLinearity;
                                                if (shiftNL == null) shiftNL = element.Image.nonLinearity;
                                                if (shiftNL != null && shiftNL.items != null && shiftNL.items.Count > 0)
                                                {
                                                    // A segment may run in either direction, since the
                                                    // value only needs to lie between two neighbouring
                                                    // items. X and Y are interpolated linearly: items
                                                    // (value 0, X 0) and (value 100, X 200) with input
                                                    // 25 give offsetX 50.
                                                    for (int i = 1; i < shiftNL.items.Count; i++)
                                                    {
                                                        double fromVal = shiftNL.items[i - 1].Value;
                                                        double toVal = shiftNL.items[i].Value;
                                                        if ((angleRadians >= fromVal && angleRadians <= toVal) ||
                                                            (angleRadians >= toVal && angleRadians <= fromVal))
                                                        {
                                                            double rightMinusLeft = shiftNL.items[i].Value - shiftNL.items[i - 1].Value;
                                                            double deltaX = shiftNL.items[i].X - shiftNL.items[i - 1].X;
                                                            double deltaY = shiftNL.items[i].Y - shiftNL.items[i - 1].Y;
                                                            double progress = Math.Abs((angleRadians - fromVal) / rightMinusLeft);
                                                            offsetX = Convert.ToInt32(shiftNL.items[i - 1].X + (progress * deltaX));
                                                            offsetY = Convert.ToInt32(shiftNL.items[i - 1].Y + (progress * deltaY));
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                            if (element.MaskImage.Axis != null)
                                            {
                                                offsetX += Convert.ToInt32(element.MaskImage.Axis.X);
                                                offsetY -= Convert.ToInt32(element.MaskImage.Axis.Y);
                                            }

                                            // The crop copy replaces the rotated copy, which is
                                            // disposed at once because only one owned bitmap is
                                            // tracked.
                                            Bitmap maskedBmp = MaskImage(btmp, offsetX, offsetY, element.MaskImage);
                                            if (ownedBmp != null) ownedBmp.Dispose();
                                            btmp = maskedBmp;
                                            ownedBmp = btmp;
                                        }
                                        else
                                        {
                                            // Without a mask, the shift moves the image on the
                                            // canvas.
                                            int offsetX = 0;
                                            int offsetY = 0;

                                            // Shift
                                            if (element.Shift != null)
                                            {
                                                double angleRadians = myHelper.GetDblValue(element.Shift.Value);
                                                angleRadians = element.Shift.Value.Validate(angleRadians);
                                                // Both non-zero scale factors multiply the same
                                                // value, so Scale X 2 and Y 3 multiply it by 6
                                                // before either axis uses it.
                                                if (element.Shift.Scale != null)
                                                {
                                                    if (element.Shift.Scale.X != 0f)
                                                    {
                                                        angleRadians = angleRadians * element.Shift.Scale.X;
                                                    }

                                                    if (element.Shift.Scale.Y != 0f)
                                                    {
                                                        angleRadians = angleRadians * element.Shift.Scale.Y;
                                                    }
                                                }

                                                TormeLia.SaitekPanels.XmlConfiguration.Nonlinearity shiftNL = element.Shift.nonLinearity;
                                                if (shiftNL == null) shiftNL = element.Image.nonLinearity;
                                                if (shiftNL != null && shiftNL.items != null && shiftNL.items.Count > 0)
                                                {
                                                    for (int i = 1; i < shiftNL.items.Count; i++)
                                                    {
                                                        double fromVal = shiftNL.items[i - 1].Value;
                                                        double toVal = shiftNL.items[i].Value;
                                                    if ((angleRadians >= fromVal && angleRadians <= toVal) ||
                                                        (angleRadians >= toVal && angleRadians <= fromVal))
                                                    {
                                                        double rightMinusLeft = shiftNL.items[i].Value - shiftNL.items[i - 1].Value;
                                                        double deltaX = shiftNL.items[i].X - shiftNL.items[i - 1].X;
                                                        double deltaY = shiftNL.items[i].Y - shiftNL.items[i - 1].Y;
                                                        double progress = Math.Abs((angleRadians - fromVal) / rightMinusLeft);
                                                        offsetX = Convert.ToInt32(shiftNL.items[i - 1].X + (progress * deltaX));
                                                        offsetY = Convert.ToInt32(shiftNL.items[i - 1].Y + (progress * deltaY));
                                                        break;
                                                    }
                                                    }
                                                }
                                                else
                                                {
                                                    // Without a nonlinearity, the scaled value is used
                                                    // as a pixel offset on both axes. An axis whose
                                                    // scale is 0 is then zeroed, so value 15 with Scale
                                                    // X 0 and Y 2 gives offsetX 0 and offsetY 30.
                                                    offsetX = Convert.ToInt32(angleRadians);
                                                    offsetY = Convert.ToInt32(angleRadians);
                                                }

                                                if (element.Shift.Scale != null)
                                                {
                                                    if (element.Shift.Scale.X == 0f)
                                                    {
                                                        offsetX = 0;
                                                    }

                                                    if (element.Shift.Scale.Y == 0f)
                                                    {
                                                        offsetY = 0;
                                                    }
                                                }

                                                // Unrotated images move straight by the offset.
                                                if (element.Rotate == null)
                                                {
                                                    shiftX = shiftX + offsetX;
                                                    shiftY = shiftY + offsetY;
                                                }
                                                else
                                                {
                                                    // Rotated images move along their own rotation. d is
                                                    // offsetX if non-zero, else offsetY, and an X-only
                                                    // offset turns the direction back by 90°. At 0°
                                                    // rotation, offsetY 10 moves the image 10 px up, and
                                                    // offsetX 10 alone moves it 10 px left.
                                                    rotationRadians = GeoCalc.DegreesToRadians(rotationRadians);
                                                    float d = (offsetX != 0 ? offsetX : offsetY);
                                                    if (offsetX != 0 && offsetY == 0)
                                                    {
                                                        rotationRadians -= 0.5 * Math.PI;
                                                    }
                                                    float shiftByX = Convert.ToSingle(Math.Sin(rotationRadians) * d);
                                                    float shiftByY = Convert.ToSingle(Math.Cos(rotationRadians) * d);
                                                    shiftX = shiftX + shiftByX;
                                                    shiftY = shiftY - shiftByY;
                                                }
                                            }
                                        }
                                        try
                                        {
                                            // Drawing errors are swallowed, so the loop goes on to
                                            // the next element; the owned copy is released either
                                            // way.
                                            gr.DrawImage(btmp, shiftX, shiftY, btmp.Width, btmp.Height);
                                        }
                                        catch { }
                                        finally
                                        {
                                            if (ownedBmp != null) ownedBmp.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                        
                        // Paints the label strip over anything that spilled into it; with
                        // widthDiff 0 this fills nothing.
                        gr.FillRectangle(Brushes.Black, 0, 0, widthDiff, 240);
                        // Labels are stacked by Id at 42-pixel steps: Id 1 sits at y 3 and Id 3 at
                        // y 87.
                        foreach (FlightSimGaugeButton button in gauge.buttons)
                        {
                            gr.DrawString(button.Name, new Font("Arial Narrow", fontSize), Brushes.White, 0.0f, 3 + ((button.Id - 1) * 42));
                        }
                        // Flush completes pending drawing on canvas before it is returned.
                        gr.Flush();
                    }
                }
            }
            catch { }

            return this.canvas;
        }

        /// <summary>
        /// Applies the standard 2D rotation matrix to v: (1,0) rotated by π/2 gives (0,1).
        /// </summary>
        private System.Windows.Vector RotateRadians(System.Windows.Vector v, double radians)
        {
            double ca = Math.Cos(radians);
            double sa = Math.Sin(radians);
            return new System.Windows.Vector((ca * v.X) - (sa * v.Y), (sa * v.X) + (ca * v.Y));
        }

        /// <summary>
        /// Crops a window of source, starting at (offsetX, offsety), into a new bitmap no larger
        /// than either the mask or the source. Parts of the window outside source stay transparent,
        /// and the caller owns the result. Example: a 50×200 source with a 50×60 mask and offset
        /// (0,30) gives a 50×60 copy of rows 30 to 89.
        /// </summary>
        public Bitmap MaskImage(Bitmap source, int offsetX, int offsety, TormeLia.SaitekPanels.XmlConfiguration.Image mask)
        {
            int maskWidth = (mask.Width < source.Width ? mask.Width : source.Width);
            int maskHeight = (mask.Height < source.Height ? mask.Height : source.Height);
            Bitmap newBitmap = new Bitmap(maskWidth, maskHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            newBitmap.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            Rectangle rect = new Rectangle(offsetX, offsety, maskWidth, maskHeight);

            using (Graphics g = Graphics.FromImage(newBitmap))
            {
                g.DrawImage(source, 0, 0, rect, GraphicsUnit.Pixel);
                g.Flush();
                return newBitmap;
            }
        }


        /// <summary>
        /// Null whenever currentPage is outside GaugeList, so both GetPage and GetButtonPress treat
        /// an invalid page as having no gauge.
        /// </summary>
        public FlightSimGauge CurrentGauge
        {
            get
            {
                try
                {
                    if (currentPage >= 0 && currentPage < GaugeList.Count)
                    {
                        return GaugeList[this.currentPage];
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Rotates about the image center by angleDegrees and returns a new bitmap the caller owns,
        /// even at 0°, where a clone is returned. upsizeOk, or clipOk false, enlarges the result to
        /// the rotated bounds. Both false keeps the source size and shrinks the picture to fit.
        /// GetPage passes false and true, keeping the source size and clipping the corners.
        /// </summary>
        public Bitmap RotateImage(Bitmap inputImage, double angleDegrees, bool upsizeOk, bool clipOk, Color backgroundColor)
        {
            if (angleDegrees == 0)
            {
                return (Bitmap)inputImage.Clone();
            }

            int sourceWidth = inputImage.Width;
            int sourceHeight = inputImage.Height;

            // Cos and Sin of the rotation angle (Radians).
            double angleRadians = angleDegrees * Math.PI / 180;
            // Absolute values keep the bounding box positive for angles in any quadrant.
            double cosAngle = Math.Abs(Math.Cos(angleRadians));
            double sinAngle = Math.Abs(Math.Sin(angleRadians));

            int destWidth = sourceWidth;
            int destHeight = sourceHeight;

            // Size of rotated rectangle.
            if (upsizeOk || !clipOk)
            {
                // Bounding box of the rotated rectangle: 100×50 at 90° gives 50×100, and at 45°
                // about 106×106.
                destWidth = (int)Math.Round((sourceWidth * cosAngle) + (sourceHeight * sinAngle));
                destHeight = (int)Math.Round((sourceWidth * sinAngle) + (sourceHeight * cosAngle));
            }

            // Upsizing not wanted or not allowed, calculate shrink ratio.
            float downsizeRatio = 1;
            if (!upsizeOk && !clipOk)
            {
                // Scale that fits the rotated bounds back into the source size: 100×50 at 90°
                // gives min(2, 0.5) = 0.5.
                downsizeRatio = Math.Min((float)sourceWidth / destWidth, (float)sourceHeight / destHeight);
                destWidth = sourceWidth;
                destHeight = sourceHeight;
            }

            // Target bitmap and graphics object.
            Bitmap rotatedBitmap = new Bitmap(destWidth, destHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            rotatedBitmap.SetResolution(inputImage.HorizontalResolution, inputImage.VerticalResolution);
            using (Graphics gRotated = Graphics.FromImage(rotatedBitmap))
            {
                gRotated.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gRotated.PixelOffsetMode = PixelOffsetMode.HighQuality;
                gRotated.SmoothingMode = SmoothingMode.HighQuality;

                // A Transparent background leaves the new bitmap's pixels transparent where the
                // image doesn't cover them.
                if (backgroundColor != Color.Transparent)
                {
                    gRotated.Clear(backgroundColor);
                }

                // The image meets these transforms in reverse order: its center moves to the
                // origin, it is rotated, optionally scaled, then moved to the destination center.
                gRotated.TranslateTransform((float)destWidth / 2, (float)destHeight / 2);
                if (downsizeRatio != 1)
                {
                    gRotated.ScaleTransform(downsizeRatio, downsizeRatio); // downsize if needed
                }
                gRotated.RotateTransform((float)angleDegrees);
                gRotated.TranslateTransform(-(float)sourceWidth / 2, -(float)sourceHeight / 2);
                gRotated.DrawImage(inputImage, 0, 0);
            }
            // Every pure black pixel becomes transparent, both the cleared background and any
            // black in the image itself.
            rotatedBitmap.MakeTransparent(Color.Black);
            return rotatedBitmap;
        }
    }

    /// <summary>
    /// Pairs a device handle with a page index.
    /// </summary>
    public class PageChange
    {
        public IntPtr device;
        public int page;
    }

    /// <summary>
    /// Same shape as PageChange: a device handle and a page index.
    /// </summary>
    public class PageChanged
    {
        public IntPtr device;
        public int page;
    }
}
