/*
 * Serves strings by integer id from a table built once, on first use, from an embedded resource
 * stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringDecoder
{
    public static string DecodeString(int id)
    {
        return StringTable.Instance.GetEntry(id);
    }

    public static string XorDecode(int key)
    {
        char[] chars = "".ToCharArray();
        int index = chars.Length;
        while (--index >= 0)
        {
            chars[index] = (char)(chars[index] ^ 104 ^ key);
        }
        return new string(chars);
    }

    private sealed class StringTable
    {
        /// <summary>
        /// Must stay above Instance: static initializers run in text order, so the constructor
        /// would otherwise find a null delegate.
        /// </summary>
        private static readonly StringDecoderDelegate decoder = XorDecode;
        public static readonly StringTable Instance = new StringTable();
        private Dictionary<int, string> entries;

        private StringTable()
        {
            Stream stream = x.ed(Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder(0)));
            long length = stream.Length;
            BinaryReader reader = new BinaryReader(stream);
            entries = new Dictionary<int, string>();
            while (stream.Position < length)
            {
                // The key uses the offset before ReadString advances it, so an entry at offset 0
                // gets (0 + 53) ^ 25647 = 25626; a duplicate key makes Add throw.
                entries.Add(((int)stream.Position + 53) ^ 25647, reader.ReadString());
            }
        }

        public string GetEntry(int id)
        {
            // An id that is not in the table throws KeyNotFoundException.
            return entries[id];
        }
    }

    private delegate string StringDecoderDelegate(int key);
}
