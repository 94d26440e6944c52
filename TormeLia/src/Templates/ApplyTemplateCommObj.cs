using System;

namespace TormeLia.Templates
{
    /// <summary>
    /// What ApplyTemplate hands to its OnApplyAcTemplate handler: the chosen template and whether
    /// it replaces the configuration (overwrite) or is merged into it.
    /// </summary>
    public class ApplyTemplateCommObj
    {
        public String templateName;
        public bool overwrite;

        public ApplyTemplateCommObj()
        {
        }

        public ApplyTemplateCommObj(String templateName, bool overwrite)
        {
            this.templateName = templateName;
            this.overwrite = overwrite;
        }
    }
}
