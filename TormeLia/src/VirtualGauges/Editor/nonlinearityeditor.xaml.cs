/*
 * Edits a nonlinearity table as one NonLinItemControl per entry. The constructor builds the
 * controls from the items of the given ListBox and does not modify the ListBox. Buttons add an
 * entry at the top, remove the selected entries, or sort the panel. Apply parses every control, in
 * sorted order, into a new Nonlinearity, passes it to OnApplyChanges and closes.
 */
using TormeLia.SaitekPanels.XmlConfiguration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia.VirtualGauges.Editor
{
    public partial class NonLinearityEditor : Window
    {
        public delegate void ApplyChanges(Nonlinearity _args);
        public event ApplyChanges OnApplyChanges;

        public NonLinearityEditor(ListBox nonLin)
        {
            InitializeComponent();

            // Each ListBox item becomes a control in the same order.
            Nonlinearity linearity = new Nonlinearity();
            linearity.items = new List<NonLinearityItem>();
            foreach(NonLinearityItem item in nonLin.Items)
            {
                linearity.items.Add(item);
            }

            foreach (NonLinearityItem item in linearity.items)
            {
                elePanel.Children.Add(new NonLinItemControl(item));
            }
        }

        private void bAddElement_Click(object sender, RoutedEventArgs e)
        {
            NonLinItemControl item = new NonLinItemControl(new NonLinearityItem());
            // New entries appear at the top of the panel.
            elePanel.Children.Insert(0, item);
        }

        private void bRemoveElement_Click(object sender, RoutedEventArgs e)
        {
            // Selected controls are collected first and removed afterwards. Removing while
            // indexing would shift the panel and skip the next control. The cast expects every
            // child to be a NonLinItemControl.
            List<UIElement> removable = new List<UIElement>();
            for (int i = 0; i < elePanel.Children.Count; i++)
            {
                NonLinItemControl cur = (NonLinItemControl)elePanel.Children[i];
                if (cur.selected)
                {
                    removable.Add(cur);
                }
            }
            foreach (UIElement el in removable)
            {
                elePanel.Children.Remove(el);
            }
        }
        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Nonlinearity list = new Nonlinearity();
                list.items = new List<NonLinearityItem>();

                List<NonLinItemControl> itemList = new List<NonLinItemControl>();
                foreach (NonLinItemControl item in elePanel.Children)
                {
                    itemList.Add(item);
                }
                // The order comes from NonLinItemControl's own comparison. bSort_Click uses the
                // same order.
                itemList.Sort();
                foreach (NonLinItemControl item in itemList)
                {
                    NonLinearityItem linearityItem = new NonLinearityItem();
                    // Invariant culture means "1.5" is read with a decimal point on any system
                    // locale.
                    linearityItem.Value = double.Parse(item.tbValue.Text, System.Globalization.CultureInfo.InvariantCulture);

                    // XY mode stores X and Y. Degree mode parses the text only to reject bad
                    // input, then stores the raw text in _degreesUp.
                    if (item.rbXY.IsChecked.Value)
                    {
                        linearityItem.X = double.Parse(item.nudXPos.Text, System.Globalization.CultureInfo.InvariantCulture);
                        linearityItem.Y = double.Parse(item.nudYPos.Text, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        double d = double.Parse(item.nudDegrees.Text, System.Globalization.CultureInfo.InvariantCulture);
                        linearityItem._degreesUp = item.nudDegrees.Text;
                    }
                    list.items.Add(linearityItem);
                }

                if (OnApplyChanges != null)
                    OnApplyChanges.Invoke(list);
                // Reached only if every control parsed. Any bad number jumps to the empty catch,
                // so no event is raised and the window stays open.
                Close();
            }
            catch { }
        }

        private void bSort_Click(object sender, RoutedEventArgs e)
        {
            List<NonLinItemControl> itemList = new List<NonLinItemControl>();
            foreach (NonLinItemControl item in elePanel.Children)
            {
                itemList.Add(item);
            }

            itemList.Sort();
            // Rebuilds the panel from the sorted list, so the on-screen order matches what Apply
            // will save.
            elePanel.Children.Clear();
            foreach(NonLinItemControl item in itemList)
            {
                elePanel.Children.Add(item);
            }
        }
    }
}
