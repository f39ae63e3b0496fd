using System.Runtime.InteropServices;

namespace std
{
    /// <summary>
    /// std::string: inline text or text pointer at 4, size at 20, capacity at 24.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct basic_string
    {
        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct iterator { }

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct const_iterator { }

        [StructLayout(LayoutKind.Sequential, Size = 1)]
        internal struct allocator_type { }
    }

    /// <summary>
    /// std::vector of EMailTag: first, last and end of storage at 4, 8 and 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct vector
    {
        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct iterator { }

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct const_iterator { }

        [StructLayout(LayoutKind.Sequential, Size = 1)]
        internal struct allocator_type { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _String_val { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Vector_val { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct d { }

    /// <summary>
    /// A 12-byte exception followed by its message string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct logic_error { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Timevec { }

    /// <summary>
    /// Holds its facet pointer as an int.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct locale { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Lockit { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _String_base { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Nonscalar_ptr_iterator_tag { }
}
