/*
 * Shows one gauge element (an image, a gauge text or an input box) as a row in the editor and lets
 * the user change its position and size. Edits made through the numeric boxes and the mouse wheel
 * are written straight into the shared Element. Clicks raise selection events, the arrow buttons
 * raise move events, and the row can be dragged onto another row to raise OnControlDropped. The
 * visible and hidden buttons toggle the element's forceVisible and forceHidden flags, which this
 * control keeps mutually exclusive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TormeLia.SaitekPanels.XmlConfiguration;

namespace TormeLia.VirtualGauges.Editor
{
    public partial class ElementControl : UserControl, IEquatable<UserControl>
    {
        /// <summary>
        /// Raised with this row's element when a click turns selection on.
        /// </summary>
        public delegate void ControlSelected(Element _args);
        
        public delegate void ControlDeSelected(Element _args);
        
        public delegate void MoveElementUp(Element _args);
        
        public delegate void MoveElementDown(Element _args);
        
        /// <summary>
        /// The first argument is the element of the row that received the drop, and the second is
        /// the element of the dragged row.
        /// </summary>
        public delegate void ControlDropped(Element target, Element todrop);

        public event ControlSelected OnSelect;
        
        public event ControlDeSelected OnDeSelect;
        
        public event MoveElementUp OnMoveElementUp;

        public event MoveElementDown OnMoveElementDown;
        
        public event ControlDropped OnControlDropped;

        /// <summary>
        /// Raised just before DoDragDrop and cleared by DragStop once the drag operation has
        /// returned.
        /// </summary>
        public event EventHandler DragStart;

        public event EventHandler DragStop;

        /// <summary>
        /// Each instance gets a fresh Guid, and Equals compares this value, so two rows match only
        /// when they share this exact field value.
        /// </summary>
        public Guid guid = Guid.NewGuid();

        public bool selected = false;

        public Element myElement;

        /// <summary>
        /// Set while nudXSize_TextChanged writes the derived height into nudYSize, so
        /// nudYSize_TextChanged ignores that echo instead of recomputing the width from it.
        /// </summary>
        private bool noyupdate = false;

        /// <summary>
        /// This is the counterpart of noyupdate, set while nudYSize_TextChanged writes the derived
        /// width back into nudXSize.
        /// </summary>
        private bool noxupdate = false;

        /// <summary>
        /// Width divided by height, taken from the image when the row is built. It stays 1.0 for
        /// non-image elements, which never read it.
        /// </summary>
        private double aspectRatio = 1.0;

        /// <summary>
        /// The Image, GaugeText and Input blocks run in sequence, so if an element carries more
        /// than one of them, the later block overwrites the type label and the size boxes.
        /// </summary>
        public ElementControl(Element ele)
        {
            this.InitializeComponent();
            this.myElement = ele;

            this.nudXPos.MinWidth = 30.0;
            this.nudYPos.MinWidth = 30.0;
            this.nudXSize.MinWidth = 30.0;
            this.nudYSize.MinWidth = 30.0;
            if (ele.Position != null)
            {
                this.nudXPos.Text = Convert.ToInt32(this.myElement.Position.X).ToString() ?? "";
                this.nudXPos.Min = -100000.0;
                this.nudXPos.Max = 100000.0;
                this.nudYPos.Text = Convert.ToInt32(this.myElement.Position.Y).ToString() ?? "";
                this.nudYPos.Min = -100000.0;
                this.nudYPos.Max = 100000.0;
            }

            if (ele.Image != null)
            {
                this.lbType.Text = "Image: " + ele.Image.Name;
                // For example, a 320 by 240 image gives 1.333. Later edits to one dimension scale
                // the other by this fixed ratio, not by the current size.
                this.aspectRatio = Convert.ToDouble(this.myElement.Image.Width) / Convert.ToDouble(this.myElement.Image.Height);
                this.nudYSize.Text = Convert.ToInt32(this.myElement.Image.Height).ToString() ?? "";
                this.nudYSize.Min = 0.0;
                this.nudYSize.Max = 4096.0;
                this.nudXSize.Text = Convert.ToInt32(this.myElement.Image.Width).ToString() ?? "";
                this.nudXSize.Min = 0.0;
                this.nudXSize.Max = 4096.0;
            }

            if (ele.GaugeText != null)
            {
                this.lbType.Text = "GaugeText: " + ele.GaugeText.Value.RPN;
                // A fixed font height is edited in nudXSize with nudYSize hidden. A scripted
                // height is only shown as its RPN text in lbXYSize, because there is no number to
                // edit.
                if (this.myElement.GaugeText.FontHeightScript == null)
                {
                    this.nudXSize.Text = (Convert.ToInt32(ele.GaugeText.FontHeight).ToString() ?? "");
                    this.nudXSize.Min = 6.0;
                    this.nudXSize.Max = 256.0;
                    this.nudYSize.Visibility = Visibility.Hidden;
                    this.lbSizeComma.Content = "px";
                }
                else
                {
                    this.lbXYSize.Content = (this.myElement.GaugeText.FontHeightScript.RPN);
                    this.lbXYSize.Visibility = Visibility.Visible;
                    this.nudXSize.Visibility = Visibility.Hidden;
                    this.nudYSize.Visibility = Visibility.Hidden;
                }
            }

            if (ele.Input != null)
            {
                this.lbType.Text = "Input Box";
                if (this.myElement.Input.FontHeightScript == null)
                {
                    this.nudXSize.Text = (Convert.ToInt32(ele.Input.FontHeight).ToString() ?? "");
                    this.nudXSize.Min = 6.0;
                    this.nudXSize.Max = 256.0;
                    this.nudYSize.Visibility = Visibility.Hidden;
                    this.lbSizeComma.Content = "px";
                }
                else
                {
                    this.lbXYSize.Content = (this.myElement.Input.FontHeightScript.RPN);
                    this.lbXYSize.Visibility = Visibility.Visible;
                    this.nudXSize.Visibility = Visibility.Hidden;
                    this.nudYSize.Visibility = Visibility.Hidden;
                }
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this.selected)
                this.MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.selected)
                this.MainBorder.Background = new SolidColorBrush(Colors.DimGray);
        }

        /// <summary>
        /// Each click toggles selection. Selecting also forces the element visible, and deselecting
        /// clears that force, so a selected element is always shown.
        /// </summary>
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.selected)
            {
                this.selected = true;
                this.MainBorder.Background = new SolidColorBrush(Colors.DarkGreen);
                this.myElement.forceVisible = true;
                if (this.OnSelect != null)
                    this.OnSelect(this.myElement);
            }
            else
            {
                this.selected = false;
                this.MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
                this.myElement.forceVisible = false;
                if (this.OnDeSelect != null)
                    this.OnDeSelect(this.myElement);
            }
        }

        /// <summary>
        /// Called from outside to mirror a selection made elsewhere. It does not raise OnSelect and
        /// does not touch forceVisible. It scrolls the row into view.
        /// </summary>
        public void MainBorder_Select()
        {
            this.selected = true;
            this.MainBorder.Background = new SolidColorBrush(Colors.DarkGreen);
            this.BringIntoView();
        }

        public void MainBorder_DeSelect()
        {
            this.selected = false;
            this.MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
        }

        /// <summary>
        /// Marking the wheel event handled at the preview stage keeps it from bubbling to ancestors
        /// while the pointer is over this row.
        /// </summary>
        private void MainBorder_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The label is split in two: the wheel over the left half changes the width, and over the
        /// right half it changes the height. Each event changes the value by 1 whatever the size of
        /// Delta. The image size does not go below 0, and font heights do not go below 6, matching
        /// the box minimum set in the constructor.
        /// </summary>
        private void lbXYSize_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var halfWidth = ((Label)sender).ActualWidth / 2.0;
            var mouseX = e.GetPosition((Label)sender).X;
            if (this.myElement.Image != null)
            {
                if (mouseX < halfWidth)
                {
                    if (e.Delta > 0)
                        this.myElement.Image.Width += 1;
                    else if (this.myElement.Image.Width > 0)
                        this.myElement.Image.Width -= 1;
                }
                else if (e.Delta > 0)
                    this.myElement.Image.Height += 1;
                else if (this.myElement.Image.Height > 0)
                    this.myElement.Image.Height -= 1;

                // Here the width and height change independently, so unlike the numeric boxes the
                // aspect ratio is not kept.
                this.lbXYSize.Content = (Convert.ToInt32(myElement.Image.Width).ToString() + ", " + Convert.ToInt32(myElement.Image.Height).ToString());
            }
            else if (this.myElement.GaugeText != null && this.myElement.GaugeText.FontHeightScript == null)
            {
                if (e.Delta > 0)
                    this.myElement.GaugeText.FontHeight += 1;
                else if (this.myElement.GaugeText.FontHeight > 6)
                    this.myElement.GaugeText.FontHeight -= 1;

                this.lbXYSize.Content = (Convert.ToInt32(myElement.GaugeText.FontHeight).ToString() + "px");
            }
            else if (this.myElement.Input != null && this.myElement.Input.FontHeightScript == null)
            {
                if (e.Delta > 0)
                    this.myElement.Input.FontHeight += 1;
                else if (this.myElement.Input.FontHeight > 6)
                    this.myElement.Input.FontHeight -= 1;

                this.lbXYSize.Content = (Convert.ToInt32(myElement.Input.FontHeight).ToString() + "px");
            }

            e.Handled = true;
        }

        /// <summary>
        /// Works the same way as the size wheel: the left half changes X and the right half changes
        /// Y. Wheel steps stop decreasing at 0, even though the boxes accept negative values.
        /// </summary>
        private void lbXYPos_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.myElement.Position != null)
            {
                var halfWidth = ((Label)sender).ActualWidth / 2.0;
                if (e.GetPosition((Label)sender).X < halfWidth)
                {
                    if (e.Delta > 0)
                        this.myElement.Position.X += 1f;
                    else if (this.myElement.Position.X > 0.0)
                        this.myElement.Position.X -= 1f;
                }
                else if (e.Delta > 0)
                    this.myElement.Position.Y += 1f;
                else if (this.myElement.Position.Y > 0.0)
                    this.myElement.Position.Y -= 1f;
                // Rewriting both boxes keeps them in step with the model after a wheel change.
                this.nudXPos.Text = Convert.ToInt32(this.myElement.Position.X).ToString() ?? "";
                this.nudYPos.Text = Convert.ToInt32(this.myElement.Position.Y).ToString() ?? "";
            }
            e.Handled = true;
        }

        private void cbGauges_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void bUp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OnMoveElementUp != null)
                this.OnMoveElementUp(this.myElement);
        }

        private void bDn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OnMoveElementDown != null)
                this.OnMoveElementDown(this.myElement);
        }

        /// <summary>
        /// Pressing the button again when the visibility is already forced clears the force.
        /// Otherwise ShowMe sets it and also clears any forced hide.
        /// </summary>
        private void bVisible_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.myElement.forceVisible)
            {
                this.myElement.forceVisible = false;
                this.bVisible.Foreground = new SolidColorBrush(Colors.AntiqueWhite);
            }
            else
                this.ShowMe();
        }

        /// <summary>
        /// Works the same way as bVisible_MouseUp: pressing it again releases a forced hide.
        /// Otherwise HideMe sets the hide and also drops a forced show.
        /// </summary>
        private void bHidden_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.myElement.forceHidden)
            {
                this.myElement.forceHidden = false;
                this.bHidden.Foreground = new SolidColorBrush(Colors.AntiqueWhite);
            }
            else
                this.HideMe();
        }

        /// <summary>
        /// forceVisible and forceHidden are set as a pair, so at most one of them is true after any
        /// of these three methods, and the button colours follow the flags.
        /// </summary>
        public void ShowMe()
        {
            this.myElement.forceVisible = true;
            this.bVisible.Foreground = new SolidColorBrush(Colors.OrangeRed);
            this.myElement.forceHidden = false;
            this.bHidden.Foreground = new SolidColorBrush(Colors.AntiqueWhite);
        }

        public void HideMe()
        {
            this.myElement.forceHidden = true;
            this.bHidden.Foreground = new SolidColorBrush(Colors.OrangeRed);
            this.myElement.forceVisible = false;
            this.bVisible.Foreground = new SolidColorBrush(Colors.AntiqueWhite);
        }

        public void ResetVizHide()
        {
            this.myElement.forceVisible = false;
            this.bVisible.Foreground = new SolidColorBrush(Colors.AntiqueWhite);
            this.myElement.forceHidden = false;
            this.bHidden.Foreground = new SolidColorBrush(Colors.AntiqueWhite);
        }

        /// <summary>
        /// A Position is created on demand, so typing a value gives a position to an element that
        /// had none. Text that is not an integer, such as an empty box or a lone "-", makes
        /// int.Parse throw. The empty catch then leaves the last good value in the model.
        /// </summary>
        private void nudXPos_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.myElement == null)
                    return;
                if (this.myElement.Position == null)
                    this.myElement.Position = new Position();
                this.myElement.Position.X = int.Parse(this.nudXPos.Text);
            }
            catch
            {
            }
        }

        private void nudYPos_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.myElement == null)
                    return;
                if (this.myElement.Position == null)
                    this.myElement.Position = new Position();
                this.myElement.Position.Y = int.Parse(this.nudYPos.Text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// For images, the typed width is stored and the height is derived from aspectRatio. For
        /// example, with a ratio of 2.0, a width of 300 gives a height of 150, which is written to
        /// nudYSize behind the noyupdate guard. For text and input elements with a fixed font
        /// height, the box holds the font height instead.
        /// </summary>
        private void nudXSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.noxupdate)
                    return;
                if (this.myElement != null)
                {
                    if (this.myElement.Image != null)
                    {
                        this.myElement.Image.Width = int.Parse(this.nudXSize.Text);
                        this.myElement.Image.Height = Convert.ToInt32((double)this.myElement.Image.Width / this.aspectRatio);
                        this.noyupdate = true;
                        this.nudYSize.Text = this.myElement.Image.Height.ToString() ?? "";
                        this.noyupdate = false;
                    }

                    if (this.myElement.GaugeText != null && myElement.GaugeText.FontHeightScript == null)
                        this.myElement.GaugeText.FontHeight = int.Parse(this.nudXSize.Text);
                    else if (this.myElement.Input != null && myElement.Input.FontHeightScript == null)
                        this.myElement.Input.FontHeight = int.Parse(this.nudXSize.Text);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This is the mirror of the width handler: the height is typed and the width is derived.
        /// For example, with a ratio of 2.0, a height of 150 gives a width of 300. Only image
        /// elements use this box.
        /// </summary>
        private void nudYSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.noyupdate)
                    return;
                if (this.myElement != null && this.myElement.Image != null)
                {
                    this.myElement.Image.Height = int.Parse(this.nudYSize.Text);
                    this.myElement.Image.Width = Convert.ToInt32((double)this.myElement.Image.Height * this.aspectRatio);
                    this.noxupdate = true;
                    this.nudXSize.Text = this.myElement.Image.Width.ToString() ?? "";
                    this.noxupdate = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Compares by guid against any of the four editor row types, so a row can be found in a
        /// mixed list of rows. Any other UserControl, and null, gives false.
        /// </summary>
        public bool Equals(UserControl other)
        {
            if (other is ElementControl)
                return this.guid.Equals(((ElementControl)other).guid);
            if (other is UpdateControl)
                return this.guid.Equals(((UpdateControl)other).guid);
            if (other is MacroControl)
                return this.guid.Equals(((MacroControl)other).guid);
            return other is MouseAreaControl && this.guid.Equals(((MouseAreaControl)other).guid);
        }

        /// <summary>
        /// DoDragDrop blocks until the drop finishes, so DragStop fires only after the drag is
        /// over. The row itself travels in the data object under the key "Object", which OnDrop and
        /// DragOver read back.
        /// </summary>
        private void Drag_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            try
            {
                if (this.DragStart != null)
                    this.DragStart(this, null);

                var data = new DataObject();
                data.SetData("Object", this);
                DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                if (this.DragStop != null)
                    this.DragStop(this, null);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The target's own element comes first, and the dragged row's element second. Data from
        /// any other kind of control is ignored, and the event is still marked handled.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var data = (UserControl)e.Data.GetData("Object");
            if (data != null && data is ElementControl && this.OnControlDropped != null)
                this.OnControlDropped(this.myElement, ((ElementControl)data).myElement);
            if (data != null && data is CommentControl && this.OnControlDropped != null)
                this.OnControlDropped(this.myElement, ((CommentControl)data).myElement);
            e.Handled = true;
        }

        /// <summary>
        /// When the left button is down, this marks the move handled at the preview stage, so it
        /// does not continue along the route as an ordinary MouseMove.
        /// </summary>
        private void tbType_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            e.Handled = true;
        }

        /// <summary>
        /// Only element and comment rows are accepted, so any other drag data shows the "no"
        /// cursor.
        /// </summary>
        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
            var data = (UserControl)e.Data.GetData("Object");
            if (data != null && (data is ElementControl || data is CommentControl))
                return;
            System.Windows.Input.Mouse.SetCursor(Cursors.No);
        }
    }
}
