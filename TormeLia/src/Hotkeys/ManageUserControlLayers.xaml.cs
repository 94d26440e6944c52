/*
 * A window for editing control layers as a vertical list of rows. The first three layers are shown
 * read-only. Later layers can be recoloured, selected, added and removed. Rows exist only in
 * elePanel until Apply copies their colours into profile.UserLayers and passes them to
 * ControlLayerList.Reset. The iDidSomething flag records edits since the last Apply and drives the
 * unsaved-changes prompt on Close. currentRect carries the clicked colour swatch from
 * ReColor_MouseDown to the ColorPicked callback.
 */
using TormeLia.Helpers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace TormeLia.Hotkeys
{
    public partial class ManageUserControlLayers : Window
    {
        Definitions profile = Definitions.Instance;
        /// <summary>
        /// Every add, remove and colour change sets this flag, and only Apply clears it;
        /// bClose_Click asks for confirmation while it is true.
        /// </summary>
        bool iDidSomething = false;
        /// <summary>
        /// Holds the swatch whose colour the open picker will replace; it is set just before the
        /// picker is shown, so ColorPicked relies on a prior ReColor_MouseDown.
        /// </summary>
        Rectangle currentRect;
        public ManageUserControlLayers()
        {
            InitializeComponent();

            Loaded += ManageUserControlLayers_Loaded;
            Closing += ManageUserControlLayers_Closing;
        }
        private void ManageUserControlLayers_Loaded(object sender, RoutedEventArgs e)
        {
            // Add base layers, they are not editable '0 - 2'
            for (int i = 0; i < 3; i++)
            {
                // Base rows get no mouse handlers, so they can be neither recoloured nor selected,
                // and bRemove_Click therefore never removes them.
                ControlLayer l = ControlLayerList.ControlLayers[i];
                ControlLayerControl clc = new ControlLayerControl(l.index);
                clc.reColor.Fill = l.border;
                clc.reColor.Stroke = l.border;
                clc.reForeColor.Fill = l.foreground;
                clc.reForeColor.Stroke = l.foreground;
                clc.MainBorder.Background = Brushes.SteelBlue;
                elePanel.Children.Add(clc);
            }
            // Add user layers layers '3 - n'
            for (int i = 3; i < ControlLayerList.ControlLayers.Count; i++)
            {
                ControlLayer l = ControlLayerList.ControlLayers[i];
                ControlLayerControl clc = new ControlLayerControl(l.index);
                clc.reColor.Fill = l.border;
                clc.reColor.Stroke = l.border;
                clc.reColor.MouseDown += ReColor_MouseDown;
                clc.reForeColor.Fill = l.foreground;
                clc.reForeColor.Stroke = l.foreground;
                clc.reForeColor.MouseDown += ReColor_MouseDown;
                clc.MouseDown += Clc_MouseDown;
                elePanel.Children.Add(clc);
            }
        }

        private void ManageUserControlLayers_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Each click flips the row between selected (red) and unselected (dim gray); bRemove_Click
        /// removes only the selected rows.
        /// </summary>
        private void Clc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ControlLayerControl clc = (ControlLayerControl)sender;
            // Umschalten Selected mit einem Klick
            if (clc.selected)
            {
                clc.selected = false;
                clc.MainBorder.Background = Brushes.DimGray;
            }
            else
            {
                clc.selected = true;
                clc.MainBorder.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Applies the picker's colour text to both the fill and the stroke of the remembered
        /// swatch, so the swatch shows one solid colour.
        /// </summary>
        private void ColorPicked(string _args)
        {
            currentRect.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_args));
            currentRect.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_args));
            iDidSomething = true;
        }
        private void ReColor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            currentRect = (Rectangle)sender;
            // ShowDialog blocks until the picker closes, so currentRect still points at this
            // swatch when OnColorPicked fires.
            ColorPicker cp = new ColorPicker(currentRect.Fill.ToString());
            cp.OnColorPicked += ColorPicked;
            cp.ShowDialog();
        }

        private void bAdd_Click(object sender, RoutedEventArgs e)
        {
            // Uses the current row count as the label index, e.g. with rows 0 to 5 present the new
            // row is labelled 6; its colours are the row's own defaults.
            ControlLayerControl clc = new ControlLayerControl(elePanel.Children.Count);
            clc.reColor.MouseDown += ReColor_MouseDown;
            clc.reForeColor.MouseDown += ReColor_MouseDown;
            clc.MouseDown += Clc_MouseDown;
            elePanel.Children.Add(clc);
            iDidSomething = true;

        }

        private void bRemove_Click(object sender, RoutedEventArgs e)
        {
            // Selected rows are gathered first and removed afterwards, because removing from
            // Children while enumerating it would invalidate the enumerator. The remaining rows
            // keep their original index labels.
            List<ControlLayerControl> cll = new();
            foreach (ControlLayerControl clc in elePanel.Children)
            {
                if (clc.selected)
                {
                    cll.Add(clc);
                }
            }
            foreach (ControlLayerControl clc in cll)
            {
                elePanel.Children.Remove(clc);
            }
            iDidSomething = true;
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            profile.UserLayers.Clear();
            // Rows are read by panel position starting at 4, and each saved entry takes that
            // position as its index rather than the row label. Border and foreground are stored as
            // the brushes' ToString text.
            for (int i = 4; i < elePanel.Children.Count; i++)
            {
                ControlLayerXml el = new();
                el.index = i;
                el.border = ((ControlLayerControl)elePanel.Children[i]).reColor.Fill.ToString();
                el.foreground = ((ControlLayerControl)elePanel.Children[i]).reForeColor.Fill.ToString();
                profile.UserLayers.Add(el);
            }
            // Send update to ui
            ControlLayerList.Reset(profile.UserLayers);
            // Clearing the flag lets Close exit without a prompt until the next edit.
            iDidSomething = false;
            new TimedMessageBox("Changes saved!", 2.0) { Owner = this }.ShowDialog();
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            if (iDidSomething)
            {
                if (AaoMessageBox.Show(this, "There are unsaved changes!\nDo you really want to exit?", "Pending changes detected", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            Close();
        }

    }
}
