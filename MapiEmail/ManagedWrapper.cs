/*
 * Calls the C runtime's DLL initialize and terminate entry points and returns their status; any
 * exception is written to the console and reported as 0.
 */
using System;
namespace MapiEmail
{
    public class ManagedWrapper
    {
		public unsafe static int minitialize()
        {
			int status =1;
			try
			{
				status = Module.__crt_dll_initialize();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				status = 0;
			}
			return status;
        }
		public unsafe static int mterminate()
        {
			int status =1;
			try
			{
				status = Module.__crt_dll_terminate();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				status = 0;
			}
			return status;
        }
	}
}
