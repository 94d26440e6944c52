/*
 * Window that edits the Script and update Frequency of one Update. The frequency box is limited to
 * 0.1 to 10, with steps of 0.1 and 1.0. Frequency is shown with one decimal and parsed in the
 * invariant culture, so "2.5" means the same on any system locale. Apply writes into the passed-in
 * object and raises OnApplyChanges with no arguments.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TormeLia.VirtualGauges.Editor
{
  /// <summary>
  /// Interaction logic for UpdateEditor.xaml
  /// </summary>

  public partial class UpdateEditor : Window
  {
    private SaitekPanels.XmlConfiguration.Update myEle;
    private BrushConverter converter = new BrushConverter();
    public event ApplyChanges OnApplyChanges;
    public delegate void ApplyChanges();

    public UpdateEditor(SaitekPanels.XmlConfiguration.Update ele)
    {
      InitializeComponent();
      myEle = ele;
      tbFrequency.Min = 0.1;
      tbFrequency.Max = 10;
      tbFrequency.SmallIncrement = 0.1;
      tbFrequency.LargeIncrement = 1.0;


      Loaded += new RoutedEventHandler(InputEditor_Loaded);
    }

    // Panel Events
    private void InputEditor_Loaded(object sender, RoutedEventArgs e)
    {
      if (myEle != null)
      {
        tbValue.Text = myEle.Script;
        // "F1" rounds for display; for example 0.333 shows as "0.3", and applying without touching
        // the box stores 0.3.
        tbFrequency.Text = myEle.Frequency.ToString("F1", CultureInfo.InvariantCulture);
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
          myEle = new SaitekPanels.XmlConfiguration.Update(); ;
        }

        myEle.Script = tbValue.Text;
        // Script is assigned first, so if the frequency text does not parse, the new script is
        // kept, Frequency is unchanged, OnApplyChanges is not raised, and the message goes to the
        // console.
        myEle.Frequency = double.Parse(tbFrequency.Text, CultureInfo.InvariantCulture);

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
