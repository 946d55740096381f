/*
 * Turns a window title into a custom document group and name by applying per-process regex rules
 * read from two semicolon-separated text files. The rules array is built lazily on the first
 * GetDocument call, with local rules first and common ones after. The first read of the local path
 * also starts a watcher, and its Changed event clears the rules and the result cache so both files
 * are reread. GetDocument answers from RecentFileCache when it can. Otherwise it tries each rule
 * for the process in order and returns the first one that yields a non-empty group. A single lock
 * serializes lookups, reloads and disposal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Logging;
using System.IO;
using System.Text;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Cached, CallOrder = 11)]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "used via attr `DocumentRetreiver`")]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        /// <summary>
        /// Folder for CustomTitleRulesCommon.txt, which is read after the local file, so its rules
        /// are tried after local ones for the same process.
        /// </summary>
        private readonly string _commonRulesDir;
        private readonly string _localRulesDir;
        private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
        private readonly RecentFileCache _recentFileCache;
        /// <summary>
        /// Guards _rules, _watcher and the result cache; GetDocument, Dispose and OnRulesChanged
        /// all take it, and the watcher is created while it is held, through LocalRulesFilePath.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Null until LocalRulesFilePath is first read, and again after Dispose.
        /// </summary>
        private CustomTitleFileWatcher _watcher;
        private string _localRulesFilePath;
        private string _commonRulesFilePath;
        /// <summary>
        /// Null means not loaded yet; OnRulesChanged resets it so the next Rules access rereads
        /// both files.
        /// </summary>
        private RuleEntry[] _rules;

        private string LocalRulesFilePath
        {
            get
            {
                // Only the local path gets a watcher. The field is assigned before InitWatcher,
                // which reads this property again; that second read sees a non-null path and
                // returns it instead of recursing. The path stays set after a reload, so later
                // reloads do not create a new watcher.
                if (this._localRulesFilePath == null)
                {
                    this._localRulesFilePath = this.GetLocalRulesFilePath();
                    this.InitWatcher();
                }

                return this._localRulesFilePath;
            }
        }

        private string CommonRulesFilePath => (this._commonRulesFilePath ??= this.GetCommonRulesFilePath());

        /// <summary>
        /// Union keeps local entries ahead of common ones. RuleEntry does not override equality, so
        /// Union compares references and drops no identical lines that appear in both files.
        /// </summary>
        private RuleEntry[] Rules => (this._rules ??=
            ReadRules(this.LocalRulesFilePath).Union(ReadRules(this.CommonRulesFilePath)).ToArray());

        public string GetCommonRulesFilePath()
        {
            return Path.Combine(this._commonRulesDir, "CustomTitleRulesCommon.txt");
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(this._localRulesDir, "CustomTitleRulesLocal.txt");
        }

        /// <summary>
        /// Only stores the arguments; no file is read and no watcher started until the first
        /// GetDocument.
        /// </summary>
        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir,
            JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            this._commonRulesDir = commonRulesDir;
            this._localRulesDir = localRulesDir;
            this._jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            this._recentFileCache = new RecentFileCache();
        }

        /// <summary>
        /// Returns null when the cache misses and no rule for the process yields a non-empty group
        /// name; a rule whose replacement pattern does not match is skipped and the next one is
        /// tried.
        /// </summary>
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            lock (this._lock)
            {
                if (this.Rules != null)
                {
                    // A non-null result from RecentFileCache is returned before any regex runs.
                    var cached = this._recentFileCache.GetOrClearFromCache(application);
                    if (cached != null) return cached;

                    // Process names compare ordinal and case-insensitive, so a rule for "NOTEPAD"
                    // matches process "notepad". Rules run in file order, local first.
                    foreach (var rule in this.Rules.Where(x => string.Equals(application.ProcessName, x.ProcessName, StringComparison.OrdinalIgnoreCase)))
                    {
                        var documentGroupName = ""; // Std group regex
                        var documentName = ""; // Std name regex
                        // With a replacement, the group name is the whole title with each match
                        // rewritten, not only the captured text. Example: title "Report.docx -
                        // Word", pattern "(.*) - Word", replacement "$1" gives "Report.docx";
                        // pattern "Word" with replacement "Excel" gives "Report.docx - Excel".
                        if (rule.GroupReplacement != null)
                        {
                            if (this.TryReplace(application.WindowTitle, rule.GroupPattern, rule.GroupReplacement, out var replaced))
                            {
                                documentGroupName = replaced;
                            }
                            else
                            {
                                // No match at all means this rule does not apply, so the loop
                                // moves on rather than using the unchanged title.
                                continue;
                            }
                        }
                        else
                        {
                            // Without a replacement, the first capture group whose trimmed text is
                            // non-empty becomes the group name. A pattern without groups, or one
                            // that fails to match, leaves the name empty, and the empty check
                            // below then passes on to the next rule.
                            var match = Regex.Match(application.WindowTitle, rule.GroupPattern); // Std group regex match
                            if (match.Success && match.Groups.Count >= 2) // Match.Groups[0] is default, so 1+ is our value
                                // Several groups might be present, cycling until the first one that is not empty
                                for (var i = 1; i < match.Groups.Count; i++)
                                {
                                    documentGroupName = match.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(documentGroupName))
                                        break;
                                }
                        }

                        // Same two modes as the group pattern, applied to the full title. A failed
                        // replacement skips the rule; a failed plain match leaves the name empty
                        // but keeps the rule.
                        if (rule.DocumentPattern != null) // Std name regex
                        {
                            if (rule.DocumentReplacement != null)
                            {
                                if (this.TryReplace(application.WindowTitle, rule.DocumentPattern, rule.DocumentReplacement,
                                        out var replaced))
                                {
                                    documentName = replaced;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                var match = Regex.Match(application.WindowTitle, rule.DocumentPattern); // Std name regex match
                                if (match.Success &&
                                    match.Groups.Count >= 2) // Match.Groups[0] is default, so 1+ is our value
                                    // Several groups might be present, cycling until the first one that is not empty
                                    for (var i = 1; i < match.Groups.Count; i++)
                                    {
                                        documentName = match.Groups[i].ToString().Trim();
                                        if (!string.IsNullOrEmpty(documentName))
                                            break;
                                    }
                            }
                        }
                        else // if regex for name is not defined, document name equals group name
                        {
                            documentName = documentGroupName;
                        }

                        // If document was found
                        if (!string.IsNullOrEmpty(documentGroupName))
                        {
                            // With jump lists enabled, a non-null recent file found for the group
                            // name replaces the regex document name.
                            if (this._jumpListRecentFileRetriever.IsEnabled)
                            {
                                // Reading Value requires ProcessId to be set; a null id throws
                                // InvalidOperationException out of GetDocument.
                                var (recentFile, checkedFileExist) = this._jumpListRecentFileRetriever.GetRecentFilePathDocument(documentGroupName, application.ProcessId.Value);
                                var document = new DocumentInfo
                                {
                                    DocumentGroupName = documentGroupName,
                                    DocumentName = recentFile ?? documentName,
                                    DocumentType = "custom"
                                };
                                // The document is cached only when the retriever reports that it
                                // checked for the file and either found one or
                                // CheckJumpListFileRetryExceeded(true) returns true; otherwise it
                                // is returned uncached, so a later call asks the jump list again.
                                if (checkedFileExist)
                                {
                                    if (recentFile != null || this._recentFileCache.CheckJumpListFileRetryExceeded(true))
                                    {
                                        this._recentFileCache.Cache(application, document);
                                    }
                                }                                                     

                                return document;
                            }
                            else
                            {
                                var document = new DocumentInfo
                                {
                                    DocumentGroupName = documentGroupName,
                                    DocumentName = documentName,
                                    DocumentType = "custom"
                                };
                                // Without jump lists every found document is cached.
                                this._recentFileCache.Cache(application, document);
                                return document;
                            }
                        }
                    }
                }
            }

            // Reached when no rule produced a group name, including when the rules files are
            // missing, empty or unreadable.
            return null;
        }

        /// <summary>
        /// Regex.Replace alone cannot tell a missed match from a replacement equal to the input, so
        /// the evaluator counts matches. match.Result expands $1, ${name} and similar tokens in the
        /// replacement for each match.
        /// </summary>
        private bool TryReplace(string input, string pattern, string replacement, out string replaced)
        {
            var counter = 0;
            replaced = Regex.Replace(input, pattern, (match) =>
            {
                counter++;
                return match.Result(replacement);
            });
            // True for one or more matches; replaced then holds the rewritten title.
            return counter > 0;
        }

        /// <summary>
        /// Takes the same lock as lookups and reloads; a second call finds _watcher null and does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            lock (this._lock)
            {
                this.DisposeWatcher();
            }
        }

        /// <summary>
        /// Any failure creating or starting the watcher is logged and swallowed; lookups still
        /// work, but edits to the local file then raise no reload.
        /// </summary>
        private void InitWatcher()
        {
            try
            {
                // Drops any earlier watcher first so two are never subscribed at once.
                this.DisposeWatcher();
                this._watcher = new CustomTitleFileWatcher(this.LocalRulesFilePath);
                this._watcher.Changed += this.OnRulesChanged;
                this._watcher.Start();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        /// <summary>
        /// Unsubscribes after Stop so the watcher's event no longer references this retriever.
        /// </summary>
        private void DisposeWatcher()
        {
            if (this._watcher != null)
            {
                this._watcher.Stop();
                this._watcher.Changed -= this.OnRulesChanged;
                this._watcher = null;
            }
        }

        private void OnRulesChanged(object sender, EventArgs e)
        {
            lock (this._lock)
            {
                // Taking the lock keeps a reload from clearing rules mid-lookup. Both files are
                // reread on the next GetDocument, and the window's cached document is dropped.
                this._rules = null;
                this._recentFileCache.Clear();
            }
        }

        /// <summary>
        /// Never returns null: a missing file leaves the text empty and gives an empty array, and
        /// any exception is logged and also gives an empty array. Example: "notepad;(.*) - Notepad"
        /// gives process "notepad", group pattern "(.*) - Notepad", and null document pattern and
        /// replacements, so the document name equals the group name.
        /// </summary>
        private static RuleEntry[] ReadRules(string path)
        {
            try
            {
                // Each line must be like "executable;titleRegex;documentRegex;titleReplacement;documentReplacement"
                var rulesText = "";
                // The existence check runs inside the action passed to IOHelper, so a missing file
                // leaves rulesText empty rather than throwing.
                IOHelper.PerformIOActionWithRetry(() =>
                {
                    if (File.Exists(path))
                        rulesText = File.ReadAllText(path, Encoding.UTF8);
                });

                // Lines are split on CR+LF or LF, and empty lines are dropped. Lines
                // starting with "#" are comments. Requiring a ';' past index 0 guarantees a
                // non-empty process name and a second field for x[1].
                return rulesText
                    .Split(new[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => !x.StartsWith("#") && x.IndexOfAny(new[] {';'}) > 0)
                    .Select(x => x.Split(';', StringSplitOptions.None))
                    .Select(x => new RuleEntry
                    {
                        ProcessName = x[0].Trim(),
                        GroupPattern = x[1].Trim(),
                        DocumentPattern = GetField(x, 2),
                        GroupReplacement = GetField(x, 3),
                        DocumentReplacement = GetField(x, 4)
                    })
                    .ToArray();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return new RuleEntry[0];
            }
        }

        /// <summary>
        /// Turns an absent, empty or whitespace-only field into null, which GetDocument treats as
        /// not set. Example: fields ["a", "b", "  "] give null for i = 2 and for i = 3. Trimming
        /// also means a pattern or replacement cannot start or end with a space.
        /// </summary>
        internal static string GetField(string[] source, int i)
        {
            // A line with fewer semicolons simply has fewer fields, so no index past the end is
            // read.
            if (source.Length <= i) return null;

            var current = source[i]?.Trim();
            return string.IsNullOrEmpty(current) ? null : current;
        }

        /// <summary>
        /// One parsed rule line; ProcessName and GroupPattern are always set, while the other three
        /// may be null.
        /// </summary>
        private class RuleEntry
        {
            public string ProcessName { get; set; } // executable
            public string GroupPattern { get; set; } // groupRegex
            public string DocumentPattern { get; set; } // documentRegex
            public string GroupReplacement { get; set; } // groupReplacement
            public string DocumentReplacement { get; set; } // documentReplacement
        }
    }
}
