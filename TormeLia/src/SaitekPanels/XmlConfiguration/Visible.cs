/*
 * Visibility rule whose element text is an RPN expression. Value, actualValue and variablesInRPN
 * exist only at runtime, and Clone copies only the RPN text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Visible")]
    public class Visible
    {
        [XmlText]
        public String RPN;

        [XmlIgnore]
        public Value Value;
        [XmlIgnore]
        public Double actualValue;
        [XmlIgnore]
        public List<String> variablesInRPN = null;

        public Visible Clone()
        {
            return new Visible()
            {
                RPN = RPN
            };
        }
    }
}
