/*
 * Shows one element's comment as a selectable tile that the user can edit in place, reorder, and
 * drag onto other tiles. The label lbType displays the comment. A double-click, or a mouse-up
 * while the text box is hidden, swaps in tbType, and every edit there is written straight to
 * myElement. Losing focus swaps the label back. The control never moves or removes itself:
 * selection, up/down and drops are raised as events, each carrying myElement, and the parent acts
 * on them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace TormeLia.VirtualGauges.Editor
{
  /// <summary>
  /// Interaction logic for CommentControl.xaml
  /// </summary>
  public partial class CommentControl : UserControl
  {
    /// <summary>
    /// While true, the hover handlers leave the background alone so the selection colour stays
    /// visible; only MainBorder_MouseDown flips it.
    /// </summary>
    public bool selected = false;
    public SaitekPanels.XmlConfiguration.Element myElement;
    public event ControlSelected OnSelect;
    public event ControlDeSelected OnDeSelect;

    public delegate void ControlSelected(SaitekPanels.XmlConfiguration.Element _args);
    public delegate void ControlDeSelected(SaitekPanels.XmlConfiguration.Element _args);
    public event MoveElementUp OnMoveElementUp;
    public delegate void MoveElementUp(SaitekPanels.XmlConfiguration.Element _args);

    public event MoveElementDown OnMoveElementDown;
    public delegate void MoveElementDown(SaitekPanels.XmlConfiguration.Element _args);
    public event ControlDropped OnControlDropped;
    /// <summary>
    /// target is the element of the tile that received the drop; todrop is the element of the tile
    /// that was dragged onto it.
    /// </summary>
    public delegate void ControlDropped(SaitekPanels.XmlConfiguration.Element target, SaitekPanels.XmlConfiguration.Element todrop);

    public CommentControl(SaitekPanels.XmlConfiguration.Element ele)
    {
      InitializeComponent();
      myElement = ele;

      // The text box and the label start with the same text; tbType_TextChanged keeps them in step
      // afterwards.
      tbType.Text = ele.comment;
      lbType.Content = ele.comment; 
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
    /// Each click toggles selection. On deselect the background goes to the hover colour rather
    /// than the idle colour, because the pointer is still over the border.
    /// </summary>
    private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (!selected)
      {
        selected = true;
        MainBorder.Background = new SolidColorBrush(Colors.DarkOrange);
        if (OnSelect != null)
        {
          OnSelect(myElement);
        }
      }
      else
      {
        selected = false;
        MainBorder.Background = new SolidColorBrush(Colors.SlateGray);

        if (OnDeSelect != null)
        {
          OnDeSelect(myElement);
        }
      }
    }
    /// <summary>
    /// Marking the tunnelling wheel event handled here also stops the bubbling MouseWheel for
    /// handlers that skip handled events, so the wheel does nothing inside this border.
    /// </summary>
    private void MainBorder_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      e.Handled = true;
    }

    private void tbType_TextChanged(object sender, TextChangedEventArgs e)
    {
      // There is no apply step: the element's comment changes live with each keystroke.
      myElement.comment = tbType.Text;
      lbType.Content = tbType.Text;

    }

    private void bUp_MouseUp(object sender, MouseButtonEventArgs e)
    {
      // notify parent...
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
    /// The payload under "Object" is the dragged control itself. When there is no such data, or the
    /// control is neither kind of tile, no event is raised. Dropping a tile on itself raises
    /// OnControlDropped with the same element twice. The drop is marked handled in every case.
    /// </summary>
    protected override void OnDrop(DragEventArgs e)
    {
      base.OnDrop(e);
      UserControl o = (UserControl)e.Data.GetData("Object");

      if (o != null)
      {
        if (o is ElementControl)
        {
          if (OnControlDropped != null)
          {
            OnControlDropped(myElement, ((ElementControl)o).myElement);
          }
        }
        else if (o is CommentControl)
        {
          if (OnControlDropped != null)
          {
            OnControlDropped(myElement, ((CommentControl)o).myElement);
          }
        }
      }

      e.Handled = true;
    }
    private void Drag_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      // Any mouse move with the left button down starts a drag. DoDragDrop blocks until the drop
      // completes, so DragStart is raised before the operation and DragStop after it.
      if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
      {
        try
        {
          if (DragStart != null)
          {
            DragStart(this, null);
          }
          DataObject data = new DataObject();
          data.SetData("Object", this);
          DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
          if (DragStop != null)
          {
            DragStop(this, null);
          }
        }
        catch { }
      }
    }
    public event EventHandler DragStart;
    public event EventHandler DragStop;

    /// <summary>
    /// Holding the left button while moving over the text box marks the move handled, so selecting
    /// text is not passed on as a MouseMove that could start a drag.
    /// </summary>
    private void tbType_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        e.Handled = true;
      }
    }

    private void lbType_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      lbType.Visibility = Visibility.Hidden;
      tbType.Visibility = Visibility.Visible;
      tbType.Focus();
    }

    private void tbType_LostFocus(object sender, RoutedEventArgs e)
    {
      lbType.Visibility = Visibility.Visible;
      tbType.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Moving focus to bUp makes the text box lose focus, which runs tbType_LostFocus and ends
    /// editing.
    /// </summary>
    private void tbType_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        bUp.Focus();
      }
    }

    private void UserControl_DragOver(object sender, DragEventArgs e)
    {
      UserControl o = (UserControl)e.Data.GetData("Object");

      // Only another ElementControl or CommentControl is accepted; for anything else the cursor
      // shows the no-drop symbol.
      if (o == null || !(o is ElementControl || o is CommentControl))
      {
        Mouse.SetCursor(System.Windows.Input.Cursors.No);
      }
    }

    /// <summary>
    /// A single click on the label is enough to start editing. The check on tbType keeps this from
    /// repeating while the box is already shown.
    /// </summary>
    private void lbType_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      if (tbType.Visibility == Visibility.Hidden)
      {
        lbType.Visibility = Visibility.Hidden;
        tbType.Visibility = Visibility.Visible;
        tbType.Focus();
      }
    }
  }
}
