/*
 * Window that edits the Script text of one Update. On load it fills the box from the element.
 * Apply writes the box back into that same object and raises OnApplyChanges with no arguments, so
 * the owner reads the change from the object it passed in. Close discards unapplied text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TormeLia.VirtualGauges.Editor
{
  /// <summary>
  /// Interaction logic for InitializeEditor.xaml
  /// </summary>

  public partial class InitializeEditor : Window
  {
    private SaitekPanels.XmlConfiguration.Update myEle;
    private BrushConverter converter = new BrushConverter();
    public event ApplyChanges OnApplyChanges;
    public delegate void ApplyChanges();

    public InitializeEditor(SaitekPanels.XmlConfiguration.Update ele)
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
        tbValue.Text = myEle.Script;
      }
    }

    private void bClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void bApply_Click(object sender, RoutedEventArgs e)
    {
      // The button turns black on every Apply click, whether or not the write succeeds.
      bApply.Background = Brushes.Black;
      try
      {
        // When the window was opened with null, a new Update is created; it is held only in this
        // window's private field.
        if (myEle == null)
        {
          myEle = new SaitekPanels.XmlConfiguration.Update(); ;
        }

        myEle.Script = tbValue.Text;

        if (OnApplyChanges != null)
        {
          OnApplyChanges();
        }
      }
      catch (Exception ex)
      {
        // Failures are written to the console, and the window stays open.
        Console.WriteLine(ex.Message ?? "");
      }
    }
  }
}
