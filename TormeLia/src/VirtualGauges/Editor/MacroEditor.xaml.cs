/*
 * A WPF dialog that edits the name and text of one macro. Loaded copies them into two text boxes.
 * Apply writes them back into the object it holds, creating a new Macro if none was given, and
 * then raises OnApplyChanges. An exception during Apply is only printed to the console, and the
 * event is then not raised.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TormeLia.VirtualGauges.Editor
{
    public partial class MacroEditor : Window
    {
        private System.Windows.Media.BrushConverter converter = new BrushConverter();
        public delegate void ApplyChanges();
        public event ApplyChanges OnApplyChanges;
        private SaitekPanels.XmlConfiguration.Macro myEle;
        public MacroEditor(SaitekPanels.XmlConfiguration.Macro ele)
        {
            InitializeComponent();
            this.myEle = ele;
            // The boxes are filled once the window has loaded; with a null macro they stay empty.
            this.Loaded += new RoutedEventHandler(InputEditor_Loaded);
        }

        private void InputEditor_Loaded(object sender, RoutedEventArgs e)
        {
            if (myEle != null) { 
                tbName.Text = myEle.Name;
                tbValue.Text = myEle.Text;
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            bApply.Background = Brushes.Black;
            try
            {
                if (myEle == null)
                {
                    // A macro created here is kept only in this dialog's field.
                    myEle = new SaitekPanels.XmlConfiguration.Macro();
                }
                myEle.Name = tbName.Text;
                myEle.Text = tbValue.Text;

                if (OnApplyChanges != null)
                {
                    OnApplyChanges();
                 }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
