using System;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common
{
    /// <summary>
    /// A chain of elements in a window's automation tree: the first is a child of the window's element
    /// and meets the first rule, each next one is a child of the one before and meets the next rule.
    /// </summary>
    public class AutomationPath
    {
        private readonly AutomationNodeRule[] rules;
        private readonly ILogger logger;
        private readonly bool logMisses;

        public AutomationPath(AutomationNodeRule[] rules, ILogger logger, bool logMisses)
        {
            this.rules = rules;
            this.logger = logger;
            this.logMisses = logMisses;
        }

        public bool TestPath(nint windowHandle)
        {
            return Find(windowHandle) != null;
        }

        /// <summary>The value text of the element at the chain's end, or null.</summary>
        public string GetTextValue(nint windowHandle)
        {
            var element = Find(windowHandle);
            if (element == null || !element.TryGetCurrentPattern(ValuePattern.Pattern, out var pattern))
                return null;
            return ((ValuePattern)pattern).Current.Value;
        }

        private AutomationElement Find(nint windowHandle)
        {
            var window = AutomationElement.FromHandle(windowHandle);
            var met = 0;
            var found = window == null ? null : Find(window, 0, ref met);
            if (found == null && logMisses)
                logger.LogDebug("Automation path: {Met} of {Count} rules met in window {WindowHandle}", met, rules.Length, windowHandle);
            return found;
        }

        /// <summary>The end of a chain below element that meets the rules from index on; met counts the most rules met.</summary>
        private AutomationElement Find(AutomationElement element, int index, ref int met)
        {
            met = Math.Max(met, index);
            if (index == rules.Length)
                return element;
            foreach (AutomationElement child in element.FindAll(TreeScope.Children, Condition.TrueCondition))
            {
                if (!rules[index].IsMetBy(child))
                    continue;
                var found = Find(child, index + 1, ref met);
                if (found != null)
                    return found;
            }

            return null;
        }
    }
}
