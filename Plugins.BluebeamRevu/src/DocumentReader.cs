/*
 * Parses the metadata file in stream order: a header that carries the document count, then for
 * each document a skipped prefix and its fields. Every string is length-prefixed, as
 * BinaryReader.ReadString expects.
 */
using System;
using System.IO;
using System.Linq;

internal static class DocumentReader
{
    public static DocumentRecord[] ReadAll( BinaryReader reader )
    {
        reader.ReadUInt32();

        reader.ReadUInt32();

        var documentCount = reader.ReadUInt32(); // Amount of document

        reader.ReadInt64();

        // ToArray runs the lambda once per document, in order, and each read depends on the stream
        // position the previous one left.
        return Enumerable.Range( 1, (int)documentCount ).Select( _ =>
        {
            reader.ReadInt64();
            reader.ReadBoolean();
            return ReadDocument( reader );
        } ).ToArray();
    }

    private static DocumentRecord ReadDocument( BinaryReader reader )
    {
        var fileFolder = reader.ReadString(); // Directory
        var fileName = reader.ReadString();

        // The Int64 is taken as DateTime ticks.
        var dateTime = new DateTime( reader.ReadInt64() );

        var index = reader.ReadInt32();
        var version = reader.ReadString();

        var description = reader.ReadString().Trim();

        return new DocumentRecord( fileFolder, fileName, dateTime, index, version, description );
    }
}
