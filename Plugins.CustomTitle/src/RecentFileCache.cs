using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// The document found for the last application window (process, window and title), kept while
    /// that window stays the same, and the number of jump-list look-ups for it that found no recent
    /// file.
    /// </summary>
    public class RecentFileCache
    {
        private const int JumpListFileRetries = 3;
        private (string ProcessName, int? ProcessId, nint WindowHandle, string WindowTitle) _window;
        private DocumentInfo _document;
        private int _jumpListFileMisses;

        /// <summary>The document cached for this window, or null; another window clears the cache.</summary>
        public DocumentInfo GetOrClearFromCache(ApplicationInfo application)
        {
            if (_window == WindowOf(application)) return _document;

            _window = WindowOf(application);
            _document = null;
            _jumpListFileMisses = 0;
            return null;
        }

        public void Cache(ApplicationInfo application, DocumentInfo document)
        {
            _window = WindowOf(application);
            _document = document;
        }

        /// <summary>Counts a look-up that found no recent file (when increment is true) and tells
        /// whether the window's retries are spent.</summary>
        public bool CheckJumpListFileRetryExceeded(bool increment)
        {
            if (increment) _jumpListFileMisses++;
            return _jumpListFileMisses >= JumpListFileRetries;
        }

        public void Clear()
        {
            _window = default;
            _document = null;
            _jumpListFileMisses = 0;
        }

        private static (string, int?, nint, string) WindowOf(ApplicationInfo application) =>
            (application.ProcessName, application.ProcessId, application.WindowHandle, application.WindowTitle);
    }
}
