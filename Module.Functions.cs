/*
 * Hand-written versions of C++ runtime pieces for a 32-bit native layout: a small-buffer string, a
 * vector of EMailTag elements, a reference-counted locale facet, a move-only timer word, and a
 * loader that finds a MAPI or WAB library through the registry and caches whether loading worked.
 * Every object is reached through raw byte offsets, and every stored pointer is a 32-bit int, so
 * the offsets below hold only for that layout. The string helpers share one rule: capacity at +24,
 * size at +20, and at +4 either the inline 16-byte text (capacity 15) or a heap pointer (capacity
 * 16 or more). The vector helpers keep first, last and end-of-storage pointers at +4, +8 and +12.
 * They build elements through ConstructTag and tear them down through TagDestruct, which in turn
 * run the string helpers on each of an EMailTag's eleven strings.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module
{
    #region C++ GLOBAL FUNCTIONS

    public static unsafe void CharAssign(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }
    
    /// <summary>
    /// Counts chars up to, but not including, the 0 terminator, so callers that need room for it
    /// add 1, as NativeBufferCopyFrom does.
    /// </summary>
    public static unsafe uint CharLength(sbyte* _First)
    {
        return strlen(_First);
    }

    /// <summary>
    /// memmove copies correctly even when the two ranges overlap, which StringAssign needs when the
    /// source text lies inside the string being assigned; the result is _First1.
    /// </summary>
    public static unsafe sbyte* CharMove(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        return (sbyte*)memmove(_First1, _First2, _Count);
    }

    /// <summary>
    /// Placement form: allocates nothing and hands back _Where, so the object is built in memory
    /// the caller already owns.
    /// </summary>
    public static unsafe void* @new(uint size, void* _Where)
    {
        return _Where;
    }

    public static unsafe void delete(void* pointer, void* place)
    {
    }

    [SpecialName]
    public static unsafe std.d* CopyConstruct(std.d* self, std.d* other)
    {
        return self;
    }

    /// <summary>
    /// Reads the message string that starts 12 bytes into the logic_error, with the same layout
    /// test as StringCStr: with capacity 15 the text is inline at message+4, and with capacity 16
    /// or more message+4 holds a pointer to heap text.
    /// </summary>
    public static unsafe sbyte* LogicErrorWhat(std.logic_error* self)
    {
        var message = (byte*)self + 12;
        nint text;
        if (16 <= *(uint*)(message + 24)) text = *(int*)(message + 4);
        else text = (nint)(message + 4);

        return (sbyte*)text;
    }

    /// <summary>
    /// Moves rather than copies: the int at the start of _Right goes to self and _Right is set to
    /// 0, so only one object holds the value afterwards.
    /// </summary>
    [SpecialName]
    public static unsafe std._Timevec* TimevecConstruct(std._Timevec* self, std._Timevec* _Right)
    {
        *(int*)self = *(int*)_Right;
        *(int*)_Right = 0;
        return self;
    }

    /// <summary>
    /// Same move as TimevecConstruct, but on an existing object; any value self held before is
    /// simply overwritten.
    /// </summary>
    public static unsafe std._Timevec* TimevecAssign(std._Timevec* self, std._Timevec* _Right)
    {
        *(int*)self = *(int*)_Right;
        *(int*)_Right = 0;
        return self;
    }

    /// <summary>
    /// Copies the facet pointer and calls FacetAddReference on it, so both locales hold their own
    /// reference.
    /// </summary>
    [SpecialName]
    public static unsafe std.locale* LocaleCopyConstruct(std.locale* self, std.locale* _Right)
    {
        int facet = *(int*)_Right;
        *(int*)self = facet;
        FacetAddReference(facet);
        return self;
    }

    /// <summary>
    /// Bit 0 of flags selects whether the memory is freed after cleanup; without it only the
    /// destructor runs, for objects not owned by the heap.
    /// </summary>
    public static unsafe void* DeleteLoader(MapiEmail.UMMapiLoader* self, uint flags)
    {
        // The destructor releases the library handle first, so the handle is freed even when bit 0
        // is clear and the memory stays with its owner.
        UMMapiLoader__UMMapiLoader(self);
        if ((flags & 1) != 0) @delete(self);
        return self;
    }

    /// <summary>
    /// Makes the library of the requested kind available: WAB when WAB is true, MAPI otherwise.
    /// Byte 320 remembers the last kind asked for, and offsets 44 and 48 cache the MAPI and WAB
    /// outcomes as 0 untried, 1 loaded, 2 failed, so per loader each registry lookup and
    /// LoadLibraryA runs at most once and a failure is not retried. Example: a first call with WAB
    /// true finds 0 at 48, calls LoadWabLibrary, and on success stores 1 and returns true; a second
    /// call with WAB true then returns true from the mode and handle check.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool EnsureLoaded(MapiEmail.UMMapiLoader* self, [MarshalAs(UnmanagedType.U1)] bool WAB)
    {
        var loader = (byte*)self;
        bool result;
        // The fast path needs both a matching mode and a handle held at 40; otherwise the mode is
        // updated and the matching cache decides.
        if (*(loader + 320) == (WAB ? 1 : 0) && *(int*)(loader + 40) != 0)
        {
            result = true;
        }
        else
        {
            *(bool*)(loader + 320) = WAB;
            if (WAB)
            {
                int bookState = *(int*)(loader + 48);
                if (bookState != 0) result = bookState == 1;
                else
                {
                    bool bookLoaded = LoadWabLibrary(self);
                    *(int*)(loader + 48) = bookLoaded ? 1 : 2;
                    result = bookLoaded;
                }
            }
            else
            {
                int mapiState = *(int*)(loader + 44);
                if (mapiState != 0) result = mapiState == 1;
                else
                {
                    bool mapiLoaded = LoadMapiLibrary(self);
                    *(int*)(loader + 44) = mapiLoaded ? 1 : 2;
                    result = mapiLoaded;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Empty loader: no library handle, both caches untried, mode 0.
    /// </summary>
    [SpecialName]
    public static unsafe MapiEmail.UMMapiLoader* UMMapiLoader_UMMapiLoader(MapiEmail.UMMapiLoader* self)
    {
        var loader = (byte*)self;
        *(int*)(loader + 40) = 0;
        *(int*)(loader + 44) = 0;
        *(int*)(loader + 48) = 0;
        *(loader + 320) = 0;
        return self;
    }

    /// <summary>
    /// Frees the library only if a handle is held, then zeroes it, so a second call frees nothing
    /// and a later EnsureLoaded sees no handle.
    /// </summary>
    public static unsafe void UMMapiLoader__UMMapiLoader(MapiEmail.UMMapiLoader* self)
    {
        var handle = (int*)((byte*)self + 40);
        if (*handle != 0) FreeLibrary((HINSTANCE__*)*handle);
        *handle = 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool UMMapiLoader_LoadEmails(MapiEmail.UMMapiLoader* self)
    {
        // Asks for the MAPI library (WAB false) through EnsureLoaded's caches.
        return EnsureLoaded(self, false);
    }

    /// <summary>
    /// Loads the MAPI library: the default value of HKEY_LOCAL_MACHINE\Software\Clients\Mail names
    /// the mail client, whose key holds the library's path in DLLPathEx.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool LoadMapiLibrary(MapiEmail.UMMapiLoader* self)
    {
        // One 260-byte buffer serves both reads. The first read leaves the mail client's name in
        // it, and new string(text) turns that name into the subkey before the second read
        // overwrites the buffer with the DLL path, which LoadLibraryInto then loads. The && chain
        // stops at the first failure and returns false.
        var text = stackalloc sbyte[260];
        return ReadMachineString("Software\\Clients\\Mail", null, text)
            && ReadMachineString("Software\\Clients\\Mail\\" + new string(text), "DLLPathEx", text)
            && LoadLibraryInto(self, text);
    }

    /// <summary>
    /// Loads the WAB library named by the default value of
    /// HKEY_LOCAL_MACHINE\Software\Microsoft\WAB\DLLPath.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool LoadWabLibrary(MapiEmail.UMMapiLoader* self)
    {
        var path = stackalloc sbyte[260];
        return ReadMachineString("Software\\Microsoft\\WAB\\DLLPath", null, path) && LoadLibraryInto(self, path);
    }

    /// <summary>
    /// Reads a string value of HKEY_LOCAL_MACHINE into a 260-byte buffer; a null name reads the
    /// key's default value.
    /// </summary>
    private static unsafe bool ReadMachineString(string subKey, string valueName, sbyte* data)
    {
        // StringToHGlobalAnsi returns IntPtr.Zero for a null string, so a null valueName reaches
        // RegQueryValueExA as a null name.
        var subKeyText = Marshal.StringToHGlobalAnsi(subKey);
        var valueText = Marshal.StringToHGlobalAnsi(valueName);
        // The finally frees both ANSI copies on every path, including the early return when the
        // key does not open.
        try
        {
            HKEY__* key;
            // 0x80000002 is HKEY_LOCAL_MACHINE, 0x20019 is KEY_READ.
            if (RegOpenKeyExA((HKEY__*)unchecked((int)0x80000002), (sbyte*)subKeyText, 0, 0x20019, &key) != 0) return false;
            // size starts at the buffer's 260 bytes so the query is limited to what data can hold.
            uint type, size = 260;
            int status = RegQueryValueExA(key, (sbyte*)valueText, null, &type, (byte*)data, &size);
            // The key is closed whether or not the query succeeded; only status 0 counts as found.
            RegCloseKey(key);
            return status == 0;
        }
        finally
        {
            Marshal.FreeHGlobal(subKeyText);
            Marshal.FreeHGlobal(valueText);
        }
    }

    /// <summary>
    /// Keeps the loaded library's handle at 40; a library that does not load leaves it as it was.
    /// </summary>
    private static unsafe bool LoadLibraryInto(MapiEmail.UMMapiLoader* self, sbyte* path)
    {
        var library = LoadLibraryA(path);
        // The handle is stored as a 32-bit int, the width every pointer in this layout uses.
        if (library != null) *(int*)((byte*)self + 40) = (int)library;
        return library != null;
    }

    /// <summary>
    /// Gives target its own copy of source's 0-terminated text; a null text stays null.
    /// </summary>
    public static unsafe void NativeBufferCopyFrom(ATL.NativeBuffer* target, ATL.NativeBuffer* source)
    {
        var text = (sbyte*)*(int*)source;
        sbyte* copy = null;
        if (text != null)
        {
            // The + 1 keeps the terminator: for "abc" CharLength gives 3, so 4 bytes are allocated
            // and moved.
            var size = CharLength(text) + 1;
            copy = CharMove((sbyte*)@new(size), text, size);
        }
        *(int*)target = (int)copy;
    }

    public static unsafe void NativeBufferRelease(ATL.NativeBuffer* target)
    {
        // Zeroing afterwards leaves target in the null state that NativeBufferCopyFrom treats as
        // no text.
        delete((void*)*(int*)target);
        *(int*)target = 0;
    }

    #endregion
    
    #region STD FUNCTIONS

    /// <summary>
    /// Empty string in the inline state: capacity 15, size 0 and a 0 terminator at the start of the
    /// inline buffer.
    /// </summary>
    [SpecialName]
    public static unsafe std.basic_string* StringConstruct(std.basic_string* self)
    {
        *(int*)((byte*)self + 24) = 15;
        *(int*)((byte*)self + 20) = 0;
        *(sbyte*)((byte*)self + 4) = 0;
        return self;
    }

    /// <summary>
    /// The empty state must be set before StringAssign, which reads capacity and the text pointer
    /// from self; offset 0 with uint.MaxValue copies all of _Right.
    /// </summary>
    [SpecialName]
    public static unsafe std.basic_string* StringConstruct(std.basic_string* self, std.basic_string* _Right)
    {
        *(int*)((byte*)self + 24) = 15;
        *(int*)((byte*)self + 20) = 0;
        *(sbyte*)((byte*)self + 4) = 0;
        StringAssign(self, _Right, 0u, uint.MaxValue);
        return self;
    }

    public static unsafe void StringTidy(std.basic_string* self)
    {
        // Heap text is freed only when capacity is 16 or more, since below that the text is
        // inline; the reset to the empty inline state means a second call frees nothing.
        if (16 <= *(uint*)((byte*)self + 24)) delete((void*)*(int*)((byte*)self + 4));
        *(int*)((byte*)self + 24) = 15;
        *(int*)((byte*)self + 20) = 0;
        *(sbyte*)((byte*)self + 4) = 0;
    }

    public static unsafe std.basic_string* StringSet(std.basic_string* self, sbyte* _Ptr)
    {
        // strlen supplies the count, so the whole 0-terminated _Ptr is assigned.
        return StringAssign(self, _Ptr, strlen(_Ptr));
    }

    /// <summary>
    /// Capacity decides where the text is: below 16 it is the inline buffer at +4, and from 16 on,
    /// +4 holds a pointer. StringMyPtr, StringData and StringBegin use the same test.
    /// </summary>
    public static unsafe sbyte* StringCStr(std.basic_string* self)
    {
        nint text;
        if (16 <= *(uint*)((byte*)self + 24)) text = *(int*)((byte*)self + 4);
        else text = (nint)((byte*)self + 4);

        return (sbyte*)text;
    }

    public static unsafe uint StringSize(std.basic_string* self)
    {
        // Size is the char count without the terminator.
        return (uint)(*(int*)((byte*)self + 20));
    }

    /// <summary>
    /// Destroys each element in [first, last), frees the buffer, then zeroes all three pointers; a
    /// vector with no buffer only gets the zeroing. VectorDestruct and VectorRelease take the same
    /// steps.
    /// </summary>
    public static unsafe void VectorTidy(std.vector* self)
    {
        var first = (uint)(*(int*)((byte*)self + 4));
        if (first != 0)
        {
            DestroyRange((MapiEmail.EMailTag*)first, (MapiEmail.EMailTag*)*(int*)((byte*)self + 8), (std.vector.allocator_type*)self, default);
            delete((void*)*(int*)((byte*)self + 4));
        }

        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        *(int*)((byte*)self + 12) = 0;
    }

    public static unsafe void VectorDestruct(std.vector* self)
    {
        var first = (uint)(*(int*)((byte*)self + 4));
        if (first != 0)
        {
            DestroyRange((MapiEmail.EMailTag*)first, (MapiEmail.EMailTag*)*(int*)((byte*)self + 8), (std.vector.allocator_type*)self, default);
            delete((void*)*(int*)((byte*)self + 4));
        }

        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        *(int*)((byte*)self + 12) = 0;
    }

    public static unsafe std.basic_string* StringAssign(std.basic_string* self, sbyte* _Ptr)
    {
        return StringAssign(self, _Ptr, strlen(_Ptr));
    }

    /// <summary>
    /// Writes the text start into retval and returns retval, the out-parameter form the iterator
    /// helpers share.
    /// </summary>
    public static unsafe std.basic_string.iterator* StringBegin(std.basic_string* self, std.basic_string.iterator* retval)
    {
        int first;
        if (16 <= *(uint*)((byte*)self + 24)) first = *(int*)((byte*)self + 4);
        else first = (int)((byte*)self + 4);

        *(int*)retval = first;
        return retval;
    }

    /// <summary>
    /// End is start plus size, so it points at the terminator: a 5-char inline string ends at
    /// self+9.
    /// </summary>
    public static unsafe std.basic_string.iterator* StringEnd(std.basic_string* self, std.basic_string.iterator* retval)
    {
        int first;
        if (16 <= *(uint*)((byte*)self + 24)) first = *(int*)((byte*)self + 4);
        else first = (int)((byte*)self + 4);

        *(int*)retval = *(int*)((byte*)self + 20) + first;
        return retval;
    }

    public static unsafe sbyte* StringMyPtr(std.basic_string* self)
    {
        nint text;
        if (16 <= *(uint*)((byte*)self + 24)) text = *(int*)((byte*)self + 4);
        else text = (nint)((byte*)self + 4);

        return (sbyte*)text;
    }

    /// <summary>
    /// These allocator and value-base constructors keep no state, so they only return self.
    /// </summary>
    [SpecialName]
    public static unsafe std._String_val* StringValConstruct(std._String_val* self, std.basic_string.allocator_type* _Al)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.basic_string.allocator_type* CharAllocatorConstruct(std.basic_string.allocator_type* self)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.basic_string.allocator_type* CharAllocatorConstruct(std.basic_string.allocator_type* self, std.basic_string.allocator_type* other)
    {
        return self;
    }

    /// <summary>
    /// Capacity counts whole elements between first and end-of-storage; with no buffer it is 0.
    /// </summary>
    public static unsafe uint VectorCapacity(std.vector* self)
    {
        var first = (uint)(*(int*)((byte*)self + 4));
        int count;
        if (first == 0) count = 0;
        else count = (*(int*)((byte*)self + 12) - (int)first) / sizeof(MapiEmail.EMailTag);

        return (uint)count;
    }

    public static unsafe std.vector.iterator* VectorEnd(std.vector* self, std.vector.iterator* retval)
    {
        *(int*)retval = *(int*)((byte*)self + 8);
        return retval;
    }

    /// <summary>
    /// Byte distance from first to last divided by the element size, so two elements give 2; with
    /// no buffer it is 0.
    /// </summary>
    public static unsafe uint VectorSize(std.vector* self)
    {
        var first = (uint)(*(int*)((byte*)self + 4));
        int count;
        if (first == 0) count = 0;
        else count = (*(int*)((byte*)self + 8) - (int)first) / sizeof(MapiEmail.EMailTag);

        return (uint)count;
    }

    public static unsafe void VectorRelease(std.vector* self)
    {
        var first = (uint)(*(int*)((byte*)self + 4));
        if (first != 0)
        {
            DestroyRange((MapiEmail.EMailTag*)first, (MapiEmail.EMailTag*)*(int*)((byte*)self + 8), (std.vector.allocator_type*)self, default);
            delete((void*)*(int*)((byte*)self + 4));
        }

        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        *(int*)((byte*)self + 12) = 0;
    }

    /// <summary>
    /// Constructs _Count copies of _Val in raw memory at _Ptr and returns the slot just past them.
    /// </summary>
    public static unsafe MapiEmail.EMailTag* VectorFill(std.vector* self, MapiEmail.EMailTag* _Ptr, uint _Count, MapiEmail.EMailTag* _Val)
    {
        UninitializedFill(_Ptr, _Count, _Val, (std.vector.allocator_type*)self, default);
        return _Ptr + _Count;
    }

    [SpecialName]
    public static unsafe std._Vector_val* VectorValConstruct(std._Vector_val* self, std.vector.allocator_type* _Al)
    {
        return self;
    }

    [SpecialName]
    public static unsafe std.vector.allocator_type* TagAllocatorConstruct(std.vector.allocator_type* self)
    {
        return self;
    }

    public static unsafe sbyte* StringData(std.basic_string* self)
    {
        nint text;
        if (16 <= *(uint*)((byte*)self + 24)) text = *(int*)((byte*)self + 4);
        else text = (nint)((byte*)self + 4);

        return (sbyte*)text;
    }

    /// <summary>
    /// The count is ignored, because delete takes only the pointer.
    /// </summary>
    public static unsafe void CharDeallocate(std.basic_string.allocator_type* self, sbyte* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    public static unsafe std.vector.iterator* VectorBegin(std.vector* self, std.vector.iterator* retval)
    {
        *(int*)retval = *(int*)((byte*)self + 4);
        return retval;
    }

    /// <summary>
    /// Gives the vector an empty buffer with room for _Capacity elements: first and last both point
    /// at the start, and end-of-storage at start plus _Capacity times the element size. The
    /// pointers are zeroed first, so a zero request, which returns false without allocating, still
    /// leaves a valid empty vector.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool VectorBuy(std.vector* self, uint _Capacity)
    {
        *(int*)((byte*)self + 4) = 0;
        *(int*)((byte*)self + 8) = 0;
        *(int*)((byte*)self + 12) = 0;
        bool result;
        if (_Capacity == 0) result = false;
        else
        {
            // VectorMaxSize, 4628197, is the largest count whose 928-byte total still fits in 32
            // bits (4628197 * 928 = 4294966816); larger counts go to VectorThrowLengthError.
            if (VectorMaxSize(self) < _Capacity) VectorThrowLengthError(self);
            // The VectorMaxSize check above caps _Capacity, so this multiply stays within 32 bits.
            uint size = _Capacity * (uint)sizeof(MapiEmail.EMailTag);
            var buffer = (int)@new(size);
            *(int*)((byte*)self + 4) = buffer;
            *(int*)((byte*)self + 8) = buffer;
            *(int*)((byte*)self + 12) = (int)size + buffer;
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Destructs the elements only; their memory stays allocated.
    /// </summary>
    public static unsafe void VectorDestroyRange(std.vector* self, MapiEmail.EMailTag* _First, MapiEmail.EMailTag* _Last)
    {
        DestroyRange(_First, _Last, (std.vector.allocator_type*)self, default);
    }

    [SpecialName]
    public static unsafe std.vector.allocator_type* TagAllocatorConstruct(std.vector.allocator_type* self, std.vector.allocator_type* other)
    {
        return self;
    }

    public static unsafe void TagDeallocate(std.vector.allocator_type* self, MapiEmail.EMailTag* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// String and vector iterators are a single 32-bit pointer at offset 0.
    /// </summary>
    [SpecialName]
    public static unsafe std.basic_string.iterator* StringIteratorConstruct(std.basic_string.iterator* self, sbyte* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    [SpecialName]
    public static unsafe std.vector.iterator* VectorIteratorConstruct(std.vector.iterator* self, MapiEmail.EMailTag* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    public static unsafe uint StringMaxSize(std.basic_string* self)
    {
        return uint.MaxValue - 1;
    }

    /// <summary>
    /// True when _Ptr lies in the half-open range [start, start + size) of the current text. For
    /// inline text of size 5 starting at self+4, self+8 is inside and self+9 is not. The
    /// comparisons are unsigned on 32-bit addresses.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool StringInside(std.basic_string* self, sbyte* _Ptr)
    {
        var buffer = (byte*)self + 4;
        uint first;
        if (16 <= *(uint*)((byte*)self + 24))
        {
            first = *(uint*)buffer;
        }
        else
        {
            first = (uint)buffer;
        }

        bool result;
        if ((uint)_Ptr < first) result = false;
        else
        {
            uint start;
            if (16 <= *(uint*)((byte*)self + 24)) start = *(uint*)buffer;
            else start = (uint)buffer;

            result = (uint)(*(int*)((byte*)self + 20)) + start > (uint)_Ptr;
        }

        return result;
    }

    public static unsafe uint VectorMaxSize(std.vector* self)
    {
        return 4628197;
    }

    /// <summary>
    /// Allocates raw memory for _Count elements without constructing any, and does not check the
    /// multiply itself.
    /// </summary>
    public static unsafe MapiEmail.EMailTag* TagAllocate(std.vector.allocator_type* self, uint _Count)
    {
        return (MapiEmail.EMailTag*)@new(_Count * (uint)sizeof(MapiEmail.EMailTag));
    }

    [SpecialName]
    public static unsafe std.basic_string.const_iterator* StringConstIteratorConstruct(std.basic_string.const_iterator* self, sbyte* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    /// <summary>
    /// With one-byte chars, the pointer difference is the char count.
    /// </summary>
    public static unsafe int StringIteratorDifference(std.basic_string.const_iterator* self, std.basic_string.const_iterator* _Right)
    {
        return *(int*)self - *(int*)_Right;
    }

    public static unsafe std.vector.iterator* VectorIteratorAdvance(std.vector.iterator* self, int _Off)
    {
        *(int*)self += _Off * sizeof(MapiEmail.EMailTag);
        return self;
    }

    [SpecialName]
    public static unsafe std.vector.const_iterator* VectorConstIteratorConstruct(std.vector.const_iterator* self, MapiEmail.EMailTag* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    public static unsafe int VectorIteratorDifference(std.vector.const_iterator* self, std.vector.const_iterator* _Right)
    {
        // The inverse of VectorIteratorAdvance: byte distance divided by the element size.
        return (*(int*)self - *(int*)_Right) / sizeof(MapiEmail.EMailTag);
    }

    /// <summary>
    /// Same empty-state setup as the default constructor, followed by a copy of the 0-terminated
    /// _Ptr.
    /// </summary>
    [SpecialName]
    public static unsafe std.basic_string* StringConstruct(std.basic_string* self, sbyte* _Ptr)
    {
        *(int*)((byte*)self + 24) = 15;
        *(int*)((byte*)self + 20) = 0;
        *(sbyte*)((byte*)self + 4) = 0;
        StringAssign(self, _Ptr, strlen(_Ptr));
        return self;
    }

    public static unsafe sbyte* CharAllocate(std.basic_string.allocator_type* self, uint _Count)
    {
        return (sbyte*)@new(_Count);
    }

    public static unsafe uint CharMaxSize(std.basic_string.allocator_type* self)
    {
        return uint.MaxValue;
    }

    public static unsafe uint TagMaxSize(std.vector.allocator_type* self)
    {
        return 4628197;
    }

    /// <summary>
    /// The overloads without a category argument pass default and forward to the overloads that
    /// take one.
    /// </summary>
    public static unsafe void UninitializedFill(MapiEmail.EMailTag* _First, uint _Count, MapiEmail.EMailTag* _Val, std.vector.allocator_type* _Al)
    {
        UninitializedFill(_First, _Count, _Val, _Al, default);
    }

    public static unsafe void DestroyRange(MapiEmail.EMailTag* _First, MapiEmail.EMailTag* _Last, std.vector.allocator_type* _Al)
    {
        DestroyRange(_First, _Last, _Al, default);
    }

    public static unsafe MapiEmail.EMailTag* VectorCopy(std.vector* self, MapiEmail.EMailTag* _First, MapiEmail.EMailTag* _Last, MapiEmail.EMailTag* _Ptr)
    {
        return UninitializedCopy(_First, _Last, _Ptr, (std.vector.allocator_type*)self, default);
    }

    /// <summary>
    /// Uses assignment through TagAssign, so the target range must already hold constructed
    /// elements.
    /// </summary>
    public static unsafe void FillRange(MapiEmail.EMailTag* _First, MapiEmail.EMailTag* _Last, MapiEmail.EMailTag* _Val)
    {
        // An empty range assigns nothing.
        if (_First != _Last)
        {
            do
            {
                TagAssign(_First, _Val);
                _First++;
            } while (_First != _Last);
        }
    }

    public static unsafe MapiEmail.EMailTag* CopyBackward(MapiEmail.EMailTag* _First, MapiEmail.EMailTag* _Last, MapiEmail.EMailTag* _Dest)
    {
        return CopyBackward(_First, _Last, _Dest, default);
    }

    /// <summary>
    /// The hint pointer is not used; only the byte count matters.
    /// </summary>
    public static unsafe MapiEmail.EMailTag* AllocateTags(uint _Count, MapiEmail.EMailTag* hint)
    {
        return (MapiEmail.EMailTag*)@new(_Count * (uint)sizeof(MapiEmail.EMailTag));
    }

    public static unsafe sbyte* AllocateChars(uint _Count, sbyte* hint)
    {
        return (sbyte*)@new(_Count);
    }

    public static unsafe std.basic_string* StringSet(std.basic_string* self, std.basic_string* _Right)
    {
        return StringAssign(self, _Right, 0u, uint.MaxValue);
    }

    public static unsafe std.basic_string* StringAssign(std.basic_string* self, std.basic_string* _Right)
    {
        return StringAssign(self, _Right, 0u, uint.MaxValue);
    }

    /// <summary>
    /// Always returns the default tag, a value of the type that the element-by-element overloads
    /// take.
    /// </summary>
    public static unsafe std._Nonscalar_ptr_iterator_tag PointerCategory(MapiEmail.EMailTag** first, MapiEmail.EMailTag** last)
    {
        return default;
    }

    /// <summary>
    /// Destructs in order from _First up to _Last; the memory is left for the caller to free.
    /// </summary>
    public static unsafe void DestroyRange(MapiEmail.EMailTag* _First, MapiEmail.EMailTag* _Last, std.vector.allocator_type* _Al, std._Nonscalar_ptr_iterator_tag category)
    {
        if (_First != _Last)
        {
            do
            {
                TagDestruct(_First);
                _First++;
            } while (_First != _Last);
        }
    }

    public static unsafe MapiEmail.EMailTag* UninitializedCopy(MapiEmail.EMailTag* _First, MapiEmail.EMailTag* _Last, MapiEmail.EMailTag* _Dest, std.vector.allocator_type* _Al)
    {
        return UninitializedCopy(_First, _Last, _Dest, _Al, default);
    }

    /// <summary>
    /// Walks from the end, so the destination may overlap the source on its right. Example: with
    /// source a to a+2 and _Dest a+3, it assigns a+2 from a+1, then a+1 from a, and returns a+1,
    /// the new start of the copied range. The destinations must already hold constructed elements,
    /// since TagAssign assigns.
    /// </summary>
    public static unsafe MapiEmail.EMailTag* CopyBackward(MapiEmail.EMailTag* _First, MapiEmail.EMailTag* _Last, MapiEmail.EMailTag* _Dest, std._Nonscalar_ptr_iterator_tag category)
    {
        if (_First != _Last)
        {
            do
            {
                _Last--;
                _Dest--;
                TagAssign(_Dest, _Last);
            } while (_Last != _First);
        }

        return _Dest;
    }

    public static unsafe void AllocatorConstruct(std.vector.allocator_type* self, MapiEmail.EMailTag* _Ptr, MapiEmail.EMailTag* _Val)
    {
        ConstructTag(_Ptr, _Val);
    }

    public static unsafe void AllocatorDestroy(std.vector.allocator_type* self, MapiEmail.EMailTag* _Ptr)
    {
        TagDestruct(_Ptr);
    }

    /// <summary>
    /// A null _Ptr is accepted and constructs nothing; if TagCopyConstruct throws, the finally calls
    /// the placement delete, which frees nothing.
    /// </summary>
    public static unsafe void ConstructTag(MapiEmail.EMailTag* _Ptr, MapiEmail.EMailTag* _Val)
    {
        var constructed = false;
        try
        {
            // A null slot counts as done, so the finally does nothing.
            if (_Ptr == null) constructed = true;
            else
            {
                TagCopyConstruct(_Ptr, _Val);
                constructed = true;
            }
        }
        finally
        {
            if (!constructed) delete(_Ptr, _Ptr);
        }
    }

    public static unsafe void DestroyTag(MapiEmail.EMailTag* _Ptr)
    {
        TagDestruct(_Ptr);
    }

    /// <summary>
    /// Same flag rule as DeleteLoader: bit 0 set frees the 928-byte element after TagDestruct runs.
    /// </summary>
    public static unsafe void* DeleteTag(MapiEmail.EMailTag* self, uint flags)
    {
        TagDestruct(self);
        if ((flags & 1) != 0) @delete(self);
        return self;
    }

    /// <summary>
    /// Makes self hold _Count chars from _Ptr. Text that outgrows the capacity goes to a new heap
    /// buffer, and the old one is freed only after the copy, so a source inside self stays readable.
    /// </summary>
    public static unsafe std.basic_string* StringAssign(std.basic_string* self, sbyte* _Ptr, uint _Count)
    {
        var text = StringMyPtr(self);
        // Only growth allocates: a count up to the capacity reuses the current buffer, so
        // assigning 5 chars into an empty string copies them into the inline buffer.
        if (*(uint*)((byte*)self + 24) < _Count) text = (sbyte*)@new(_Count + 1);
        CharMove(text, _Ptr, _Count);
        // A new buffer was taken. Example: assigning 20 chars into an empty string finds capacity
        // 15 < 20 and allocates 21 bytes; StringTidy then sees capacity 15 and frees nothing, and
        // the pointer and capacity 20 are stored.
        if (text != StringMyPtr(self))
        {
            StringTidy(self);
            *(int*)((byte*)self + 4) = (int)text;
            *(int*)((byte*)self + 24) = (int)_Count;
        }

        *(int*)((byte*)self + 20) = (int)_Count;
        // Index _Count has room in every case: the + 1 in the allocation covers heap text, and the
        // inline buffer's 16th byte covers capacity 15.
        text[_Count] = 0;
        return self;
    }

    /// <summary>
    /// Makes self hold _Right's chars from _Roff on, _Count cut to what _Right has.
    /// </summary>
    public static unsafe std.basic_string* StringAssign(std.basic_string* self, std.basic_string* _Right, uint _Roff, uint _Count)
    {
        // Example: _Right of size 10, _Roff 3 and _Count uint.MaxValue give rest 7, so 7 chars
        // from offset 3 are copied.
        var rest = StringSize(_Right) - _Roff;
        return StringAssign(self, StringMyPtr(_Right) + _Roff, _Count < rest ? _Count : rest);
    }

    /// <summary>
    /// The vector cannot hold that many elements.
    /// </summary>
    public static unsafe void VectorThrowLengthError(std.vector* self)
    {
        throw new System.InvalidOperationException("vector<T> too long");
    }

    /// <summary>
    /// Constructs _Count copies of _Val from _First on.
    /// </summary>
    public static unsafe void UninitializedFill(MapiEmail.EMailTag* _First, uint _Count, MapiEmail.EMailTag* _Val, std.vector.allocator_type* _Al, std._Nonscalar_ptr_iterator_tag category)
    {
        for (; _Count != 0; _Count--) ConstructTag(_First++, _Val);
    }

    /// <summary>
    /// Constructs copies of [_First, _Last) at _Dest and returns the end of what it built.
    /// </summary>
    public static unsafe MapiEmail.EMailTag* UninitializedCopy(MapiEmail.EMailTag* _First, MapiEmail.EMailTag* _Last, MapiEmail.EMailTag* _Dest, std.vector.allocator_type* _Al, std._Nonscalar_ptr_iterator_tag category)
    {
        for (; _First != _Last; _First++) ConstructTag(_Dest++, _First);
        return _Dest;
    }

    // An EMailTag holds MAPIContact's eleven strings; TagCopyConstruct copy-constructs, TagAssign
    // assigns and TagDestruct tidies them.
    private const int EMailTagStrings = 11;

    public static unsafe void TagCopyConstruct(MapiEmail.EMailTag* self, MapiEmail.EMailTag* _Right)
    {
        // Pointer arithmetic on basic_string* steps one whole string, so string i sits i string
        // sizes into the element.
        for (var i = 0; i < EMailTagStrings; i++) StringConstruct((std.basic_string*)self + i, (std.basic_string*)_Right + i);
    }

    public static unsafe void TagAssign(MapiEmail.EMailTag* self, MapiEmail.EMailTag* _Right)
    {
        for (var i = 0; i < EMailTagStrings; i++) StringAssign((std.basic_string*)self + i, (std.basic_string*)_Right + i);
    }

    public static unsafe void TagDestruct(MapiEmail.EMailTag* self)
    {
        // Tidying frees each string's heap text; the element's own memory is not freed here.
        for (var i = 0; i < EMailTagStrings; i++) StringTidy((std.basic_string*)self + i);
    }

    /// <summary>
    /// Adds a reference to a locale facet: its count, an int at 4, grows by 1 under the locale lock.
    /// </summary>
    public static unsafe void FacetAddReference(int facet)
    {
        std._Lockit lockit;
        // The increment happens between LockitCreate and LockitDestroy, which bracket the locked
        // region.
        LockitCreate(&lockit, 0);
        *(int*)(facet + 4) += 1;
        LockitDestroy(&lockit);
    }

    #endregion
}
