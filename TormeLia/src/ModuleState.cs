namespace TormeLia
{
    /// <summary>
    /// A wrapper class for the module enable/disable state.
    /// </summary>
    public class ModuleState
    {
        /// <summary>
        /// State values the modules report: 0 running, 1 interrupted, 2 unstable.
        /// </summary>
        public const int GREEN = 0;
        public const int YELLOW = 1;
        public const int RED = 2;

        /// <summary>
        /// The module.
        /// </summary>
        public AAO_MODULES module;
        /// <summary>
        /// The state.
        /// </summary>
        /// <para>Typically 1 for on, 0 for off.</para>
        public int state;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleState"/> class.
        /// </summary>
        /// <param name="mod">The module.</param>
        /// <param name="stat">The state.</param>
        public ModuleState(AAO_MODULES mod, int stat)
        {
            // No range check is made on the state, so any integer is stored as given.
            module = mod;
            state = stat;
        }
    }
}
