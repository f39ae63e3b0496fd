/*
 * Implements IStaticBrowser by keeping the zafDHtmlDialog pointer passed to its constructor in a
 * public field.
 */
using Intuit.Engine.ProTaxClientChecklist.Model;

public class zStaticBrowser : IStaticBrowser
{
    public unsafe zStaticBrowser(zafDHtmlDialog* pBrowser)
    {
        fpBrowser = pBrowser;
    }

    public unsafe zafDHtmlDialog* fpBrowser;
}
