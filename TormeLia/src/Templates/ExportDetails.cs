using System;

namespace TormeLia.Templates
{
    /// <summary>
    /// The item picker of MergeSelector used for an export: the user unchecks what stays out of
    /// the exported file, and OnActionChosen hands over the trimmed copy, under the template's
    /// own id.
    /// </summary>
    public class ExportDetails : MergeSelector
    {
        public event TemplateActionDelegate OnActionChosen;

        public ExportDetails(AircraftConfiguration template) : base(template)
        {
            Title = "Export template <" + template.aircraftId + ">";
            bMerge.Content = "Export";
            OnActionsChosen += (ttm) =>
            {
                ttm.aircraftId = template.aircraftId;
                OnActionChosen?.Invoke(ttm);
            };
        }
    }
}
