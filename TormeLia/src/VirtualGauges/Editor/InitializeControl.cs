/*
 * Shows an Update's script as a tile that the user can select by clicking, using the same hover
 * and toggle behaviour as the other editor tiles but with dark red as the selection colour. Each
 * instance carries its own random Guid, and Equals compares that Guid with the guid field of
 * several other editor control types.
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
  /// Interaction logic for InitializeControl.xaml
  /// </summary>
  public partial class InitializeControl : UserControl, IEquatable<UserControl>
  {
    /// <summary>
    /// While true, the hover handlers keep the selection colour instead of changing the background.
    /// </summary>
    public bool selected = false;
    public SaitekPanels.XmlConfiguration.Update myElement;
    public event ControlSelected OnSelect;
    public event ControlDeSelected OnDeSelect;

    public delegate void ControlSelected(SaitekPanels.XmlConfiguration.Update _args);
    public delegate void ControlDeSelected(SaitekPanels.XmlConfiguration.Update _args);

    /// <summary>
    /// Assigned once per instance, so two tiles that wrap the same Update still compare as
    /// different.
    /// </summary>
    public Guid guid = Guid.NewGuid();

    public InitializeControl(SaitekPanels.XmlConfiguration.Update upd)
    {
      InitializeComponent();
      myElement = upd;

      tbType.Text = upd.Script;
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
    /// Each click toggles between selected (dark red, OnSelect) and unselected (hover colour,
    /// OnDeSelect), always passing the wrapped Update.
    /// </summary>
    private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (!selected)
      {
        selected = true;
        MainBorder.Background = new SolidColorBrush(Colors.DarkRed);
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
    private void MainBorder_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      e.Handled = true;
    }

    public bool Equals(UserControl other)
    {
      // Returns true only when the other control is one of the four listed types and holds the
      // same guid. Null, another InitializeControl, or any other control type falls through to
      // false.
      if (other is ElementControl)
      {
        return guid.Equals(((ElementControl)other).guid);
      }
      if (other is UpdateControl)
      {
        return guid.Equals(((UpdateControl)other).guid);
      }
      if (other is MacroControl)
      {
        return guid.Equals(((MacroControl)other).guid);
      }
      if (other is MouseAreaControl)
      {
        return guid.Equals(((MouseAreaControl)other).guid);
      }

      return false;
    }
  }
}
