/*
 * Owns one native UMMapiLoader object. The constructor allocates and constructs it, LoadEmails
 * forwards to it, and Dispose destroys and frees it. Setting the pointer to null after release
 * makes any later Dispose call do nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace MapiEmail
{
	public class CMapiLoader
	{
		private String OpenFolder;
		private unsafe UMMapiLoader * m_pC;
		public unsafe CMapiLoader()
		{
			OpenFolder=null;
			// Raw allocation; the native constructor runs on it separately below.
			UMMapiLoader * buffer = (UMMapiLoader *)Module.@new((uint)sizeof(UMMapiLoader));
			// Stays false if the native constructor throws, so the finally block frees the raw
			// buffer; on success m_pC owns the buffer.
			bool constructed = false;
			try
			{
				if ( buffer != null )
					m_pC = Module.UMMapiLoader_UMMapiLoader(buffer);
				else
					m_pC = null;
				constructed = true;
			}
			finally
			{
				if ( !constructed )
					Module.delete(buffer);
			}
		}
		public unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if( m_pC != null )
			{
				// The native destructor runs before the memory is returned.
				Module.UMMapiLoader__UMMapiLoader(m_pC);
				Module.delete(m_pC);
				m_pC = null;
			}
			if( disposing )
				GC.SuppressFinalize(this);
		}
		public void Dispose()
		{
			Dispose(true);
		}
		unsafe sbyte * GetUnmanagedString(String s)
		{
			return (sbyte *)Marshal.StringToHGlobalAnsi (s).ToPointer();
		}
		unsafe void FreeUnmanagedString(sbyte * ptr)
		{
			Marshal.FreeHGlobal(new IntPtr(ptr));
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool LoadEmails()
		{
			return Module.UMMapiLoader_LoadEmails(m_pC);
		}
		public void __dtor()
		{
			GC.SuppressFinalize(this);
			Dispose(false);
		}
	}
	
}
