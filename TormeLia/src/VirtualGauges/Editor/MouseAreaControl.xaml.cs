/*
 * Edits one mouse area. The label names its click event, or else its wheel down event, and four
 * text boxes show its position and size as whole numbers and write edits back into the area.
 * Clicks toggle selection and raise OnSelect or OnDeSelect, while MainBorder_Select and
 * MainBorder_DeSelect change only the look and raise nothing. Dragging with the left button
 * carries this control under the key "Object". Dropping another mouse area row here raises
 * OnControlDropped with both areas so a listener can reorder them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TormeLia.SaitekPanels.XmlConfiguration;

namespace TormeLia.VirtualGauges.Editor
{
    /// <summary>
    /// Interaction logic for MouseAreaControl.xaml
    /// </summary>
    public partial class MouseAreaControl : System.Windows.Controls.UserControl, IEquatable<System.Windows.Controls.UserControl>
    {
        public delegate void ControlSelected(Area _args);
        public event ControlSelected OnSelect;

        public delegate void ControlDeSelected(Area _args);
        public event ControlDeSelected OnDeSelect;

        public delegate void MoveElementUp(Area _args);
        public event MoveElementUp OnMoveElementUp;

        public delegate void MoveElementDown(Area _args);
        public event MoveElementDown OnMoveElementDown;

        /// <summary>
        /// The first argument is the area of the row dropped onto; the second is the area of the
        /// row that was dragged.
        /// </summary>
        public delegate void ControlDropped(Area target, Area todrop);
        public event ControlDropped OnControlDropped;

        /// <summary>
        /// Raised just before and just after each drag, with a null event argument.
        /// </summary>
        public event EventHandler DragStart;
        public event EventHandler DragStop;
        public bool selected = false;
        public Area myElement;
        public Guid guid = Guid.NewGuid();

        public MouseAreaControl(Area ele)
        {
            InitializeComponent();

            myElement = ele;

            // A click event takes priority over a wheel. An area with neither ends the label right
            // after "MouseArea: ".
            lbType.Text = "MouseArea: " + (ele.Click!= null ? ele.Click.Event:ele.Wheel != null ? ele.Wheel.DownEvent: "");
            nudXPos.MinWidth = 30;
            nudYPos.MinWidth = 30;
            nudXSize.MinWidth = 30;
            nudYSize.MinWidth = 30;

            // A null position or size leaves those boxes empty; the text-changed handlers create
            // the missing object on first valid entry.
            if (ele.Position != null)
            {
                this.nudXPos.Text = Convert.ToInt32(myElement.Position.X).ToString() ?? "";
                this.nudYPos.Text = Convert.ToInt32(myElement.Position.Y).ToString() ?? "";
            }
            if (ele.Size != null)
            {
                this.nudXSize.Text = Convert.ToInt32(myElement.Size.X).ToString() ?? "";
                this.nudYSize.Text = Convert.ToInt32(myElement.Size.Y).ToString() ?? "";
            }

        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!selected)
            {
                MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
            }
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!selected)
            {
                MainBorder.Background = new SolidColorBrush(Colors.DimGray);
            }
        }

        /// <summary>
        /// Same toggle as the other rows, using DarkKhaki as the selection colour.
        /// </summary>
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.selected)
            {
                this.selected = true;
                MainBorder.Background = new SolidColorBrush(Colors.DarkKhaki);
                if (OnSelect != null)
                {
                    OnSelect(myElement);
                }
            }
            else
            {
                this.selected = false;
                MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
                if (OnDeSelect != null)
                {
                    OnDeSelect(myElement);
                }
            }
        }

        /// <summary>
        /// Selects from code: sets the same flag and colour as a click but raises no OnSelect, then
        /// asks enclosing scroll viewers to bring this row into view.
        /// </summary>
        public void MainBorder_Select()
        {
            this.selected = true;
            MainBorder.Background = new SolidColorBrush(Colors.DarkKhaki);
            this.BringIntoView();
        }

        /// <summary>
        /// Deselects from code without raising OnDeSelect.
        /// </summary>
        public void MainBorder_DeSelect()
        {
            this.selected = false;
            MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
        }

        private void MainBorder_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void cbGauges_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// This control only reports the request; the listener does any reordering.
        /// </summary>
        private void bUp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (OnMoveElementUp != null)
            {
                OnMoveElementUp(myElement);
            }
        }

        private void bDn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (OnMoveElementDown != null)
            {
                OnMoveElementDown(myElement);
            }

        }

        /// <summary>
        /// Parses the box as an int and stores it as X. Text that does not parse, such as "" or
        /// "12a", throws and is ignored, so X keeps its old value. A missing Position is created
        /// before the parse, so a failed parse on an area without one still leaves a new Position
        /// attached.
        /// </summary>
        private void nudXPos_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (myElement != null)
                {
                    if (myElement.Position == null)
                    {
                        myElement.Position = new Position();
                    }
                    myElement.Position.X = Int32.Parse(nudXPos.Text);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same rules as the X handler, applied to Position.Y.
        /// </summary>
        private void nudYPos_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (myElement != null)
                {
                    if (myElement.Position == null)
                    {
                        myElement.Position = new Position();
                    }
                    myElement.Position.Y = Int32.Parse(nudYPos.Text);
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Same rules as the position handlers, creating a Size when none exists and storing the
        /// parsed width as X.
        /// </summary>
        private void nudXSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (myElement != null)
                {
                    if (myElement.Size == null)
                    {
                        myElement.Size = new TormeLia.SaitekPanels.XmlConfiguration.Size();
                    }
                    myElement.Size.X = Int32.Parse(nudXSize.Text);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the parsed height as Size.Y, with the same creation and ignore-on-failure rules.
        /// </summary>
        private void nudYSize_TextChanged(object sender, TextChangedEventArgs e)
        {

            try
            {
                if (myElement != null)
                {
                    if (myElement.Size == null)
                    {
                        myElement.Size = new TormeLia.SaitekPanels.XmlConfiguration.Size();
                    }
                    myElement.Size.Y = Int32.Parse(nudYSize.Text);
                }
            }
            catch
            {
            }
        }

        public bool Equals(UserControl other)
        {
            // The guid is compared whether the other row is an element, update, macro or mouse
            // area control; any other control type is never equal.
            if (other is ElementControl)
            {
                return this.guid.Equals(((ElementControl)other).guid);
            }
            else
            if (other is UpdateControl)
            {
                return this.guid.Equals(((UpdateControl)other).guid);
            }
            else
            if (other is MacroControl)
            {
                return this.guid.Equals(((MacroControl)other).guid);
            }
            else
            if (other is MouseAreaControl)
            {
                return this.guid.Equals(((MouseAreaControl)other).guid);
            }

            return false;
        }

        /// <summary>
        /// Starts a drag on a move while the left button is held. DoDragDrop blocks until the drop
        /// ends, so DragStop fires only after the drop. If anything throws, the exception is
        /// swallowed and DragStop is not raised.
        /// </summary>
        private void Drag_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    if (DragStart != null)
                    {
                        DragStart(this, null);
                    }
                    DataObject data = new DataObject();
                    // The control itself travels under the key "Object", which OnDrop and
                    // UserControl_DragOver read back.
                    data.SetData("Object", this);

                    DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

                    if (DragStop != null)
                    {
                        DragStop(this, null);
                    }

                }
                catch
                {
                }
            }
        }
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            UserControl droppedData = (UserControl)e.Data.GetData("Object");

            // Only mouse area rows are accepted; other payloads are marked handled without raising
            // an event. If a row is dropped on itself, both arguments are the same area.
            if (droppedData != null && droppedData is MouseAreaControl)
            {
                if (OnControlDropped != null)
                {
                    OnControlDropped(this.myElement, ((MouseAreaControl)droppedData).myElement);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// While the left button is down, the move over the type label is marked handled, so
        /// handlers that skip handled events do not see it.
        /// </summary>
        private void tbType_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A payload that is missing or is not a mouse area row shows the no-entry cursor; the
        /// allowed drop effects are not changed here.
        /// </summary>
        private void UserControl_DragOver(object sender, DragEventArgs e)
        {
            UserControl data = (UserControl)e.Data.GetData("Object");
            if (data == null || !(data is MouseAreaControl))
            {
                System.Windows.Input.Mouse.SetCursor(Cursors.No);
            }

        }
    }
}
