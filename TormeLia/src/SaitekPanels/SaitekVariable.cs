/*
 * Pairs a Saitek display slot with the variable name or RPN text shown on it. A null lVar means
 * the slot is unassigned.
 */
namespace TormeLia.SaitekPanels
{
    public class SaitekVariable
    {
        public SAITEK_VARIABLES varId;
        public string lVar = null;

        public SaitekVariable()
        {

        }

        public SaitekVariable(SAITEK_VARIABLES varId)
        {
            this.varId = varId;
        }

        public SaitekVariable Clone()
        {
            // The copy turns a null lVar into an empty string.
            return new SaitekVariable(this.varId) {lVar=this.lVar ?? ""};
        }

        public override string ToString()
        {
            return varId.ToString() + " -> " + (lVar != null ? lVar : "");
        }
    }
}
