/*
 * Declares fieldless structs whose only property is their byte size, so code can form pointers to
 * them and take their sizeof without reading any of their contents as fields.
 */
using System.Runtime.InteropServices;

// Windows, MAPI and C++ runtime types that the module's natives take; only passed by pointer.

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HINSTANCE__ { }

/// <summary>
/// HKEY__, like HINSTANCE__ and the four interface types below it, is 4 bytes wide, the same width
/// as the pointers the module keeps in ints.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HKEY__ { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IMAPISession { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IMAPITable { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IMAPIProp { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IMAPIFormMgr { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _SRowSet { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _SPropValue { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _SPropTagArray { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _SRestriction { }

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct _SSortOrderSet { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _s__ThrowInfo { }

/// <summary>
/// This is 12 bytes, the size that std.logic_error places before its message string.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct exception { }
