using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Finds the full path of a document among the recent files of its program's jump list, which
    /// Windows keeps per program under the user's Recent\AutomaticDestinations folder.
    /// </summary>
    public class JumpListRecentFileRetriever
    {
        private const string JumpListPattern = "*.automaticDestinations-ms";
        private readonly Dictionary<string, AutomaticDestinationWithTimestamp> _jumpLists =
            new Dictionary<string, AutomaticDestinationWithTimestamp>(StringComparer.OrdinalIgnoreCase);
        private volatile bool _isEnabled;

        public bool IsEnabled => _isEnabled;

        public void SetIsEnabled(bool isEnabled)
        {
            _isEnabled = isEnabled;
        }

        private static string JumpListDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Windows", "Recent", "AutomaticDestinations");

        /// <summary>
        /// The full path of the most recent file named documentGroupName in the jump list of the
        /// process's program (null when there is none), and whether a jump list of that program was
        /// found to look in.
        /// </summary>
        public (string RecentFile, bool CheckedFileExist) GetRecentFilePathDocument(string documentGroupName, int processId)
        {
            try
            {
                var programPath = Process.GetProcessById(processId).MainModule?.FileName;
                if (programPath == null || !Directory.Exists(JumpListDir)) return (null, false);

                var jumpLists = Directory.GetFiles(JumpListDir, JumpListPattern)
                    .Select(Read)
                    .Where(x => string.Equals(x.ApplicationPath, programPath, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                if (jumpLists.Count == 0) return (null, false);

                var recentFile = jumpLists.SelectMany(x => x.RecentFiles)
                    .FirstOrDefault(x => string.Equals(Path.GetFileName(x), documentGroupName, StringComparison.OrdinalIgnoreCase));
                return (recentFile, true);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return (null, false);
            }
        }

        /// <summary>A jump list is read again only when its file has changed since the last read.</summary>
        private AutomaticDestination Read(string path)
        {
            var timestamp = File.GetLastWriteTimeUtc(path);
            if (!_jumpLists.TryGetValue(path, out var jumpList) || jumpList.Timestamp != timestamp)
            {
                jumpList = new AutomaticDestinationWithTimestamp(new AutomaticDestination(path), timestamp);
                _jumpLists[path] = jumpList;
            }

            return jumpList.AutomaticDestination;
        }
    }
}
