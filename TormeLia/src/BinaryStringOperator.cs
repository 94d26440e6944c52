/*
 * Converts between hex strings and byte arrays, and applies bitwise operations to byte arrays in
 * place, with index 0 as the most significant byte. And, Or and XOr line the two arrays up at
 * their last byte and stop when the shorter one runs out. Leading bytes of a longer first array
 * therefore stay as they were. The shifts move one bit per pass and carry bits across byte
 * boundaries.
 */
namespace TormeLia
{
    public class BinaryStringOperator
    {
        public static byte[] StringToByteArrayFastest(string farHex)
        {
            string hex = farHex;
            // An odd-length string gets a leading "0" so that every pair of characters forms one
            // byte. For example, "ABC" becomes "0ABC", which gives {0x0A, 0xBC}.
            if (hex.Length % 2 > 0)
            {
                hex = "0" + farHex;
            }
            byte[] arr = new byte[hex.Length >> 1];
            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                // Character 2i gives the high nibble and character 2i+1 the low nibble.
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }
            return arr;
        }

        public static string ByteArrayToString(byte[] ba)
        {
            // BitConverter produces "0A-BC"; removing the dashes leaves uppercase "0ABC".
            return System.BitConverter.ToString(ba).Replace("-", "");
        }

        public static int GetHexVal(char hex)
        {
            int val = (int)hex;
            // Digits (codes 48-57) lose 48, giving 0-9. 'A'-'F' (65-70) lose 55 and 'a'-'f'
            // (97-102) lose 87, both giving 10-15. Any other character goes through the same
            // arithmetic without a check.
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }

        public static void And(ref byte[] abytes, byte[] bbytes)
        {
            int x = abytes.Length - 1;
            int y = bbytes.Length - 1;
            while (x >= 0 && y >= 0)
            {
                // The target index is evaluated before x-- on the right runs, so the result lands
                // on the byte that was read. With a 3-byte a and a 1-byte b, only a[2] changes.
                abytes[x] = (byte)(abytes[x--] & bbytes[y--]);
            }

        }

        public static void Or(ref byte[] abytes, byte[] bbytes)
        {
            int x = abytes.Length - 1;
            int y = bbytes.Length - 1;
            while (x >= 0 && y >= 0)
            {
                abytes[x] = (byte)(abytes[x--] | bbytes[y--]);
            }

        }

        public static void XOr(ref byte[] abytes, byte[] bbytes)
        {
            int x = abytes.Length - 1;
            int y = bbytes.Length - 1;
            while (x >= 0 && y >= 0)
            {
                abytes[x] = (byte)(abytes[x--] ^ bbytes[y--]);
            }

        }

        public static void Not(ref  byte[] abytes)
        {
            int x = abytes.Length - 1;
            while (x >= 0)
            {
                abytes[x] = (byte)(~(abytes[x--]));
            }
        }

        public static  void ShiftLeft(ref byte[] bytes, int by)
        {
            for (int count = 0; count < by; count++)
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Walking upward means byte i-1 has already been shifted, so OR-ing 0x01 fills
                    // its freshly vacated low bit with byte i's old top bit. For example, {0x00,
                    // 0x80} shifted by 1 gives {0x01, 0x00}. Bits leaving byte 0 are lost.
                    bool bitAfterwards = (bytes[i] & 0x80) > 0;
                    if (i > 0)
                    {
                        if (bitAfterwards)
                            bytes[i - 1] = (byte)(bytes[i - 1] | 0x01);
                    }
                    bytes[i] = (byte)(bytes[i] << 1);
                }
        }

        public static void ShiftRight(ref byte[] bytes, int by)
        {
            var last = bytes.Length - 1;
            for (int count = 0; count < by; count++)
                for (int i = last; i >= 0; i--)
                {
                    // Mirror of ShiftLeft: walking downward means byte i+1 is already shifted, so
                    // its vacated top bit receives byte i's low bit. Bits leaving the last byte
                    // are lost.
                    bool bitInFrontOf = (bytes[i] & 0x01) > 0;
                    if (i < last)
                    {
                        if (bitInFrontOf)
                            bytes[i + 1] = (byte)(bytes[i + 1] | 0x80);
                    }
                    bytes[i] = (byte)(bytes[i] >> 1);
                }
        }
    }
}
