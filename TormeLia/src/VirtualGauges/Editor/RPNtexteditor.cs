/*
 * Edits a display format string of the form %variable%!spec! and splits it into form fields. spec
 * is an optional '+', an optional leading space or '0', a width, an optional .fractions part, and
 * a type letter s, d or f. A string that does not fit this form is shown whole in tbValue. Apply
 * always builds a new Value from the fields and hands it to OnApplyChanges, leaving the passed-in
 * Value untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TormeLia.VirtualGauges.Editor
{
  /// <summary>
  /// Interaction logic for RPNTextEditor.xaml
  /// </summary>

  public partial class RPNTextEditor : Window
  {
    private BrushConverter converter = new BrushConverter();
    public event ApplyChanges OnApplyChanges;
    public delegate void ApplyChanges(SaitekPanels.XmlConfiguration.Value _args);

    public RPNTextEditor(SaitekPanels.XmlConfiguration.Value val)
    {
      InitializeComponent();
      if (val != null && val.RPN != null)
      {
        string _RPN = val.RPN;
        // p1 is the first '%', p2 the first "%!", and p3 the next '!' searched from p2+3. That
        // search skips at least one spec character, so "%X%!!" has no p3 and falls through to the
        // raw display.
        int p1 = _RPN.IndexOf('%');
        int p2 = _RPN.IndexOf("%!");
        // Worked example "%X%!+05.2f!": p1=0, p2=2, p3=10, variable "X", ff "+05.2f", sign set,
        // then "05.2" gives leading zero, digits 5, fractions 2.
        int p3 = p2 + 3 <= _RPN.Length ? _RPN.IndexOf("!", p2 + 3) : -1;

        // "%!" must come after a separate earlier '%' and cannot start the string, and a closing
        // '!' must follow.
        if (p1 < p2 && p2 > 0 && p2 < p3)
        {
          tbValue.Text = _RPN.Substring(p1 + 1, p2 - p1 - 1); // this is the actual variable string..
          string ff = _RPN.Substring(p2 + 2, p3 - p2 - 2);
          if (ff.StartsWith("+"))
          {
            cbSign.IsChecked = true;
            ff = ff.Substring(1);
          }
          if (ff.EndsWith("s"))
          {
            rbString.IsChecked = true;
            string v1 = ff.Substring(0, ff.Length - 1);
            // The width is kept only if it parses as an integer; otherwise tbDigits is left
            // unchanged.
            if (v1.Length > 0)
            {
              try
              {
                int v2 = int.Parse(v1);
                tbDigits.Text = v1;
              }
              catch
              { }
            }
          }
          else if (ff.EndsWith("d"))
          {
            rbInt.IsChecked = true;
            string v1 = ff.Substring(0, ff.Length - 1);

            // For example, "05d" sets leading zero with width "5", and " 3d" sets leading space
            // with width "3".
            if (v1.StartsWith(" "))
            {
              cbLeadingSpace.IsChecked = true;
              v1 = v1.Substring(1);
              tbDigits.Text = v1;
            }
            else if (v1.StartsWith("0"))
            {
              cbLeadingZero.IsChecked = true;
              v1 = v1.Substring(1);
              tbDigits.Text = v1;
            }
            else
            {
              tbDigits.Text = v1;
            }
          }
          else if (ff.EndsWith("f"))
          {
            rbFloat.IsChecked = true;
            string v1 = ff.Substring(0, ff.Length - 1);
            // A '0' counts as the leading-zero flag only when the next character is not '.', so
            // "0.5f" keeps width "0" with fraction "5". Without exactly one '.', width and
            // fractions stay unset.
            if (v1.Length >= 2 && v1[0] == '0' && v1[1] != '.')
            {
              cbLeadingZero.IsChecked = true;
              v1 = v1.Substring(1);

              string[] v3 = v1.Split(new char[] { '.' });
              if (v3.Length == 2)
              {
                tbDigits.Text = v3[0];
                tbFractions.Text = v3[1];
              }
            }
            else
            {
              if (v1.StartsWith(" "))
              {
                cbLeadingSpace.IsChecked = true;
                v1 = v1.Substring(1);
              }
              string[] v3 = v1.Split(new char[] { '.' });
              if (v3.Length == 2)
              {
                tbDigits.Text = v3[0];
                tbFractions.Text = v3[1];
              }
            }
          }
          else
          {
            tbValue.Text = val.RPN;
          }
        }
        else
        {
          tbValue.Text = val.RPN;
        }
      }
      Loaded += new RoutedEventHandler(InputEditor_Loaded);
    }

    // Panel Events
    private void InputEditor_Loaded(object sender, RoutedEventArgs e)
    {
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

        SaitekPanels.XmlConfiguration.Value value = new SaitekPanels.XmlConfiguration.Value();
        // The pieces are appended in the same order the constructor parses them. Leading space
        // wins over leading zero when both are checked, and float is the fallback when neither
        // string nor int is selected. Sign, zero, width 5, fraction 2 and float with variable "X"
        // give "%X%!+05.2f!", which parses back to the same fields.
        value.RPN = "%" + tbValue.Text + "%!";
        if (cbSign.IsChecked.Value)
        {
          value.RPN += "+";
        }
        if (cbLeadingSpace.IsChecked.Value)
        {
          value.RPN += " ";
        }
        else if (cbLeadingZero.IsChecked.Value)
        {
          value.RPN += "0";
        }
        if (rbString.IsChecked.Value)
        {
          value.RPN = value.RPN + tbDigits.Text + "s!";
        }
        else if (rbInt.IsChecked.Value)
        {
          value.RPN = value.RPN + tbDigits.Text + "d!";
        }
        else
        {
          value.RPN = value.RPN + tbDigits.Text + "." + tbFractions.Text + "f!";
        }

        if (OnApplyChanges != null)
        {
          OnApplyChanges(value);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message ?? "");
      }
    }
  }
}
