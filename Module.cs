/*
 * Declares the native entry points the program calls: C runtime string and memory functions, heap
 * @new and delete, Windows registry, library and thread calls, the lock used for locale facets,
 * MAPI session, table, property and buffer functions, and C++ exception support. Beside these it
 * holds a DllMain that only logs and returns TRUE. It also holds a pair of C runtime start and
 * stop calls that share one spin lock and a state field, so each call runs its entry at most once
 * and in order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module
{
    /// <summary>
    /// Takes the instance handle, the reason code (1 for process attach, 0 for detach) and a
    /// reserved pointer; CrtDllEntry keeps its int result.
    /// </summary>
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int _DllMainCRTStartup(void* instance, uint reason, void* reserved);

    /// <summary>
    /// The back-off between spin attempts in CrtDllEntry.
    /// </summary>
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint milliseconds);

    /// <summary>
    /// Atomically stores value and returns the old one; a returned 0 means the caller got the lock.
    /// </summary>
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int InterlockedExchange(int* target, int value);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetCurrentThreadId();
    
    /// <summary>
    /// Counts the bytes before the first 0 byte.
    /// </summary>
    [DllImport("msvcrt")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint strlen(sbyte* text);
    
    /// <summary>
    /// Handles overlapping ranges and returns destination.
    /// </summary>
    [DllImport("msvcrt")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* memmove(void* destination, void* source, uint count);
    
    /// <summary>
    /// LockitCreate takes the lock and LockitDestroy drops it; FacetAddReference calls them in that
    /// order around its increment.
    /// </summary>
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void LockitDestroy(std._Lockit* lockit);
    
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern std._Lockit* LockitCreate(std._Lockit* lockit, int kind);
    
    /// <summary>
    /// Frees a buffer from MAPIAllocateBuffer together with any blocks chained to it by
    /// MAPIAllocateMore.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint MAPIFreeBuffer(void* buffer);
    
    /// <summary>
    /// Frees a row set along with each row's property values.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FreeProws(_SRowSet* rows);
    
    /// <summary>
    /// The returned property value is a buffer that the caller frees with MAPIFreeBuffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int HrGetOneProp(IMAPIProp* prop, uint propTag, _SPropValue** value);
    
    /// <summary>
    /// A maxRows of 0 means no row limit; the returned rows are freed with FreeProws.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int HrQueryAllRows(IMAPITable* table, _SPropTagArray* tags, _SRestriction* restriction, _SSortOrderSet* sortOrder, int maxRows, _SRowSet** rows);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int MAPIAllocateBuffer(uint size, void** buffer);
    
    /// <summary>
    /// Ties the new block to parent, so freeing parent frees it too.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int MAPIAllocateMore(uint size, void* parent, void** buffer);
    
    /// <summary>
    /// Balances a successful MAPIInitialize.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void MAPIUninitialize();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __CxxUnregisterExceptionObject(void* storage, int rethrow);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxDetectRethrow(void* exceptionPointers);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* buffer);
    
    /// <summary>
    /// Returns null on failure, which LoadLibraryInto checks.
    /// </summary>
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HINSTANCE__* LoadLibraryA(sbyte* fileName);
    
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int RegCloseKey(HKEY__* key);
    
    /// <summary>
    /// On entry dataSize holds the buffer size; on return it holds the value's size.
    /// </summary>
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int RegQueryValueExA(HKEY__* key, sbyte* valueName, uint* reserved, uint* type, byte* data, uint* dataSize);
    
    /// <summary>
    /// Returns 0 on success and writes the opened key to result.
    /// </summary>
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int RegOpenKeyExA(HKEY__* key, sbyte* subKey, uint options, uint access, HKEY__** result);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int MAPILogonEx(uint uiParam, sbyte* profileName, sbyte* password, uint flags, IMAPISession** session);
    
    /// <summary>
    /// MAPIInitialize must succeed before MAPILogonEx can open a session.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int MAPIInitialize(void* init);
    
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void delete(void* pointer);
    
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint size);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int HrSetOneProp(IMAPIProp* prop, _SPropValue* value);
    
    #region INTERNAL USE

    /// <summary>
    /// Writes a line to the console and returns 1; it ignores its arguments and does no other work.
    /// </summary>
    public static int DllMain(HINSTANCE__* hModule, uint dwReason, void* lpvReserved)
    {
        Console.WriteLine("DllMain is called...");

        return 1; // TRUE
    }

    // The start lock, the CRT state (0 not started, 1 attached, 2 detached) and the CRT entry's
    // last result.
    private static int __lock_handle;
    private static int __crt_state;
    private static int __crt_result;

    /// <summary>
    /// Runs the CRT entry for DLL_PROCESS_ATTACH once; a later call returns the same result.
    /// </summary>
    public static int __crt_dll_initialize() => CrtDllEntry(0, 1);

    /// <summary>
    /// Runs the CRT entry for DLL_PROCESS_DETACH once, after initialize.
    /// </summary>
    public static int __crt_dll_terminate() => CrtDllEntry(1, 0);

    /// <summary>
    /// fromState is the state this call is allowed to start from: initialize passes 0 and moves it
    /// to 1, and terminate passes 1 and moves it to 2. Example: two initialize calls run the C
    /// runtime entry once, and both return its result. Terminate before initialize finds state 0,
    /// runs nothing and returns 0, the field's starting value. After terminate, neither call runs
    /// again.
    /// </summary>
    private static int CrtDllEntry(int fromState, uint reason)
    {
        // fixed is needed to take the static field's address for InterlockedExchange.
        fixed (int* lockHandle = &__lock_handle)
        {
            while (InterlockedExchange(lockHandle, 1) != 0) Sleep(1);
            // The try starts only after the lock is won, so the finally releases a lock this call
            // holds, even when the entry throws.
            try
            {
                if (__crt_state == fromState)
                {
                    // GetHINSTANCE gives the instance handle of the module that contains Module.
                    __crt_result = _DllMainCRTStartup((void*)Marshal.GetHINSTANCE(typeof(Module).Module), reason, null);
                    // The state advances even when the entry reports failure, so a failed start is
                    // not retried.
                    __crt_state = fromState + 1;
                }
                return __crt_result;
            }
            finally
            {
                InterlockedExchange(lockHandle, 0);
            }
        }
    }
    
    /// <summary>
    /// Adds no terminator when source has count or more chars.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strncpy(sbyte* destination, sbyte* source, uint count);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* AllocateArray(uint size);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void FreeArray(void* pointer);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int MAPIOpenFormMgr(IMAPISession* session, IMAPIFormMgr** formManager);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetCurrentDirectoryA(sbyte* path);
    
    /// <summary>
    /// Returns the length copied, the needed size including the terminator when the buffer is too
    /// small, or 0 on failure.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetCurrentDirectoryA(uint bufferLength, sbyte* buffer);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowLengthError(std._String_base* stringBase);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowRangeError(std._String_base* stringBase);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ExceptionDestroy(exception* self);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern exception* ExceptionConstruct(exception* self, exception* other);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern exception* ExceptionConstruct(exception* self);
    
    /// <summary>
    /// Drops one load of the module; UMMapiLoader's destructor calls it.
    /// </summary>
    [DllImport("winstub")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int FreeLibrary(HINSTANCE__* module);
    
    /// <summary>
    /// Returns a pointer to the first match, or null when there is none.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strchr(sbyte* text, int character);
    
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int NativeCopy(void* destination, uint size, void* source);

    #endregion
}
