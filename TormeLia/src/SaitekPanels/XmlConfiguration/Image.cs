/*
 * Image reference read from XML by name, with an optional PointsTo, a 'width,height' size string,
 * an axis and a nonlinearity table. Width and Height parse that string on first read and cache the
 * result, with -1 marking a value not yet parsed. Both can also be set directly. currimg and
 * sizechanged exist only at runtime.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Image")]
    public class Image
    {
        [XmlAttribute("Name")]
        public String Name;

        [XmlAttribute("PointsTo")]
        public String PointsTo = null;

        [XmlAttribute("ImageSizes")]
        public String ImageSizes = null;

        [XmlElement(ElementName = "Axis")]
        public Axis Axis;

        [XmlElement(ElementName = "Nonlinearity")]
        public Nonlinearity nonLinearity;

        private int _width = -1;

        private int _height = -1;

        [XmlIgnore]
        public int Width
        {
            get
            {
                // Example: ImageSizes '64,32' gives Width 64 and Height 32, while null or a string
                // without a comma gives 0. The value is fixed after the first read, so a later
                // change to ImageSizes shows only after Width is set to a negative number.
                if (_width < 0)
                {
                    // Set before parsing, so if int.Parse throws on text such as 'a,32', the next
                    // read returns 0 instead of parsing again.
                    _width = 0;
                    if (ImageSizes != null)
                    {
                        if (ImageSizes.Contains(","))
                        {
                            string[] wh = ImageSizes.Split(new char[] { ',' });
                            _width = int.Parse(wh[0]);
                        }
                    }
                }
                return _width;
            }
            set
            {
                _width = value;
            }
        }


        [XmlIgnore]
        public int Height
        {
            get
            {
                if (_height < 0)
                {
                    _height = 0;
                    if (ImageSizes != null)
                    {
                        if (ImageSizes.Contains(","))
                        {
                            string[] wh = ImageSizes.Split(new char[] { ',' });
                            _height = int.Parse(wh[1]);
                        }
                    }
                }
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        [XmlIgnore]
        public Bitmap currimg;

        [XmlIgnore]
        public bool sizechanged = false;

        /// <summary>
        /// The cached sizes, currimg and sizechanged are not copied. The clone therefore re-derives
        /// Width and Height from ImageSizes and loses any value that was set directly.
        /// </summary>
        public Image Clone()
        {
            return new Image()
            {
                Name = Name,
                PointsTo = PointsTo,
                ImageSizes = ImageSizes,
                Axis = this.Axis != null ? this.Axis.Clone() : null,
                nonLinearity = nonLinearity != null ? nonLinearity.Clone() : null
            };
        }
    }
}
