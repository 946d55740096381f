/*
 * Reads a Brave window's address text through a UI Automation path of four panes, a toolbar, a
 * group and an edit control, one pane deeper than Brave89Automation. TestRules checks that the
 * path exists, and GetDocumentFromProcess reads the edit's text, passes it through b.eh and wraps
 * a non-null result in a DocumentInfo.
 */
using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace Plugins.Brave
{
    public class Brave92Automation : IAutomationDocumentRetreiver
    {
        private readonly AutomationPath path;
        private readonly ILogger<Brave89Automation> logger;

        public Brave92Automation(ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<Brave89Automation>();
            var rules = new AutomationNodeRule[]
            {
                new(ControlType.Pane),
                new(ControlType.Pane),
                new(ControlType.Pane),
                new(ControlType.Pane),
                new(ControlType.ToolBar),
                new(ControlType.Group),
                new(ControlType.Edit)
            };
            path = new AutomationPath(rules, logger, true);
        }

        public bool TestRules(nint windowHandle)
        {
            logger.LogDebug(StringDecoder.DecodeString(25904));
            return path.TestPath(windowHandle);
        }

        /// <summary>
        /// Host gives the group name and the full string the document name; when b.eh returns null
        /// no document is produced, and automation exceptions reach the caller.
        /// </summary>
        public DocumentInfo GetDocumentFromProcess(nint windowHandle)
        {
            var uri = b.eh(path.GetTextValue(windowHandle));
            if (uri != null)
            {
                return new DocumentInfo
                {
                    DocumentGroupName = uri.Host,
                    DocumentName = uri.ToString(),
                    DocumentType = StringDecoder.DecodeString(26007)
                };
            }

            return null;
        }
    }
}
