/*
 * Supplies documents for Brave from one major version upward: GetDocument checks process name and
 * version, then delegates to Brave92Automation. Exceptions from the automation walk are logged
 * through the injected logger and produce a null result.
 */
using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.FullCache, CallOrder = 3)]
    public class Brave92UrlRetreiver : IDocumentRetreiver
    {
        private readonly ILogger<Brave89UrlRetreiver> logger;
        private readonly Brave92Automation automation;

        public Brave92UrlRetreiver(ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<Brave89UrlRetreiver>();
            automation = new Brave92Automation(loggerFactory);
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
                    logger.LogError(ex, StringDecoder.DecodeString(25879));
                }
            }

            return null;
        }

        /// <summary>
        /// Only a lower bound applies, starting exactly where Brave89UrlRetreiver's upper bound
        /// stops; a null version fails the lifted comparison.
        /// </summary>
        static bool IsSupportedVersion(string processName, int? majorVersion, string windowTitle)
        {
            if (!b.ao(processName))
                return false;
            return majorVersion >= g.bp(14);
        }
    }
}
