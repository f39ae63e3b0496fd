using System;
using System.Runtime.InteropServices;
using System.Text;

internal static unsafe class Native
{
    /// <summary>
    /// A 0-terminated copy of text in memory from Module.@new, which the module's ints can hold.
    /// </summary>
    public static sbyte* Text(string text)
    {
        var bytes = Encoding.ASCII.GetBytes(text + "\0");
        var native = Module.@new((uint)bytes.Length);
        Marshal.Copy(bytes, 0, (IntPtr)native, bytes.Length);
        return (sbyte*)native;
    }
}
