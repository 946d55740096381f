/*
 * Raises Changed when one settings file is created, changed, deleted or renamed, or when its
 * folder is renamed to or from its path. Start builds a FileSystemWatcher on the file's folder
 * filtered to its name and another on the parent folder for renames. Stop disposes both, and Start
 * calls Stop first. Callbacks arrive on other threads, go through the two
 * FileSystemEventHandler_Invoked overloads, compare paths case-insensitively, then call
 * FileOrDirectoryChanged.
 */
using System;
using System.IO;
using System.Threading;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {
        /// <summary>
        /// Guards both watcher fields across Start, Stop and the callbacks; Start's nested call to
        /// Stop re-enters it, which lock allows on the same thread.
        /// </summary>
        private readonly object _SyncObject;
        /// <summary>
        /// Starts as an empty delegate that no caller can remove, so invoking it never needs a null
        /// check.
        /// </summary>
        private EventHandler _Changed;
        private FileSystemWatcher _FilesWatcher;
        private FileSystemWatcher _DirectoriesWatcher;
        private readonly string _FilePath;
        private readonly string _FileName;
        private readonly string _DirectoryPath;
        private readonly string _ParentDirectoryPath;

        public event EventHandler Changed
        {
            // Retries the combine until CompareExchange finds _Changed still equal to the value it
            // read, so a handler added by another thread at the same moment is not lost.
            add
            {
                EventHandler originalValue;
                EventHandler eventHandler = _Changed;
                do
                {
                    originalValue = eventHandler;
                    EventHandler newValue = (EventHandler)Delegate.Combine(originalValue, value);
                    eventHandler = Interlocked.CompareExchange(ref _Changed, newValue, originalValue);
                } while (eventHandler != originalValue);
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that was never
            // added leaves the list unchanged.
            remove
            {
                EventHandler originalValue;
                EventHandler eventHandler = _Changed;
                do
                {
                    originalValue = eventHandler;
                    EventHandler newValue = (EventHandler)Delegate.Remove(originalValue, value);
                    eventHandler = Interlocked.CompareExchange(ref _Changed, newValue, originalValue);
                } while (eventHandler != originalValue);
            }
        }

        public CustomTitleFileWatcher(string path)
        {
            _SyncObject = new object();
            _Changed = delegate { };
            _FilePath = path;
            _FileName = Path.GetFileName(path);
            _DirectoryPath = Path.GetDirectoryName(_FilePath);
            // Parent of the settings folder, e.g. C:\a\b\s.json gives _DirectoryPath C:\a\b and
            // _ParentDirectoryPath C:\a; watching C:\a is what lets a rename of folder b be seen.
            _ParentDirectoryPath = Path.GetDirectoryName(_DirectoryPath);
        }

        public void Start()
        {
            lock (_SyncObject)
            {
                // Disposes any earlier watchers so calling Start twice doesn't leave two sets
                // raising events.
                Stop();
                try
                {
                    _FilesWatcher = new FileSystemWatcher(_DirectoryPath, _FileName);
                    _FilesWatcher.IncludeSubdirectories = false;
                    _FilesWatcher.Created += FileSystemEventHandler_Invoked;
                    _FilesWatcher.Changed += FileSystemEventHandler_Invoked;
                    _FilesWatcher.Deleted += FileSystemEventHandler_Invoked;
                    _FilesWatcher.Renamed += FileSystemEventHandler_Invoked;
                    _FilesWatcher.EnableRaisingEvents = true;

                    // If the file lies in a root folder, _ParentDirectoryPath is null and this
                    // constructor throws; the catch logs it and the file watcher keeps running
                    // alone.
                    _DirectoriesWatcher = new FileSystemWatcher(_ParentDirectoryPath);
                    _DirectoriesWatcher.IncludeSubdirectories = false;
                    // Renamed binds to the RenamedEventArgs overload, the more specific match, so
                    // renames get that method's checks.
                    _DirectoriesWatcher.Renamed += FileSystemEventHandler_Invoked;
                    _DirectoriesWatcher.EnableRaisingEvents = true;
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            }
        }

        public void Stop()
        {
            lock (_SyncObject)
            {
                if (_FilesWatcher != null)
                {
                    _FilesWatcher.EnableRaisingEvents = false;
                    _FilesWatcher.Deleted -= FileSystemEventHandler_Invoked;
                    _FilesWatcher.Renamed -= FileSystemEventHandler_Invoked;
                    _FilesWatcher.Dispose();
                    _FilesWatcher.Changed -= FileSystemEventHandler_Invoked;
                    _FilesWatcher.Created -= FileSystemEventHandler_Invoked;
                    _FilesWatcher = null;
                }
                if (_DirectoriesWatcher != null)
                {
                    _DirectoriesWatcher.EnableRaisingEvents = false;
                    _DirectoriesWatcher.Renamed -= FileSystemEventHandler_Invoked;
                    _DirectoriesWatcher.Dispose();
                    _DirectoriesWatcher = null;
                }
            }
        }

        private void FileSystemEventHandler_Invoked(object sender, FileSystemEventArgs e)
        {
            lock (_SyncObject)
            {
                // A callback already queued when Stop ran finds _FilesWatcher null and is dropped.
                if (_FilesWatcher != null)
                {
                    // Case-insensitive, so C:\A\S.JSON matches c:\a\s.json.
                    if (string.Compare(e.FullPath, _FilePath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Runs inside the lock, so subscribers hold _SyncObject while handling
                        // Changed and a Stop on another thread waits for them.
                        FileOrDirectoryChanged();
                    }
                }
            }
        }

        private void FileSystemEventHandler_Invoked(object sender, RenamedEventArgs e)
        {
            // Fires when the settings folder is renamed away from or back to its path while the
            // file exists under the new name, or when the settings file itself is renamed away or
            // another file is renamed onto it.
            if (string.Compare(e.OldFullPath, _DirectoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, _FileName)) ||
                string.Compare(e.FullPath, _DirectoryPath, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, _FileName)) ||
                string.Compare(e.OldFullPath, _FilePath, StringComparison.OrdinalIgnoreCase) == 0 ||
                string.Compare(e.FullPath, _FilePath, StringComparison.OrdinalIgnoreCase) == 0
                )
            {
                // Unlike the other overload, this one takes no lock and doesn't check whether the
                // watchers were stopped.
                FileOrDirectoryChanged();
            }
        }

        private void FileOrDirectoryChanged()
        {
            // The sender is this watcher and the arguments are EventArgs.Empty.
            _Changed(this, EventArgs.Empty);
        }
    }
}
