/*
 * Describes a keyboard key by its virtual-key code, its make and break scan codes and an extended
 * flag, all copied from KeyArgs. Equality compares only the virtual-key code.
 */
using TormeLia.Helpers;
using System;

namespace TormeLia
{
    public class VirtualKey:IEquatable<VirtualKey> {
        public uint vkCode;
        public uint makeCode;
        public uint breakCode;
        public bool extendedKey;
        public VirtualKey() { }

        public VirtualKey(KeyArgs args) {
            this.vkCode = args.key;
            this.makeCode = args.makeCode;
            this.breakCode = args.breakCode;
            // Bit 0 of the flags marks an extended key; other bits are ignored.
            if((Convert.ToInt32(args.flags) & 1)==1) {
                this.extendedKey=true;
            }
        }

        public bool Equals(VirtualKey other) {
            return this.vkCode== other.vkCode;
        }
    }
}
