/*
 * Two-position toggle whose button sits in grid column 0 or 1. A click flips Value between 0 and
 * 1, moves the button and raises SelectionChanged with the new value. The left and right labels
 * and the font are copied into the inner text blocks once, on Loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace TormeLia
{
    public partial class SliderCheckbox : UserControl
    {
        public delegate void SelectionChangedPrm(int value);
        public event SelectionChangedPrm SelectionChanged;
        /// <summary>
        /// Plain property, not a dependency property; setting it after Loaded does not move the
        /// button.
        /// </summary>
        public int Value { get; set; }
        public string LeftText
        {
            get => (string)GetValue(LeftTextProperty);
            set => SetValue(LeftTextProperty, value);
        }
        public string RightText
        {
            get => (string)GetValue(RightTextProperty);
            set => SetValue(RightTextProperty, value);
        }

        public static readonly DependencyProperty LeftTextProperty =
                                DependencyProperty.Register("LeftText", typeof(string), typeof(SliderCheckbox), new PropertyMetadata(""));
        public static readonly DependencyProperty RightTextProperty =
                                DependencyProperty.Register("RightText", typeof(string), typeof(SliderCheckbox), new PropertyMetadata(""));
        
        public SliderCheckbox()
        {
            InitializeComponent();
            Loaded += SliderCheckbox_Loaded;
        }

        private void SliderCheckbox_Loaded(object sender, RoutedEventArgs e)
        {
            tLeft.Text = LeftText;
            tRight.Text = RightText;
            tLeft.FontFamily = FontFamily;
            tRight.FontFamily = FontFamily;
            tLeft.FontSize = FontSize;
            tRight.FontSize = FontSize;
            // The initial position comes from Value as it was set before the control loaded.
            bSelect.SetValue(Grid.ColumnProperty, Value);
        }

        private void bSelect_Click(object sender, RoutedEventArgs e)
        {
            // Any nonzero Value counts as the right position and flips to 0.
            if (Value == 0)
            {
                Value = 1;
                bSelect.SetValue(Grid.ColumnProperty, 1);
            }
            else
            {
                Value = 0;
                bSelect.SetValue(Grid.ColumnProperty, 0);
            }
            if (this.SelectionChanged != null)
                SelectionChanged(Value);
        }
    }
}
