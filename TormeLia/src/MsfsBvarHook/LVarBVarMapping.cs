using System;

namespace TormeLia.MsfsBvarHook
{
    /// <summary>
    /// One LVar to BVar mapping of a BVar mapping profile: the simulator-side behaviour code
    /// copies the LVar into the BVar when AAO triggers an input action, and (init/sync) copies
    /// the BVar back into the LVar.
    /// </summary>
    public class LVarBVarMapping : IEquatable<LVarBVarMapping>
    {
        public String LVarGetVariable;
        public String BVarGetVariable;
        public String BVarSetVariable;
        public bool initializeVar;
        public bool synchronizeVar;

        /// <summary>
        /// RPN that writes the LVar value into the BVar, e.g. "(L:X, Number) (>B:Y_Set)".
        /// </summary>
        public String ToScript()
        {
            return LVarGetVariable + " " + BVarSetVariable;
        }

        /// <summary>
        /// RPN that writes the BVar value into the LVar, e.g. "(B:Y) (>L:X, Number)".
        /// </summary>
        public String ToInit()
        {
            return BVarGetVariable + " (>" + LVarGetVariable.Substring(1);
        }

        public bool Equals(LVarBVarMapping other)
        {
            return other != null && LVarGetVariable == other.LVarGetVariable && BVarGetVariable == other.BVarGetVariable && BVarSetVariable == other.BVarSetVariable;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LVarBVarMapping);
        }

        public override int GetHashCode()
        {
            return (LVarGetVariable + "|" + BVarGetVariable + "|" + BVarSetVariable).GetHashCode();
        }

        public override string ToString()
        {
            return LVarGetVariable + " -> " + BVarSetVariable + (initializeVar ? " (init)" : "") + (synchronizeVar ? " (sync)" : "");
        }
    }
}
