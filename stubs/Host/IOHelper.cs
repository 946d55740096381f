// Stand-in for the host's file helper: runs a file action again when the file is briefly in use.
using System;
using System.IO;
using System.Threading;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        private const int Attempts = 5;
        private static readonly TimeSpan Pause = TimeSpan.FromMilliseconds(100);

        /// <summary>Runs the action, up to five times while it fails with an IOException; the last
        /// failure is thrown.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < Attempts)
                {
                    Thread.Sleep(Pause);
                }
            }
        }
    }
}
