/*
 * Tests two bitmaps for identical pixel data by locking both as 32-bit ARGB and comparing the raw
 * buffers with the C runtime memcmp through P/Invoke. Reference equality, a null on one side and a
 * size mismatch are decided before any locking.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace TormeLia.Helpers
{
    public class BitmapComparer
    {
        [DllImport("msvcrt.dll")]
        static extern int memcmp(IntPtr b1, IntPtr b2, long count);

        /// <summary>
        /// Vergleicht 2 Bilder miteinander, ob sie identisch sind.
        /// </summary>
        public static bool CompareMemCmp(Bitmap b1, Bitmap b2)
        {
            if ((object)b1 == (object)b2)
            {
                return true;
            }

            if ((b1 == null) != (b2 == null))
            {
                return false;
            }

            if (b1.Size != b2.Size)
            {
                return false;
            }

            BitmapData bd1 = b1.LockBits(new Rectangle(new Point(0, 0), b1.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData bd2 = b2.LockBits(new Rectangle(new Point(0, 0), b2.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            try
            {
                IntPtr bd1scan0 = bd1.Scan0;
                IntPtr bd2scan0 = bd2.Scan0;
                // Byte count is one bitmap's stride times its height. For example, 100×50 at 4
                // bytes per pixel gives a stride of 400 and 20000 bytes; equal sizes and the
                // forced format make both buffers that long.
                int stride = bd1.Stride * b1.Height;

                return memcmp(bd1scan0, bd2scan0, stride) == 0;
            }
            finally
            {
                b1.UnlockBits(bd1);
                b2.UnlockBits(bd2);
            }
        }
    }
}
