/*
 * Window that edits the RPN expression controlling a Visible entry. Apply writes the same text to
 * both Visible.RPN and its nested Value.RPN, creating either object if missing, then raises
 * OnApplyChanges with no arguments so the owner rereads the element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TormeLia.VirtualGauges.Editor
{
  /// <summary>
  /// Interaction logic for VisibilityEditor.xaml
  /// </summary>

  public partial class VisibilityEditor : Window
  {
    private SaitekPanels.XmlConfiguration.Visible myEle;
    private BrushConverter converter = new BrushConverter();
    public event ApplyChanges OnApplyChanges;
    public delegate void ApplyChanges();

    public VisibilityEditor(SaitekPanels.XmlConfiguration.Visible ele)
    {
      InitializeComponent();
      myEle = ele;
      Loaded += new RoutedEventHandler(InputEditor_Loaded);
    }

    // Panel Events
    private void InputEditor_Loaded(object sender, RoutedEventArgs e)
    {
      if (myEle != null)
      {
        // Only the outer RPN is loaded; if the nested Value.RPN differed, Apply overwrites it with
        // this text.
        tbValue.Text = myEle.RPN;
      }
    }

    private void bClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void bApply_Click(object sender, RoutedEventArgs e)
    {
      bApply.Background = Brushes.Black;
      try
      {
        if (myEle == null)
        {
          myEle = new SaitekPanels.XmlConfiguration.Visible();
        }

        myEle.RPN  = tbValue.Text;

        // The nested Value is created on the first Apply when absent, so both copies of the
        // expression always end up set.
        if (myEle.Value == null)
        {
          myEle.Value = new SaitekPanels.XmlConfiguration.Value();
        }
        myEle.Value.RPN = tbValue.Text;

        if (OnApplyChanges != null)
        {
          OnApplyChanges();
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message ?? "");
      }
    }
  }
}
