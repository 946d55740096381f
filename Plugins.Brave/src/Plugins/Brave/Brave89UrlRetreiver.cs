/*
 * Supplies documents for one bounded range of Brave versions: GetDocument checks process name and
 * major version, then delegates to Brave89Automation. Any exception from the automation walk is
 * written to the application log and turned into a null result.
 */
using System;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.FullCache, CallOrder = 3)]
    public class Brave89UrlRetreiver : IDocumentRetreiver
    {
        private Brave89Automation automation;
        private ILogger<Brave89UrlRetreiver> logger;

        public Brave89UrlRetreiver(ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<Brave89UrlRetreiver>();
            automation = new Brave89Automation(loggerFactory);
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (
                IsSupportedVersion(
                    application.ProcessName,
                    application.ProductMajorPart,
                    application.WindowTitle
                )
            )
            {
                try
                {
                    return automation.GetDocumentFromProcess(application.WindowHandle);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts versions from g.bp(13) inclusive up to g.bp(14) exclusive; Brave92UrlRetreiver
        /// starts at g.bp(14) with the same name check, so one process matches at most one of the
        /// two retrievers, and a null version matches neither.
        /// </summary>
        static bool IsSupportedVersion(string processName, int? majorVersion, string windowTitle)
        {
            if (!b.ao(processName))
                return false;
            if (!(majorVersion >= g.bp(13)))
                return false;
            return majorVersion < g.bp(14);
        }
    }
}
