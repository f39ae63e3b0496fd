/*
 * Checks NativeBuffer, whose first int holds a text pointer, through copy and release, and checks
 * that zStaticBrowser keeps the dialog pointer it was built with.
 */
using System;
using System.Linq;
using ATL;
using Xunit;

public unsafe class AtlTests
{
    [Fact]
    public void CopyOwnsItsTextAndReleaseEmptiesIt()
    {
        var source = (NativeBuffer*)Module.@new((uint)sizeof(NativeBuffer));
        var target = (NativeBuffer*)Module.@new((uint)sizeof(NativeBuffer));
        *(int*)source = (int)Native.Text("text");
        NativeBuffer.CopyFrom(target, source);
        // A different pointer shows that CopyFrom made its own copy of the text rather than
        // sharing the source's.
        Assert.NotEqual(*(int*)source, *(int*)target);
        Assert.Equal("text", new string((sbyte*)*(int*)target));

        NativeBuffer.Release(target);
        // Release leaves the pointer at 0.
        Assert.Equal(0, *(int*)target);
        *(int*)source = 0;
        // A source pointer of 0 must copy through as 0, so the target stays empty.
        NativeBuffer.CopyFrom(target, source);
        Assert.Equal(0, *(int*)target);
    }

    [Fact]
    public void BrowserKeepsItsDialogPointer()
    {
        var dialog = default(zafDHtmlDialog);
        var browser = new zStaticBrowser(&dialog);
        Assert.True(&dialog == browser.fpBrowser);
        Assert.Contains("IStaticBrowser", browser.GetType().GetInterfaces().Select(type => type.Name));
    }
}
