/*
 * Drives the loader through a registry file. UseRegistry names the mail client's library and the
 * WAB library, then points WINSTUB_REGISTRY at that file, so each test picks which shared
 * libraries load or fail.
 */
using System;
using System.IO;
using MapiEmail;
using Xunit;

public unsafe class MapiEmailTests
{
    /// <summary>
    /// One temporary file serves the whole class, and each UseRegistry call overwrites it.
    /// </summary>
    private static readonly string Registry = Path.GetTempFileName();

    private static void UseRegistry(string mailLibrary, string wabLibrary)
    {
        // The Mail key's default value names the client Test Mail; that client's DLLPathEx gives
        // the mail library, and the WAB DLLPath default gives the WAB library.
        File.WriteAllText(Registry,
            "[HKEY_LOCAL_MACHINE\\Software\\Clients\\Mail]\n@=Test Mail\n" +
            $"[HKEY_LOCAL_MACHINE\\Software\\Clients\\Mail\\Test Mail]\nDLLPathEx={mailLibrary}\n" +
            $"[HKEY_LOCAL_MACHINE\\Software\\Microsoft\\WAB\\DLLPath]\n@={wabLibrary}\n");
        Environment.SetEnvironmentVariable("WINSTUB_REGISTRY", Registry);
    }

    [Fact]
    public void InitializeRunsOnceAndTerminateAfterIt()
    {
        Assert.Equal(1, ManagedWrapper.minitialize());
        Assert.Equal(1, ManagedWrapper.minitialize());
        Assert.Equal(1, ManagedWrapper.mterminate());
    }

    [Fact]
    public void LoadEmailsLoadsTheMailLibraryThatTheRegistryNames()
    {
        // Both libc and libm load on Linux, so each library load can succeed.
        UseRegistry("libc.so.6", "libm.so.6");
        var loader = new CMapiLoader();
        Assert.True(loader.LoadEmails());
        loader.Dispose();
        loader.Dispose();
    }

    [Fact]
    public void EachLibraryKeepsItsOwnCachedResult()
    {
        var loader = Module.UMMapiLoader_UMMapiLoader((UMMapiLoader*)Module.@new((uint)sizeof(UMMapiLoader)));
        UseRegistry("/nonexistent/mapi.so", "libm.so.6");
        // When the MAPI path is missing, false fails while true still loads WAB, so the two
        // results are separate.
        Assert.False(Module.EnsureLoaded(loader, false));
        Assert.True(Module.EnsureLoaded(loader, true));

        UseRegistry("libc.so.6", "/nonexistent/wab.so");
        // After the swap both answers stay the same, which shows each result was cached on its
        // first load and the changed registry is not read again.
        Assert.False(Module.EnsureLoaded(loader, false));
        Assert.True(Module.EnsureLoaded(loader, true));
        Module.DeleteLoader(loader, 1);
    }
}
