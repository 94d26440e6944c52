/*
 * Builds and drives one desktop gauge window. The constructor calls SetCurrentGauge, which creates
 * one part per input, image or text element on a canvas sized to the gauge background, or 240 by
 * 240 without one. UpdateWPF is then called with fresh sim data: it loads the helper, runs the
 * gauge scripts and lets WebFip.ComputeElement fill each part's WebUpdateItem, which is copied
 * onto the WPF controls. Mouse down, up and wheel look up the area under the pointer with
 * WebFip.FindArea and raise OnMouseAction; a 200 ms timer repeats held clicks. Moves raise
 * OnLocationChange with the offset, and the window refuses to close until shutdown is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TormeLia.SaitekPanels.XmlConfiguration;
using Element = TormeLia.SaitekPanels.XmlConfiguration.Element;
using WpfImage = System.Windows.Controls.Image;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// One desktop gauge window. UpdateWPF places the gauge's pictures and texts on the canvas with
    /// the element rules shared with the web gauges (WebFip.ComputeElement); clicks on mouse areas
    /// come out as OnMouseAction, typed input as OnSendScript. The canvas has the gauge's own size
    /// and is stretched to the window.
    /// </summary>
    public partial class DesktopFIP : Window
    {
        /// <summary>
        /// The location event carries the window id and the distance moved since the previous
        /// location event.
        /// </summary>
        public delegate void LocationChange(DesktopFipLocationChangeParam _args);
        public event LocationChange OnLocationChange;
        public delegate void MouseAction(MouseEvent _args);
        public event MouseAction OnMouseAction;
        public delegate void SendScript(string _args);
        public event SendScript OnSendScript;

        public DesktopFIPControl myControl;
        public DesktopFipDef myDefinition;
        public int myId;
        /// <summary>
        /// Last seen position, used as the baseline for the offsets in DesktopFIP_LocationChanged.
        /// </summary>
        public double OldLeft = 0;
        public double OldTop = 0;
        /// <summary>
        /// Size of the gauge in its own pixels. Canvas coordinates, mouse hit tests and element
        /// positions all use this space, and stretching to the window happens on top of it.
        /// </summary>
        public double refWidth = 240;
        public double refHeight = 240;
        /// <summary>
        /// Must be set to true before Close is called, or DesktopFIP_Closing cancels the close.
        /// </summary>
        public volatile bool shutdown = false;
        /// <summary>
        /// While true, moves still update OldLeft and OldTop but raise no OnLocationChange.
        /// </summary>
        public bool stopLocChange = false;

        private FlightSimGauge currentGauge;
        private readonly ImageManager myImgManager;
        private readonly GaugeHelper myHelper = new GaugeHelper();
        private readonly List<ElementPart> parts = new List<ElementPart>();
        private WpfImage background;
        private Bitmap backgroundBmp;
        /// <summary>
        /// When locked, a left drag outside the mouse areas does not move the window, and the
        /// resize grip is off.
        /// </summary>
        private bool locked = false;
        /// <summary>
        /// The click being repeated while the button is held; null when no repeat is running.
        /// </summary>
        private MouseEvent repeatEvent;
        private readonly DispatcherTimer repeatTimer;

        /// <summary>
        /// Ties one gauge element to its WPF controls and its computed state. Only one of input,
        /// box with img, or text is set for each part. lastBmp remembers the shown bitmap so the
        /// image source is rebuilt only when it changes.
        /// </summary>
        private class ElementPart
        {
            public int index;
            public Element el;
            public Canvas box;
            public WpfImage img;
            public TextBlock text;
            public TextBox input;
            public Bitmap lastBmp;
            public WebUpdateItem state;
        }

        public DesktopFIP(int id, DesktopFipDef def, FlightSimGauge gauge, ImageManager imgManager)
        {
            InitializeComponent();
            myId = id;
            myDefinition = def;
            myImgManager = imgManager;
            LocationChanged += DesktopFIP_LocationChanged;
            Closing += DesktopFIP_Closing;
            repeatTimer = new DispatcherTimer();
            // 200 ms between repeats of a held click.
            repeatTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            repeatTimer.Tick += RepeatTimer_Tick;
            // The canvas is built here, so the window is ready for UpdateWPF right after
            // construction.
            SetCurrentGauge(gauge);
        }

        /// <summary>
        /// Shows another gauge in this window and rebuilds the canvas for it.
        /// </summary>
        public void SetCurrentGauge(FlightSimGauge gauge)
        {
            currentGauge = gauge;
            gaugeCanvas.Children.Clear();
            parts.Clear();
            // Clearing backgroundBmp forces the new background to be converted on the next update,
            // even if the image manager returns the same bitmap object.
            background = null;
            backgroundBmp = null;

            GaugeDefinition gd = gauge.gaugeDef;
            refWidth = 240;
            refHeight = 240;
            // For example, a 400 x 300 background gives a 400 x 300 canvas. A missing or
            // zero-sized background keeps 240 x 240.
            if (gd.background != null && gd.background.Width > 0 && gd.background.Height > 0)
            {
                refWidth = gd.background.Width;
                refHeight = gd.background.Height;
            }
            gaugeCanvas.Width = refWidth;
            gaugeCanvas.Height = refHeight;

            if (gd.background != null)
            {
                // Added first so that every element is drawn above it.
                background = new WpfImage() { Width = refWidth, Height = refHeight, Stretch = Stretch.Fill };
                gaugeCanvas.Children.Add(background);
            }
            if (gd.elements == null) return;
            for (int i = 0; i < gd.elements.Count; i++)
            {
                Element el = gd.elements[i];
                // The update item is numbered from 1, while part.index keeps the zero-based
                // position in gd.elements.
                ElementPart part = new ElementPart() { index = i, el = el, state = new WebUpdateItem(myId, i + 1) };
                // Input takes precedence over Image, and Image over GaugeText. An element with
                // none of them gets no part and is never updated.
                if (el.Input != null)
                {
                    part.input = new TextBox() { Background = System.Windows.Media.Brushes.Transparent };
                    part.input.KeyDown += Input_KeyDown;
                    // The Tag lets Input_KeyDown find the element behind the text box.
                    part.input.Tag = part;
                    gaugeCanvas.Children.Add(part.input);
                }
                else if (el.Image != null)
                {
                    // Each image sits in its own canvas so a mask can clip it and the rotation
                    // stays inside that box.
                    part.box = new Canvas();
                    part.img = new WpfImage() { Stretch = Stretch.Fill };
                    part.box.Children.Add(part.img);
                    gaugeCanvas.Children.Add(part.box);
                }
                else if (el.GaugeText != null)
                {
                    part.text = new TextBlock();
                    gaugeCanvas.Children.Add(part.text);
                }
                else
                {
                    continue;
                }
                parts.Add(part);
            }
        }

        public void UpdateWPF(GaugeHelper.variableDataStruct sus, Dictionary<string, uint> variableList, Dictionary<string, uint> stringList, SimFacilitiesList facilities, IMAGE_REQUESTER requester)
        {
            // The data must be loaded into the helper first, because the scripts, the visibility
            // test and the element computations below all read from it.
            myHelper.UpdateData(sus, variableList, stringList);
            GaugeDefinition gd = currentGauge.gaugeDef;
            WebFip.RunScripts(gd);

            // A gauge with no Visible rule, or no value in it, is always shown. A hidden gauge
            // skips all element work.
            bool gaugeVisible = gd.Visible == null || gd.Visible.Value == null || myHelper.GetVisibleValue(gd.Visible.Value);
            gaugeCanvas.Visibility = gaugeVisible ? Visibility.Visible : Visibility.Hidden;
            if (!gaugeVisible) return;

            if (background != null)
            {
                Bitmap bmp = myImgManager.GetImage(requester, gd.Name, gd.background.Name);
                // Reference comparison: the PNG conversion runs only when the manager hands out a
                // different bitmap object.
                if (bmp != backgroundBmp)
                {
                    backgroundBmp = bmp;
                    background.Source = myHelper.PngToImageSource(bmp);
                }
            }

            foreach (ElementPart part in parts)
            {
                WebUpdateItem st = part.state;
                // Scale factors of 1.0 are used because the canvas is already in gauge pixels; the
                // window stretch does the scaling.
                WebFip.ComputeElement(myHelper, part.el, st, 1.0, 1.0);
                Visibility viz = st.isVisible ? Visibility.Visible : Visibility.Hidden;
                if (part.input != null)
                {
                    part.input.Visibility = viz;
                    Canvas.SetLeft(part.input, st.posX);
                    Canvas.SetTop(part.input, st.posY);
                    if (st.sizeX > 0) part.input.Width = st.sizeX;
                    ApplyFont(part.input, st);
                    // The text is not overwritten while the user is typing in the box.
                    if (!part.input.IsKeyboardFocused) part.input.Text = st.gaugeText;
                }
                else if (part.text != null)
                {
                    part.text.Visibility = viz;
                    part.text.Text = st.gaugeText;
                    ApplyFont(part.text, st);
                    // Measuring with unlimited room gives the text's natural size, which is needed
                    // to align it on its anchor point.
                    part.text.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    double w = part.text.DesiredSize.Width, h = part.text.DesiredSize.Height;
                    double x = st.posX, y = st.posY;
                    // Alignment is judged by the first letter only. Centred text 60 wide at posX
                    // 100 starts at 70. With bottom vertical alignment, text 20 high at posY 50
                    // gets top 30.
                    if (st.textAlign.StartsWith("c")) x -= w / 2;
                    else if (st.textAlign.StartsWith("r")) x -= w;
                    if (st.verticalTextAlign.StartsWith("m")) y -= h / 2;
                    else if (st.verticalTextAlign.StartsWith("b")) y -= h;
                    Canvas.SetLeft(part.text, x);
                    Canvas.SetTop(part.text, y);
                }
                else
                {
                    part.box.Visibility = viz;
                    // Hidden images skip both the fetch and the layout.
                    if (!st.isVisible) continue;
                    Bitmap bmp = null;
                    string name = part.el.Image.Name ?? "";
                    // Names starting with RoutePicture are drawn from facility data by
                    // WebFip.DrawRoute instead of being fetched. Without facilities the bitmap is
                    // null, so the last image stays.
                    if (name.StartsWith("RoutePicture"))
                        bmp = facilities != null ? WebFip.DrawRoute(name, part.el, sus, facilities) : null;
                    else
                        bmp = myImgManager.GetImage(requester, gd.Name, name);
                    // A null bitmap keeps whatever image was shown before.
                    if (bmp != null && bmp != part.lastBmp)
                    {
                        part.lastBmp = bmp;
                        part.img.Source = myHelper.PngToImageSource(bmp);
                    }
                    // With a mask, the box takes the mask's size and clips, and the image is
                    // shifted by minus the mask position. For example, a 50 x 30 mask at 20,10
                    // over a 200 x 100 image shows image pixels 20 to 70 across and 10 to 40 down.
                    bool masked = st.maskSizeX > 0 && st.maskSizeY > 0;
                    Canvas.SetLeft(part.box, st.posX);
                    Canvas.SetTop(part.box, st.posY);
                    part.box.ClipToBounds = masked;
                    part.box.Width = masked ? st.maskSizeX : st.sizeX;
                    part.box.Height = masked ? st.maskSizeY : st.sizeY;
                    Canvas.SetLeft(part.img, masked ? -st.maskPosX : 0);
                    Canvas.SetTop(part.img, masked ? -st.maskPosY : 0);
                    // Negative computed sizes are clamped to 0.
                    part.img.Width = Math.Max(0, st.sizeX);
                    part.img.Height = Math.Max(0, st.sizeY);
                    // The rotation is in degrees, around rotX, rotY in the image's own
                    // coordinates.
                    part.img.RenderTransform = new RotateTransform(st.rotation, st.rotX, st.rotY);
                }
            }
        }

        /// <summary>
        /// Used for the input TextBox. Unlike the TextBlock version it leaves FontStyle alone. An
        /// empty font name or a size of 0 keeps the current value.
        /// </summary>
        private static void ApplyFont(Control ctl, WebUpdateItem st)
        {
            if (!string.IsNullOrEmpty(st.textFont)) ctl.FontFamily = new System.Windows.Media.FontFamily(st.textFont);
            if (st.textSize > 0) ctl.FontSize = st.textSize;
            ctl.FontWeight = st.isBold ? FontWeights.Bold : FontWeights.Normal;
            ctl.Foreground = ColorBrush(st.textColor);
        }

        /// <summary>
        /// A TextBlock is not a Control, hence this second overload.
        /// </summary>
        private static void ApplyFont(TextBlock tb, WebUpdateItem st)
        {
            if (!string.IsNullOrEmpty(st.textFont)) tb.FontFamily = new System.Windows.Media.FontFamily(st.textFont);
            if (st.textSize > 0) tb.FontSize = st.textSize;
            tb.FontWeight = st.isBold ? FontWeights.Bold : FontWeights.Normal;
            tb.FontStyle = st.isItalic ? FontStyles.Italic : FontStyles.Normal;
            tb.Foreground = ColorBrush(st.textColor);
        }

        /// <summary>
        /// Accepts whatever ColorConverter reads, such as colour names or # forms. Anything
        /// unreadable, null included, gives black.
        /// </summary>
        private static System.Windows.Media.Brush ColorBrush(string color)
        {
            try
            {
                return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color));
            }
            catch
            {
                return System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// Enter in an input element sends its value to the element's variable as a script: the
        /// text itself for "Code", quoted for a string variable, else as a number.
        /// </summary>
        private void Input_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;
            TextBox tb = (TextBox)sender;
            Input inp = ((ElementPart)tb.Tag).el.Input;
            string setVar = inp.Variable ?? "";
            string script;
            if (setVar.Equals("Code"))
            {
                script = tb.Text;
            }
            else if (setVar.Contains(", String"))
            {
                // Single quotes are removed so the text cannot end the quoted string early. For
                // example, "it's" with variable "L:X, String" gives "'its' (>L:X, String)".
                script = "'" + (tb.Text ?? "").Replace("'", "") + "' (>" + setVar + ")";
            }
            else
            {
                double d;
                // The text is parsed with invariant culture: "12.5" gives "12.5 (>var)". "12,5" or
                // "abc" do not parse and send 0.
                script = (double.TryParse(tb.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d.ToString(CultureInfo.InvariantCulture) : "0") + " (>" + setVar + ")";
            }
            OnSendScript?.Invoke(script);
            // Dropping focus lets UpdateWPF refresh the box from the variable again.
            System.Windows.Input.Keyboard.ClearFocus();
        }

        private void gaugeCanvas_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(gaugeCanvas);
            Area area = WebFip.FindArea(currentGauge.gaugeDef, myHelper, p.X, p.Y);
            // An area without a click event behaves like empty space.
            if (area == null || area.Click == null || string.IsNullOrWhiteSpace(area.Click.Event))
            {
                // outside the mouse areas an unlocked gauge is moved
                if (!locked && e.ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    // DragMove throws when the left button is not down; that exception is ignored.
                    try { DragMove(); } catch { }
                }
                return;
            }
            MouseEvent mevt = new MouseEvent(area.guid, area.Click.Event);
            // The value is computed once, at the moment of the click.
            if (area.Click.Value != null) mevt.ValueToSet = myHelper.GetDblValue(area.Click.Value);
            mevt.repeat = area.Repeat || WebFip.IsTrue(area.Click.Repeat);
            OnMouseAction?.Invoke(mevt);
            if (mevt.repeat)
            {
                repeatEvent = mevt;
                // The event was already sent once above. The timer resends the same object, with
                // the same ValueToSet, every 200 ms while the left button stays down.
                repeatTimer.Start();
            }
        }

        private void gaugeCanvas_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any release stops the repeat, even one outside the area where the press started.
            repeatTimer.Stop();
            repeatEvent = null;
            System.Windows.Point p = e.GetPosition(gaugeCanvas);
            // The release is matched to the area under the pointer now, which may not be the area
            // that was pressed.
            Area area = WebFip.FindArea(currentGauge.gaugeDef, myHelper, p.X, p.Y);
            if (area == null || area.Release == null || string.IsNullOrWhiteSpace(area.Release.Event)) return;
            MouseEvent mevt = new MouseEvent(area.guid, area.Release.Event);
            if (area.Release.Value != null) mevt.ValueToSet = myHelper.GetDblValue(area.Release.Value);
            OnMouseAction?.Invoke(mevt);
        }

        private void gaugeCanvas_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(gaugeCanvas);
            // WheelEvent decides from the area and the wheel delta, and returns null when there is
            // nothing to send.
            MouseEvent mevt = WebFip.WheelEvent(WebFip.FindArea(currentGauge.gaugeDef, myHelper, p.X, p.Y), myHelper, e.Delta);
            if (mevt != null) OnMouseAction?.Invoke(mevt);
        }

        private void RepeatTimer_Tick(object sender, EventArgs e)
        {
            // Reads the left button state directly, so a release the canvas never saw still ends
            // the repeat.
            if (repeatEvent != null && System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                OnMouseAction?.Invoke(repeatEvent);
            else
                repeatTimer.Stop();
        }

        /// <summary>
        /// True once the window was moved or resized; the new bounds are copied into the definition.
        /// </summary>
        public bool PositionChanged
        {
            get
            {
                // The getter also syncs the definition, so a second read straight after a true
                // result returns false.
                if (Top != myDefinition.yPos || Left != myDefinition.xPos || Width != myDefinition.xSize || Height != myDefinition.ySize)
                {
                    myDefinition.xPos = Left;
                    myDefinition.yPos = Top;
                    myDefinition.xSize = Width;
                    myDefinition.ySize = Height;
                    return true;
                }
                return false;
            }
        }

        private void DesktopFIP_LocationChanged(object sender, EventArgs e)
        {
            // The offset is relative to the previous location event. OldLeft and OldTop update
            // even when the event is suppressed, so offsets never accumulate. A move from Left 100
            // to 130 gives an x offset of 30.
            if (OnLocationChange != null && !stopLocChange)
                OnLocationChange.Invoke(new DesktopFipLocationChangeParam(myId, Left - OldLeft, Top - OldTop));
            OldLeft = Left;
            OldTop = Top;
        }

        /// <summary>
        /// The window only closes when the handler sets shutdown; a user close is refused.
        /// </summary>
        private void DesktopFIP_Closing(object sender, CancelEventArgs e)
        {
            if (shutdown)
            {
                // The repeat timer is stopped so no tick fires after the window has closed.
                repeatTimer.Stop();
                return;
            }
            e.Cancel = true;
        }

        public void SetLockMode(bool mode)
        {
            locked = mode;
            // An unlocked window gets a resize grip.
            ResizeMode = mode ? ResizeMode.NoResize : ResizeMode.CanResizeWithGrip;
        }

        public void SetTopMostMode(bool mode)
        {
            Topmost = mode;
        }

        public void SetVisibility(bool mode)
        {
            Visibility = mode ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Stores the gauge as drawn now, a base64 PNG, in the string L-var varName.
        /// </summary>
        public void SaveCanvasToLVar(string varName)
        {
            BitmapSource bs = myImgManager.GetRenderTargetBitmapFromControl(gaugeCanvas);
            // Nothing is stored when the canvas could not be rendered or no variable name was
            // given.
            if (bs == null || varName == null) return;
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bs));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                string b64 = Convert.ToBase64String(ms.ToArray());
                // An existing L-var has its string replaced in place; otherwise a new one is added
                // with the image.
                if (SimVarCache.LocalVariables.TryGetValue(varName, out LVarValue val))
                {
                    val.strVal = b64;
                }
                else
                {
                    SimVarCache.LocalVariables.Add(varName, new LVarValue(b64));
                }
            }
        }
    }
}
