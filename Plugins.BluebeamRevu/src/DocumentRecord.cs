/*
 * Holds one parsed metadata entry; every value is set once in the constructor and exposed through
 * read-only properties.
 */
using System;

class DocumentRecord
{
    private readonly string _folderPath;
    private readonly string _fileName;
    private readonly DateTime _lastWriteTime;
    private readonly int _index;
    private readonly string _title;
    private readonly string _description;

    public string FolderPath => _folderPath;
    public string FileName => _fileName;
    public DateTime LastWriteTime => _lastWriteTime;
    public int Index => _index;
    public string Title => _title;
    public string Description => _description;

    /// <summary>
    /// ReadDocument passes, in order, the folder, the file name, the tick-based time, the index,
    /// the string read after the index as title, and the trimmed description.
    /// </summary>
    public DocumentRecord( string folderPath, string fileName, DateTime lastWriteTime, int index, string title, string description )
    {
        _folderPath = folderPath;
        _fileName = fileName;
        _lastWriteTime = lastWriteTime;
        _index = index;
        _title = title;
        _description = description;
    }
}
