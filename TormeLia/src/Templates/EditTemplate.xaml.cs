/*
 * Shows the ids of every template in the profile, sorted. On Edit it fetches the selected template
 * again by id and opens the TemplateEditor modally over this window. The list itself stays open,
 * so several templates can be edited in turn.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace TormeLia.Templates
{
    /// <summary>
    /// Lists the templates and opens the TemplateEditor on the chosen one.
    /// </summary>
    public partial class EditTemplate : Window
    {
        public EditTemplate()
        {
            InitializeComponent();
            List<string> names = new List<string>();
            foreach (AircraftConfiguration templ in Definitions.Instance.configDb.templates)
            {
                names.Add(templ.aircraftId);
            }
            names.Sort();
            foreach (string name in names)
            {
                lbTemplates.Items.Add(name);
            }
        }

        private void BEdit_Click(object sender, RoutedEventArgs e)
        {
            if (lbTemplates.SelectedItem == null)
            {
                return;
            }
            // The list holds only ids, so the template object is looked up by id. A null result,
            // meaning no template has that id any more, simply does nothing.
            AircraftConfiguration templ = Definitions.Instance.GetTemplate((string)lbTemplates.SelectedItem);
            if (templ != null)
            {
                TemplateEditor editor = new TemplateEditor(templ);
                editor.Owner = this;
                // ShowDialog blocks here until the editor is closed.
                editor.ShowDialog();
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
