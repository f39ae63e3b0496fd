/*
 * Exercises the module's std::string and std::vector helpers against the byte layouts in
 * std/NativeTypes.cs. Strings move from an inline buffer to the heap, vectors of EMailTag are
 * filled with copies that own their text, CopyBackward moves overlapping ranges, and copying a
 * locale adds a facet reference. Tag builds an EMailTag by constructing all eleven strings and
 * setting the second one as the display name.
 */
using System;
using MapiEmail;
using Xunit;

// The module keeps pointers in 4-byte ints, so every object here lives in memory from Module.@new.
public unsafe class StdTests
{
    /// <summary>
    /// This is 44 characters, more than the 16 bytes between the inline text at offset 4 and the
    /// size at 20, so it forces heap storage.
    /// </summary>
    private const string LongName = "a display name longer than the inline buffer";

    private static std.basic_string* DisplayName(EMailTag* tag) => (std.basic_string*)tag + 1;

    private static EMailTag* Tag(EMailTag* at, string displayName)
    {
        // Each string is constructed first so that the later assign, copy and tidy calls start
        // from a valid empty string.
        for (var i = 0; i < 11; i++) Module.StringConstruct((std.basic_string*)at + i);
        Module.StringAssign(DisplayName(at), Native.Text(displayName));
        return at;
    }

    [Fact]
    public void StringsGoToTheHeapWhenTheyOutgrowTheInlineBuffer()
    {
        var text = Module.StringConstruct((std.basic_string*)Module.@new((uint)sizeof(std.basic_string)));
        Module.StringAssign(text, Native.Text("short"));
        // Short text stays inline, so its data pointer is the struct address plus 4.
        Assert.True((byte*)text + 4 == Module.StringCStr(text));
        Assert.Equal("short", new string(Module.StringCStr(text)));

        Module.StringAssign(text, Native.Text(LongName));
        Assert.False((byte*)text + 4 == Module.StringCStr(text));
        Assert.Equal(LongName, new string(Module.StringCStr(text)));

        // The source points 2 bytes into the string's own text and so overlaps the destination;
        // the result must be the name without its first two characters, 42 in size.
        Module.StringAssign(text, Module.StringCStr(text) + 2);
        Assert.Equal(LongName.Substring(2), new string(Module.StringCStr(text)));
        Assert.Equal((uint)LongName.Length - 2, Module.StringSize(text));

        // Tidying an already emptied string a second time must still leave an empty, readable
        // string.
        Module.StringTidy(text);
        Module.StringTidy(text);
        Assert.Equal("", new string(Module.StringCStr(text)));
    }

    [Fact]
    public void VectorFillsCopiesThatOwnTheirTextAndTidiesThem()
    {
        var vector = (std.vector*)Module.@new((uint)sizeof(std.vector));
        // A request for 0 elements returns false and leaves capacity at 0.
        Assert.False(Module.VectorBuy(vector, 0));
        Assert.Equal(0u, Module.VectorCapacity(vector));

        var value = Tag((EMailTag*)Module.@new((uint)sizeof(EMailTag)), LongName);
        Assert.True(Module.VectorBuy(vector, 3));
        // Reads the first pointer at offset 4 and stores VectorFill's returned end as the last
        // pointer at offset 8, so VectorSize reports 3.
        var first = (EMailTag*)*(int*)((byte*)vector + 4);
        *(int*)((byte*)vector + 8) = (int)Module.VectorFill(vector, first, 3, value);
        Assert.Equal(3u, Module.VectorSize(vector));
        for (var i = 0; i < 3; i++)
        {
            // Each element's text sits at a different address from value's, so every copy owns its
            // text.
            Assert.False(Module.StringCStr(DisplayName(value)) == Module.StringCStr(DisplayName(first + i)));
            Assert.Equal(LongName, new string(Module.StringCStr(DisplayName(first + i))));
        }

        Module.VectorTidy(vector);
        Assert.Equal(0u, Module.VectorSize(vector));
        // Tidy frees only the elements; value, which they were filled from, keeps its text.
        Assert.Equal(LongName, new string(Module.StringCStr(DisplayName(value))));
        // 4628198 elements of 928 bytes total 4,294,967,744 bytes, just past 2^32, and VectorBuy
        // throws.
        Assert.Throws<InvalidOperationException>(() => Module.VectorBuy(vector, 4628198));
    }

    [Fact]
    public void CopyBackwardMovesOverlappingRangesWhole()
    {
        var tags = (EMailTag*)Module.@new(4 * (uint)sizeof(EMailTag));
        for (var i = 0; i < 4; i++) Tag(tags + i, LongName + i);

        // Copies tags 0 to 2 so that they end at tags+4, overlapping the source; the return is the
        // new first element, tags+1.
        Assert.True(tags + 1 == Module.CopyBackward(tags, tags + 3, tags + 4));
        for (var i = 1; i < 4; i++) Assert.Equal(LongName + (i - 1), new string(Module.StringCStr(DisplayName(tags + i))));
    }

    [Fact]
    public void LocaleCopyAddsAReferenceToItsFacet()
    {
        // The second int holds the facet's reference count, starting at 1; the copy must share the
        // facet pointer and raise that count to 2.
        var facet = (int*)Module.@new(8);
        facet[1] = 1;
        var locale = (std.locale*)Module.@new((uint)sizeof(std.locale));
        *(int*)locale = (int)facet;
        var copy = (std.locale*)Module.@new((uint)sizeof(std.locale));
        Module.LocaleCopyConstruct(copy, locale);
        Assert.Equal((int)facet, *(int*)copy);
        Assert.Equal(2, facet[1]);
    }
}
