using System;
using System.IO;

// The part's hidden helpers and values (process name, version limits, title texts, address parsing,
// string resource). They stay hidden: each accessor throws, naming the hidden id.
internal static class b
{
    public static bool ao(string processName) => throw new NotSupportedException("b.ao");

    public static string ao(nint windowHandle) => throw new NotSupportedException("b.ao");

    public static Uri eh(string text) => throw new NotSupportedException("b.eh");
}

internal static class g
{
    public static int bp(int id) => throw new NotSupportedException($"g.bp({id})");
}

internal static class x
{
    public static Stream ed(Stream stream) => throw new NotSupportedException("x.ed");
}
