using System.Collections.Generic;

namespace TormeLia
{
    /// <summary>
    /// Collection of user defined scripts.
    /// </summary>
    public class UserScripts
    {
        /// <summary>
        /// Gets or sets the script version.
        /// </summary>
        /// <value>
        /// The script version.
        /// </value>
        public string scriptVersion { get; set; }

        /// <summary>
        /// Gets or sets the global scripts.
        /// </summary>
        /// <value>
        /// The global scripts.
        /// </value>
        public List<Scripting.AutoScript> globalScripts { get; set; }

        /// <summary>
        /// Gets or sets the user scripts.
        /// </summary>
        /// <value>
        /// The user scripts.
        /// </value>
        public List<Scripting.Script> userScripts { get; set; }

        /// <summary>
        /// Gets or sets the user script groups.
        /// </summary>
        /// <value>
        /// The user script groups.
        /// </value>
        public List<string> userScriptGroups { get; set; }
    }
}
