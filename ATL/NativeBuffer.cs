/*
 * Wraps an opaque native value whose copy and release calls hand raw pointers to Module.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#nullable disable
namespace ATL
{
    /// <summary>
    /// No fields are declared, so Size alone gives the struct its four bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct NativeBuffer
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeBuffer* target, NativeBuffer* source) => Module.NativeBufferCopyFrom(target, source);

        [SpecialName]
        public static unsafe void Release(NativeBuffer* target) => Module.NativeBufferRelease(target);
    }
}
