using System.Runtime.InteropServices;

namespace MapiEmail
{
    /// <summary>
    /// Native loader: library handle at 40, cached MAPI and WAB load results at 44 and 48, last
    /// mode asked for at 320.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 324)]
    internal struct UMMapiLoader { }

    /// <summary>
    /// Native form of a MAPIContact: its eleven strings, in its order, as std.basic_string from
    /// offset 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 928)]
    internal struct EMailTag { }
}
