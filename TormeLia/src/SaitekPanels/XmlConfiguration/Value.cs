/*
 * Value element whose text is an RPN expression, with optional Minimum and Maximum attributes kept
 * as text. Validate maps a number into those bounds. actualValue and variablesInRPN exist only at
 * runtime and are not cloned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Value")]
    public class Value
    {
        [XmlAttribute("Minimum")]
        public String _minimum;

        [XmlAttribute("Maximum")]
        public String _maximum;

        [XmlText]
        public String RPN;

        [XmlIgnore]
        public Double actualValue;
        [XmlIgnore]
        public List<String> variablesInRPN = null;

        public double Validate(double value)
        {
            if (Double.IsNaN(value))
            {
                return 0;
            }
            // Maximum is checked before Minimum, and a bound that fails to parse is ignored.
            // Example: with Minimum '0' and Maximum '100', 150 becomes 100 and -5 becomes 0. NaN
            // returns 0 even when 0 lies outside the bounds.
            if (_maximum != null)
            {
                try
                {
                    double max = Double.Parse(_maximum, CultureInfo.InvariantCulture);
                    if (value > max)
                    {
                        return max;
                    }
                }
                catch { };
            }
            // If Minimum exceeds Maximum, a value above Maximum returns Maximum without reaching
            // this check. Example: with Minimum '10' and Maximum '5', 7 gives 5.
            if (_minimum != null)
            {
                try
                {
                    double min = Double.Parse(_minimum, CultureInfo.InvariantCulture);
                    if (value < min)
                    {
                        return min;
                    }
                }
                catch { };
            }
            return value;
        }

        internal Value Clone()
        {
            return new Value()
            {
                _minimum = _minimum,
                _maximum = _maximum,
                RPN = RPN
            };
        }
    }
}
