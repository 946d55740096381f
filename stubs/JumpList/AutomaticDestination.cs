// Stand-in for a jump-list reader library: reads one program's jump list, the recent files that
// Windows keeps for it in a "*.automaticDestinations-ms" file under the user's
// Recent\AutomaticDestinations folder. A real jump list is a binary compound file that names its
// program only through the id in its file name; this stand-in reads a plain text form instead:
//   first line: the full path of the program the jump list belongs to
//   each further line: the full path of one recent file, the most recent first
// Empty lines are skipped.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JumpList.Automatic
{
    public class AutomaticDestination
    {
        public AutomaticDestination(string sourceFile)
        {
            var lines = File.ReadAllLines(sourceFile).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
            ApplicationPath = lines.FirstOrDefault();
            RecentFiles = lines.Skip(1).ToList();
        }

        /// <summary>The program the jump list belongs to.</summary>
        public string ApplicationPath { get; }

        /// <summary>Full paths of the recent files, the most recent first.</summary>
        public IReadOnlyList<string> RecentFiles { get; }
    }
}
