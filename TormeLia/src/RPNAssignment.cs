/*
 * Carries one assignment: a target id with a single number, a list of numbers or a string, or a
 * bare command flagged by isAaoCommand.
 */
using System.Collections.Generic;

namespace TormeLia
{
    public class RPNAssignment
    {
        public string varEvtId;
        public double value;
        public List<double> multivalue;
        public string strValue;
        public bool isAaoCommand = false;

        public RPNAssignment(string varEvtId, double value)
        {
            this.varEvtId = varEvtId;
            this.value = value;
            this.strValue = null;
        }

        /// <summary>
        /// value stays at 0 here, and only this constructor fills multivalue.
        /// </summary>
        public RPNAssignment(string varEvtId, List<double> values)
        {
            this.varEvtId = varEvtId;
            this.strValue = null;
            this.multivalue = values;
        }

        /// <summary>
        /// value stays 0 and multivalue stays null, so strValue being non-null is what sets this
        /// form apart.
        /// </summary>
        public RPNAssignment(string varEvtId, string value)
        {
            this.varEvtId = varEvtId;
            this.strValue = value;
        }

        /// <summary>
        /// Only this constructor sets isAaoCommand; the command text is stored in varEvtId and
        /// every value field keeps its default.
        /// </summary>
        public RPNAssignment(string command)
        {
            this.varEvtId = command;
            isAaoCommand = true;
        }
    }
}
