using System;
using UIAComWrapper;

namespace Plugins.Common
{
    /// <summary>One link of an automation path: an element of a control type that passes an optional test.</summary>
    public class AutomationNodeRule
    {
        private readonly Func<AutomationElement, bool> test;

        public AutomationNodeRule(ControlType controlType, Func<AutomationElement, bool> test = null)
        {
            ControlType = controlType;
            this.test = test;
        }

        public ControlType ControlType { get; }

        public bool IsMetBy(AutomationElement element)
        {
            return element.Current.ControlType == ControlType && (test == null || test(element));
        }
    }
}
