/*
 * Decides which of two status values a Brave window gets by reading its title through UI
 * Automation. GetApplicationStatus filters on process name and major version, then the handle
 * overload of IsPrivateWindow reads the window element's Name and passes it to the title overload.
 * That overload compares the title with a prefix obtained from the handle and a fixed suffix, and
 * only walks the nested automation path when the prefix matches.
 */
using System;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace Plugins.Brave
{
    [ApplicationStatusProvider(ApplicationStatusCacheOption = ApplicationStatusCacheOption.UseOnlyWindowHandle)]
    public class Brave70ApplicationStatusProvider : IApplicationStatusProvider
    {
        private readonly ILogger<Brave70ApplicationStatusProvider> logger;
        private readonly Brave70RussianClientAutomation russianClientAutomation;

        public Brave70ApplicationStatusProvider(ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<Brave70ApplicationStatusProvider>();
            russianClientAutomation = new Brave70RussianClientAutomation(loggerFactory);
        }


        /// <summary>
        /// Returns false when no element exists for the handle or its Name is null or empty; an
        /// exception from the title check is logged and also gives false, but FromHandle and the
        /// Name read sit outside the try.
        /// </summary>
        bool IsPrivateWindow(nint windowHandle)
        {
            AutomationElement element = AutomationElement.FromHandle(windowHandle);
            if (element == null || string.IsNullOrEmpty(element.Current.Name))
                return false;
            try
            {
                return this.IsPrivateWindow(windowHandle, element.Current.Name);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, StringDecoder.DecodeString(25756));
            }

            return false;
        }

        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            // A wrong process name or a null or too-low major version yields null, so this
            // provider reports no status.
            if (!IsSupportedVersion(process.ProcessName, process.ProductMajorPart))
                return null;
            return (ApplicationStatus)(IsPrivateWindow(windowHandle) ? g.bp(0) : g.bp(1));
        }

        bool IsPrivateWindow(nint windowHandle, string title)
        {
            var prefix = b.ao(windowHandle);
            if (prefix == null)
                return false;
            // Titles without the prefix are judged only by the fixed suffix, so the automation
            // walk below runs only for titles that start with the prefix.
            if (!title.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return title.EndsWith(StringDecoder.DecodeString(25947), StringComparison.OrdinalIgnoreCase);
            string rest = title.Substring(prefix.Length).Trim();
            if (IsRussianClient(windowHandle))
                return rest.EndsWith(StringDecoder.DecodeString(25947), StringComparison.OrdinalIgnoreCase);
            // Outside the Russian-client layout, a remainder matching the pattern counts as true
            // unless its first character is one of the two listed characters.
            if (Regex.IsMatch(rest, StringDecoder.DecodeString(26044)))
                return !rest[0].IsAnyOf(new[] { (char)g.bp(11), (char)g.bp(12) });
            return false;
        }

        static bool IsSupportedVersion(string processName, int? majorVersion)
        {
            if (!b.ao(processName))
                return false;
            // A null majorVersion makes the lifted comparison false, so the version is treated as
            // unsupported.
            return majorVersion >= g.bp(8);
        }

        bool IsRussianClient(nint windowHandle)
        {
            return russianClientAutomation.TestRules(windowHandle);
        }

        /// <summary>
        /// Recognises one window layout: three nested panes leading to a button whose Name equals a
        /// stored string; TestRules is true when that path is found under the window.
        /// </summary>
        public class Brave70RussianClientAutomation
        {
            private readonly AutomationPath path;
            private readonly ILogger<Brave70RussianClientAutomation> logger;

            public Brave70RussianClientAutomation(ILoggerFactory loggerFactory)
            {
                logger = loggerFactory.CreateLogger<Brave70RussianClientAutomation>();
                var rules = new[]
                {
                    new AutomationNodeRule(ControlType.Pane),
                    new AutomationNodeRule(ControlType.Pane),
                    new AutomationNodeRule(ControlType.Pane),
                    new AutomationNodeRule(
                        ControlType.Button,
                        e => e.Current.Name == StringDecoder.DecodeString(25820)
                    )
                };
                path = new AutomationPath(rules, logger, true);
            }

            public bool TestRules(nint windowHandle)
            {
                logger.LogDebug(StringDecoder.DecodeString(25689));
                return path.TestPath(windowHandle);
            }
        }
    }
}
