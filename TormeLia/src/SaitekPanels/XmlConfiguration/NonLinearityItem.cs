/*
 * One point of a nonlinearity table: an input Value mapped either to X and Y or to an angle. The
 * angle attribute is accepted in two spellings, 'degrees' and 'Degrees', and each is kept as text.
 * IsDegrees tells which mapping applies, and the degrees property turns the text into a number.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Item")]
    public class NonLinearityItem
    {
        [XmlAttribute("Value")]
        public double Value;

        [XmlAttribute("X")]
        public double X;

        [XmlAttribute("Y")]
        public double Y;

        [XmlAttribute("degrees")]
        public String _degrees;

        [XmlAttribute("Degrees")]
        public String _degreesUp;


        [XmlIgnore]
        public bool IsDegrees
        {
            get
            {
                return _degrees != null || _degreesUp != null;
            }
        }

        [XmlIgnore]
        public double degrees
        {
            get
            {
                // The lowercase attribute wins; if it is missing or not a number, the capitalised
                // one is tried, and failing both the result is 0. Example: degrees='x' with
                // Degrees='90' gives 90.
                if (_degrees != null)
                {
                    try
                    {
                        return Double.Parse(_degrees, CultureInfo.InvariantCulture);
                    }
                    catch { };
                }
                if (_degreesUp != null)
                {
                    try
                    {
                        return Double.Parse(_degreesUp, CultureInfo.InvariantCulture);
                    }
                    catch { };
                }
                return 0.0f;
            }
        }

        public NonLinearityItem Clone()
        {
            return new NonLinearityItem()
            {
                Value = Value,
                X = X,
                Y = Y,
                _degrees = _degrees,
                _degreesUp = _degreesUp
            };
        }

        public override string ToString()
        {
            // Value is formatted with the invariant culture but degrees, X and Y with the current
            // culture, so the decimal separator can differ within one string.
            String k = "Value: " + Value.ToString(CultureInfo.InvariantCulture) + " -> ";
            if (_degrees != null || _degreesUp != null)
            {
                k += "Degrees: " + degrees.ToString();
            }
            else
            {
                k += "X: " + X.ToString() + ", Y: " + Y.ToString();
            }

            return k;
        }
    }
}
