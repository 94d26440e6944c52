/*
 * Produces a copy of a bitmap with one colour swapped for another, in two ways. ChangeColorMap
 * draws the source through a GDI+ colour remap table, while ReplaceColor reads and writes every
 * pixel. Both return a new bitmap of the source's size and leave the source unchanged.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace TormeLia.Helpers
{
    public static class BitmapExtensions
    {
        public static Bitmap ChangeColorMap(Bitmap source, Color toReplace, Color replacement)
        {
            Bitmap newImage = new Bitmap(source.Width, source.Height);

            ImageAttributes imageAttributes = new ImageAttributes();
            // A single remap entry: source pixels equal to toReplace are drawn as replacement, and
            // all others are drawn unchanged at full size.
            imageAttributes.SetRemapTable(new[]
            {
                new ColorMap {OldColor = toReplace, NewColor = replacement}
            }, ColorAdjustType.Bitmap);

            using (Graphics g = Graphics.FromImage(newImage))
            {
                g.DrawImage(source, new Rectangle(Point.Empty, source.Size), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, imageAttributes);
            }

            return newImage;
        }

        /// <summary>
        /// Copies pixel by pixel with GetPixel and SetPixel, which is slow on large images. Pixels
        /// are compared by ARGB value only.
        /// </summary>
        public static Bitmap ReplaceColor(Bitmap source, Color toReplace, Color replacement)
        {
            Bitmap newImage = new Bitmap(source.Width, source.Height);
            for (int x = 0; x < source.Width; x++)
            {
                for (int y = 0; y < source.Height; y++)
                {
                    Color pixel = source.GetPixel(x, y);
                    // Because the comparison uses ToArgb, a named colour and an unnamed one with
                    // the same channels match, e.g. Color.Red and Color.FromArgb(255, 255, 0, 0).
                    if (pixel.ToArgb() == toReplace.ToArgb())
                    {
                        newImage.SetPixel(x, y, replacement);
                    }
                    else
                    {
                        newImage.SetPixel(x, y, pixel);
                    }
                }
            }
            return newImage;
        }
    }
}
