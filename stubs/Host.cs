// Stand-in for the host program's types that this library plugs into; the host is not here.
using System.Runtime.InteropServices;

namespace Intuit.Engine.ProTaxClientChecklist.Model
{
    public interface IStaticBrowser { }
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
public struct zafDHtmlDialog { }
