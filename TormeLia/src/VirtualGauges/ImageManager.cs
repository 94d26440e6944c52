/*
 * Caches bitmaps in one dictionary per requester category, with registration keys joining the
 * gauge name and image name with '|'. The register methods load or accept a bitmap and write its
 * pixel size back into the caller's XML image element. For HARDWARE_FIP, the bitmap's black pixels
 * become transparent, and the element-based overload can first pad the image onto a square canvas
 * centred on a rotation axis. Lookups return the cached bitmap, decode a base64 image held in a
 * local variable whose name starts with "(L:", or fall back to a shared placeholder picture. It
 * also renders a WPF visual to a bitmap at a chosen DPI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using TormeLia;
using TormeLia.SaitekPanels.XmlConfiguration;
using TormeLia.Properties;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;

namespace TormeLia.VirtualGauges
{
    public class ImageManager
    {
        /// <summary>
        /// WPF measures in units of 1/96 inch, so dividing by this turns visual bounds into pixels
        /// at the requested DPI.
        /// </summary>
        private const double defaultDpi = 96.0;

        // Cache per IMAGE_REQUESTER, keyed by "gaugeName|imageName"
        private Dictionary<IMAGE_REQUESTER, Dictionary<string, Bitmap>> imageCache =
            new Dictionary<IMAGE_REQUESTER, Dictionary<string, Bitmap>>();

        /// <summary>
        /// Both GetImage overloads return this one instance whenever a lookup or decode fails.
        /// </summary>
        private Bitmap missingPic;

        public ImageManager()
        {
            missingPic = new Bitmap(TormeLia.Properties.Resources.missing);
        }

        // ====================================================================
        // Register — by XML Element
        // Loads the file so Width/Height are available immediately.
        // ====================================================================
        public void RegisterImage(IMAGE_REQUESTER assetId, string filename, string gaugeName,
                                  Element imageEle)
        {
            // A missing file returns silently, leaving both the element's size and the cache
            // unchanged.
            if (!File.Exists(filename)) return;

            Bitmap img = null;
            var fi = new FileInfo(filename);
            using (var fs = fi.OpenRead())
                img = new Bitmap(fs);

            // The size is written back even when the key is already cached, so the element always
            // gets the file's dimensions.
            imageEle.Image.Width  = img.Width;
            imageEle.Image.Height = img.Height;

            if (!imageCache.TryGetValue(assetId, out var dict))
            {
                dict = new Dictionary<string, Bitmap>();
                imageCache.Add(assetId, dict);
            }

            string cacheKey = gaugeName + "|" + imageEle.Image.Name;
            // The first registration wins: a later call with the same gauge and image name reads
            // the file but keeps the cached bitmap.
            if (!dict.ContainsKey(cacheKey))
            {
                if (assetId == IMAGE_REQUESTER.HARDWARE_FIP)
                {
                    // The padded canvas puts the axis at its centre. For example, a 100x40 image
                    // with axis (50,20) gives hr=100 and vr=40, so dim=100, hDiff=0 and vDiff=30.
                    // The axis then lands at (50,50).
                    if (imageEle.Rotate != null && imageEle.Image.Axis != null)
                    {
                        int hrAxis = Convert.ToInt32(imageEle.Image.Axis.X);
                        // An axis beyond the image edge is negated, so Math.Abs(width - axis)
                        // becomes width plus axis. With width 100 and X=150, hr=500 and hDiff=100,
                        // which puts the axis at 250, the centre.
                        if (hrAxis > imageEle.Image.Width) hrAxis *= -1;
                        int vrAxis = Convert.ToInt32(imageEle.Image.Axis.Y);
                        if (vrAxis > imageEle.Image.Height) vrAxis *= -1;

                        int hr = Math.Abs(imageEle.Image.Width  - hrAxis) * 2;
                        if (hr < imageEle.Image.Width)  hr = imageEle.Image.Width;
                        int vr = Math.Abs(imageEle.Image.Height - vrAxis) * 2;
                        if (vr < imageEle.Image.Height) vr = imageEle.Image.Height;
                        int dim = hr > vr ? hr : vr;

                        // The 32bpp ARGB canvas leaves the padding transparent. Copying the source
                        // resolution lets DrawImage place the pixels one to one.
                        var rotImg = new Bitmap(dim, dim, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        rotImg.SetResolution(img.HorizontalResolution, img.VerticalResolution);
                        int hDiff = (dim / 2) - Math.Abs(hrAxis);
                        int vDiff = (dim / 2) - Math.Abs(vrAxis);
                        var baseRect = new Rectangle(0, 0, imageEle.Image.Width, imageEle.Image.Height);
                        using (var g = Graphics.FromImage(rotImg))
                        {
                            g.DrawImage(img, hDiff, vDiff, baseRect, GraphicsUnit.Pixel);
                            g.Flush();
                            // Only the padded canvas is cached, not the bitmap loaded from the
                            // file.
                            img = rotImg;
                        }
                    }
                    // Black becomes transparent for every hardware FIP image, rotated or not;
                    // other requesters keep their bitmaps unchanged.
                    img.MakeTransparent(System.Drawing.Color.Black);
                }
                dict.Add(cacheKey, img);
            }
        }

        // ====================================================================
        // Register — by XML Image element (no Rotate context)
        // ====================================================================
        public void RegisterImage(IMAGE_REQUESTER assetId, string filename, string gaugeName,
                                  SaitekPanels.XmlConfiguration.Image imageEle)
        {
            if (!File.Exists(filename)) return;

            Bitmap img = null;
            var fi = new FileInfo(filename);
            using (var fs = fi.OpenRead())
                img = new Bitmap(fs);

            imageEle.Width  = img.Width;
            imageEle.Height = img.Height;

            if (!imageCache.TryGetValue(assetId, out var dict))
            {
                dict = new Dictionary<string, Bitmap>();
                imageCache.Add(assetId, dict);
            }

            string cacheKey = gaugeName + "|" + imageEle.Name;
            if (!dict.ContainsKey(cacheKey))
            {
                if (assetId == IMAGE_REQUESTER.HARDWARE_FIP)
                    img.MakeTransparent(System.Drawing.Color.Black);
                dict.Add(cacheKey, img);
            }
        }

        // ====================================================================
        // Register — pre-loaded bitmap
        // ====================================================================
        public void RegisterImage(IMAGE_REQUESTER assetId, Bitmap img, string gaugeName,
                                  SaitekPanels.XmlConfiguration.Image imageEle)
        {
            imageEle.Width  = img.Width;
            imageEle.Height = img.Height;

            if (!imageCache.TryGetValue(assetId, out var dict))
            {
                dict = new Dictionary<string, Bitmap>();
                imageCache.Add(assetId, dict);
            }

            // The caller's bitmap is changed in place, even when the key already exists. Unlike
            // the file overloads, an existing entry is then replaced.
            if (assetId == IMAGE_REQUESTER.HARDWARE_FIP)
                img.MakeTransparent(System.Drawing.Color.Black);

            string cacheKey = gaugeName + "|" + imageEle.Name;
            if (!dict.ContainsKey(cacheKey))
                dict.Add(cacheKey, img);
            else
                dict[cacheKey] = img;
        }

        // ====================================================================
        // SetImage — swap the active bitmap at runtime
        // ====================================================================
        public void SetImage(IMAGE_REQUESTER assetId, string gaugeName, string imgName, Bitmap newImg)
        {
            // Only keys that are already registered are replaced; an unknown name is ignored, and
            // any exception is swallowed.
            try
            {
                if (!imageCache.TryGetValue(assetId, out var dict))
                {
                    dict = new Dictionary<string, Bitmap>();
                    imageCache.Add(assetId, dict);
                }
                string cacheKey = gaugeName + "|" + imgName;
                if (dict.ContainsKey(cacheKey))
                    dict[cacheKey] = newImg;
            }
            catch { }
        }

        // ====================================================================
        // GetImage — lookup by composite key gaugeName + "|" + imgName
        // ====================================================================
        public Bitmap GetImage(IMAGE_REQUESTER assetId, string gaugeName, string imgName)
        {
            try
            {
                // Image supplied as base64 string in an L-Var
                if (imgName.StartsWith("(L:") &&
                    SimVarCache.LocalVariables.TryGetValue(imgName, out LVarValue lv))
                {
                    if (!string.IsNullOrEmpty(lv.strVal))
                    {
                        try
                        {
                            byte[] bytes = Convert.FromBase64String(lv.strVal);
                            using (var ms = new MemoryStream(bytes, 0, bytes.Length))
                            using (var src = System.Drawing.Image.FromStream(ms, true))
                                return new Bitmap(src);
                        }
                        catch { }
                    }
                    return missingPic;
                }

                // A lookup for an unknown requester creates an empty dictionary for it as a side
                // effect.
                if (!imageCache.TryGetValue(assetId, out var dict))
                {
                    dict = new Dictionary<string, Bitmap>();
                    imageCache.Add(assetId, dict);
                }

                string cacheKey = gaugeName + "|" + imgName;
                // The cached instance itself is returned, so changes to it show up for every later
                // caller.
                if (dict.TryGetValue(cacheKey, out Bitmap bmp))
                    return bmp;
            }
            catch { /* fall through */ }

            return missingPic;
        }

        // ====================================================================
        // GetImage — resizing overload
        // ====================================================================
        public Bitmap GetImage(IMAGE_REQUESTER assetId, string name, int width, int height)
        {
            try
            {
                if (name.StartsWith("(L:") && SimVarCache.LocalVariables.TryGetValue(name, out LVarValue lv))
                {
                    // This branch checks only for null and has no inner try. An empty or invalid
                    // value fails in decoding, and the outer catch returns the placeholder. The
                    // L-var image is returned at its own size, not at the requested width and
                    // height.
                    if (lv.strVal != null)
                    {
                        byte[] bytes = Convert.FromBase64String(lv.strVal);
                        using (var ms = new MemoryStream(bytes, 0, bytes.Length))
                        using (var src = System.Drawing.Image.FromStream(ms, true))
                            return new Bitmap(src);
                    }
                    return missingPic;
                }

                if (!imageCache.TryGetValue(assetId, out var dict))
                {
                    dict = new Dictionary<string, Bitmap>();
                    imageCache.Add(assetId, dict);
                }

                // The key appends the digits directly, e.g. "dial" at 64x32 becomes "dial6432".
                string resizedKey = name + width + height;
                if (dict.TryGetValue(resizedKey, out Bitmap bmp))
                    return bmp;

                // The source is looked up by name exactly as given, so it must match a stored key
                // such as "gauge|image". The resized copy is cached so later calls at the same
                // size reuse it.
                if (dict.TryGetValue(name, out Bitmap orig))
                {
                    orig = ResizeImage(orig, width, height);
                    dict.Add(resizedKey, orig);
                    return orig;
                }
            }
            catch { }

            return missingPic;
        }

        // ====================================================================
        // ResizeImage — static helper
        // ====================================================================
        public static Bitmap ResizeImage(Bitmap bmp, int width, int height)
        {
            // The result is stretched to exactly width by height, with no regard for aspect ratio,
            // and the source is left untouched.
            var result = new Bitmap(width, height);
            using (var g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawImage(bmp, 0, 0, width, height);
            }
            return result;
        }

        // ====================================================================
        // ClearImages — remove all cached bitmaps for a given requester
        // ====================================================================
        public void ClearImages(IMAGE_REQUESTER assetId)
        {
            // This drops the requester's whole dictionary without disposing its bitmaps; the next
            // call for that requester starts with an empty one.
            if (imageCache.ContainsKey(assetId))
                imageCache.Remove(assetId);
        }

        // ====================================================================
        // GetRenderTargetBitmapFromControl — WPF Visual → BitmapSource
        // ====================================================================
        public BitmapSource GetRenderTargetBitmapFromControl(Visual targetControl, double dpi = defaultDpi)
        {
            if (targetControl == null) return null;

            // Bounds are in device-independent units, e.g. 200x100 at dpi 192 becomes a 400x200
            // pixel bitmap.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(targetControl);
            var rtb = new RenderTargetBitmap(
                (int)(bounds.Width  * dpi / defaultDpi),
                (int)(bounds.Height * dpi / defaultDpi),
                dpi, dpi, PixelFormats.Pbgra32);

            var dv  = new DrawingVisual();
            using (DrawingContext ctx = dv.RenderOpen())
            {
                // Drawing through a VisualBrush into a rectangle at the origin maps the visual's
                // content bounds to the bitmap's top-left corner, wherever the control sits in its
                // parent.
                var vb = new VisualBrush(targetControl);
                ctx.DrawRectangle(vb, null, new Rect(new System.Windows.Point(), bounds.Size));
            }
            rtb.Render(dv);
            return rtb;
        }
    }
}
