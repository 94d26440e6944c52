/*
 * Four int status fields, sequential with 1-byte packing, giving a 16-byte block for native
 * interop.
 */
using System.Runtime.InteropServices;

namespace DirectOutputCSharpWrapper
{
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct SRequestStatus
    {
        public int headerError;
        public int headerInfo;
        public int requestError;
        public int requestInfo;
    }
}
