/*
 * Calls the library's entry points in a fixed order and prints each result, so repeated calls and
 * their effects show up side by side: minitialize twice, then one CMapiLoader that loads twice and
 * is disposed twice, then a zStaticBrowser built on a real dialog and on null, and mterminate
 * last.
 */
using System;
using System.Linq;
using MapiEmail;

// Plays the host program: calls each public job of the library in turn and prints what it returns.
internal static unsafe class Program
{
    private static void Main()
    {
        Console.WriteLine($"minitialize(): {ManagedWrapper.minitialize()}");
        // The second call shows what minitialize returns once it has already run.
        Console.WriteLine($"minitialize() again: {ManagedWrapper.minitialize()}");

        var loader = new CMapiLoader();
        Console.WriteLine($"LoadEmails(): {loader.LoadEmails()}");
        Console.WriteLine($"LoadEmails() again: {loader.LoadEmails()}");
        loader.Dispose();
        // The second Dispose is deliberate; reaching the next line shows that it returned.
        loader.Dispose();
        Console.WriteLine("Dispose() twice: done");

        var dialog = default(zafDHtmlDialog);
        foreach (var pointer in new[] { (IntPtr)(&dialog), IntPtr.Zero })
        {
            var browser = new zStaticBrowser((zafDHtmlDialog*)pointer);
            // Lists the interfaces that the type implements, which AtlTests expects to include
            // IStaticBrowser.
            var interfaces = string.Join(", ", browser.GetType().GetInterfaces().Select(type => type.Name));
            Console.WriteLine($"zStaticBrowser(0x{pointer.ToInt64():x}): keeps 0x{((IntPtr)browser.fpBrowser).ToInt64():x}, is {interfaces}");
        }

        Console.WriteLine($"mterminate(): {ManagedWrapper.mterminate()}");
    }
}
