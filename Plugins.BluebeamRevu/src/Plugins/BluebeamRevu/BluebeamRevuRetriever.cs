/*
 * Maps a Revu window to a document: it parses a project name from the window title, loads that
 * major version's metadata file into a cache, and looks the name up to build the document info.
 * Both dictionaries are keyed by major version and change together, because the stored write time
 * decides whether the file is read again. Failures are logged and give null or empty results
 * instead of throwing.
 */
using System;
using System.Text.RegularExpressions;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.BluebeamRevu
{
    [DocumentRetreiver( DocumentCacheOption = DocumentCacheOption.Off )]
    public class BluebeamRevuRetriever : DocumentRetreiverBase
    {
        /// <summary>
        /// UTC write time of each version's file when it was last parsed; a key that is absent
        /// reads as default(DateTime).
        /// </summary>
        private readonly Dictionary<int, DateTime> _productMetadataLastWriteTimes = new Dictionary<int, DateTime>();
        /// <summary>
        /// For each version, records keyed by file name without extension; an empty dictionary
        /// marks a file that was missing or unreadable.
        /// </summary>
        private readonly Dictionary<int, ReadOnlyDictionary<string, DocumentRecord>> _productMetadata = new Dictionary<int, ReadOnlyDictionary<string, DocumentRecord>>();

        /// <summary>
        /// Matches revu.exe or bluebeamcloud.exe in any case; a null process name counts as no
        /// match.
        /// </summary>
        protected override bool CheckForProcess( ApplicationInfo application )
        {
            var sProcessName = application.ProcessName;
            if ( !(sProcessName?.IsAnyOfIgnoringCase( "revu.exe", "bluebeamcloud.exe" ) ?? false) )
            {
                return false;
            }

            return true;
        }

        protected override DocumentInfo GetDocumentInfo( ApplicationInfo application )
        {
            if ( application.ProductMajorPart == null ) return null;

            try
            {
                var sWindowTitle = GetProjectPath( application.WindowTitle );

                if ( sWindowTitle == null ) return null;

                UpdateMetadata( application.ProductMajorPart.Value );

                // A trailing asterisk on the parsed title is stripped before lookup; if either
                // dictionary is absent, there is no match.
                if ( _productMetadata.GetValueOrDefault( application.ProductMajorPart.Value )?.GetValueOrDefault( sWindowTitle.TrimEnd( '*' ) ) is { } metadata )
                {
                    return CreateDocumentInfo( metadata );
                }

                ApplicationLog.WriteInfo( $"Can't find project \"{sWindowTitle}\" in metadata." );
            }
            catch ( Exception ex )
            {
                // Any failure from parsing, file access or lookup is logged, and the call returns
                // null.
                ApplicationLog.WriteError( ex );
            }

            return null;
        }

        private string GetProjectPath( string windowTitle )
        {
            if ( string.IsNullOrEmpty( windowTitle ) )
            {
                return null;
            }

            // Finds the leftmost match with a greedy group, so "Revu - A - B - C" captures "A -
            // B", the text before the last " - ".
            const string sItemInCollection_Regex = @"-\s(.+)\s-\s[^-]+$";
            // Tried only when the first pattern fails; "Revu - A+B" captures "A".
            const string sStandaloneItem_Regex = @"-\s(.+)\+[^-]+$";

            return GetMatch( sItemInCollection_Regex ) ??
                   GetMatch( sStandaloneItem_Regex );

            string GetMatch( string pattern )
            {
                try
                {
                    // Group 1 is trimmed; a regex error is logged and counts as no match.
                    return Regex.Match( windowTitle, pattern ) is { Success: true, Groups.Count: >= 2 } matchResult
                        ? matchResult.Groups.Cast<Group>().Skip(1).Select(g => g.ToString().Trim()).FirstOrDefault()
                        : null;
                }
                catch ( Exception ex )
                {
                    ApplicationLog.WriteError( ex );
                    return null;
                }
            }
        }
        

        private void UpdateMetadata( int iProductMajorPart )
        {
            var oMetadataFile = new FileInfo( GetProductMetadataPath( iProductMajorPart ) );

            if ( !oMetadataFile.Exists )
            {
                // A missing file is logged once per version, because the empty entry stops later
                // logs; once the file appears, its write time differs from default(DateTime), so
                // it is read.
                if ( !_productMetadata.ContainsKey( iProductMajorPart ) )
                {
                    ApplicationLog.WriteError( $"Can't find metadata file \"{oMetadataFile.FullName}\"." );

                    _productMetadata.Add( iProductMajorPart, ReadOnlyDictionary<string, DocumentRecord>.Empty );
                }

                return;
            }

            // Skips re-reading while the file's write time is unchanged.
            if ( _productMetadata.GetValueOrDefault( iProductMajorPart ) is not null &&
                 oMetadataFile.LastWriteTimeUtc == _productMetadataLastWriteTimes.GetValueOrDefault( iProductMajorPart ) )
            {
                return;
            }

            // Records whose file names differ only in extension share a key, such as "Plan.pdf"
            // and "Plan.dwg" as "Plan"; only the one with the newest LastWriteTime is kept.
            _productMetadata[ iProductMajorPart ] = ReadMetadataContent( oMetadataFile )
                                                   .Select( x => new KeyValuePair<string, DocumentRecord>( Path.GetFileNameWithoutExtension( x.FileName ), x ) )
                                                   .GroupBy( x => x.Key )
                                                   .Select( x => x.OrderByDescending( v => v.Value.LastWriteTime ).First() )
                                                   .ToReadOnlyDictionary( x => x.Key, x => x.Value );

            // Stored even when reading failed, so a bad file is not read again until it changes.
            _productMetadataLastWriteTimes[ iProductMajorPart ] = oMetadataFile.LastWriteTimeUtc;
        }

        private DocumentRecord[] ReadMetadataContent( FileInfo oFile )
        {
            try
            {
                using ( var oFileStream = oFile.OpenRead() )
                {
                    using ( var oReader = new BinaryReader( oFileStream ) )
                    {
                        return DocumentReader.ReadAll( oReader );
                    }
                }
            }
            catch ( Exception ex )
            {
                ApplicationLog.WriteError( $"Failed to read \"{oFile.FullName}\".", ex );
                return Array.Empty<DocumentRecord>();
            }
        }

        private DocumentInfo CreateDocumentInfo( DocumentRecord document )
        {
            return new DocumentInfo
            {
                DocumentGroupName = document.FileName,
                DocumentName = Path.Combine( document.FolderPath, document.FileName ),
                DocumentType = "PROJECT",
            };
        }

        /// <summary>
        /// For major version 20 this gives Revu.20\PRMMetadata.dat under the common application
        /// data folder.
        /// </summary>
        private string GetProductMetadataPath( int iProductMajorPart )
        {
            var sBasePath = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );
            var sProductFileFolder = $"Revu.{iProductMajorPart}";
            const string sMetadataFileName = "PRMMetadata.dat";

            return Path.Combine( Path.Combine( sBasePath, sProductFileFolder ), sMetadataFileName );
        }
    }
}
