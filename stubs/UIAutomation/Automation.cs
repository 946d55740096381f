// Stand-in for UIAComWrapper, the wrapper of Windows UI Automation: a window's UI is an in-memory
// tree of elements (control type, name, value text, children), found by the window's handle.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UIAComWrapper
{
    public sealed class AutomationElement
    {
        private static readonly ConcurrentDictionary<nint, AutomationElement> windows = new();
        private readonly AutomationElement[] children;
        private readonly string value;

        /// <summary>An element; value is the text of its value pattern (it has none when null).</summary>
        public AutomationElement(ControlType controlType, string name, string value, params AutomationElement[] children)
        {
            Current = new AutomationElementInformation(controlType, name);
            this.value = value;
            this.children = children;
        }

        public AutomationElementInformation Current { get; }

        /// <summary>Makes element the UI of the window with that handle; null removes the window.</summary>
        public static void SetWindow(nint windowHandle, AutomationElement element)
        {
            if (element == null) windows.TryRemove(windowHandle, out _);
            else windows[windowHandle] = element;
        }

        /// <summary>The element of the window with that handle, or null when there is no such window.</summary>
        public static AutomationElement FromHandle(nint windowHandle) => windows.GetValueOrDefault(windowHandle);

        /// <summary>The element's children (the only scope and condition asked for).</summary>
        public AutomationElementCollection FindAll(TreeScope scope, Condition condition) => new(children);

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = pattern == ValuePattern.Pattern && value != null ? new ValuePattern(value) : null;
            return patternObject != null;
        }
    }

    public readonly struct AutomationElementInformation
    {
        public AutomationElementInformation(ControlType controlType, string name)
        {
            ControlType = controlType;
            Name = name;
        }

        public ControlType ControlType { get; }
        public string Name { get; }
    }

    public sealed class AutomationElementCollection : ReadOnlyCollection<AutomationElement>
    {
        public AutomationElementCollection(IList<AutomationElement> elements) : base(elements)
        {
        }
    }

    public sealed class ControlType
    {
        public static readonly ControlType Button = new("ControlType.Button");
        public static readonly ControlType Edit = new("ControlType.Edit");
        public static readonly ControlType Group = new("ControlType.Group");
        public static readonly ControlType Pane = new("ControlType.Pane");
        public static readonly ControlType ToolBar = new("ControlType.ToolBar");

        private ControlType(string programmaticName) => ProgrammaticName = programmaticName;

        public string ProgrammaticName { get; }

        public override string ToString() => ProgrammaticName;
    }

    public enum TreeScope
    {
        Children
    }

    public class Condition
    {
        public static readonly Condition TrueCondition = new();
    }

    public sealed class AutomationPattern
    {
    }

    public sealed class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new();

        internal ValuePattern(string value) => Current = new ValuePatternInformation(value);

        public ValuePatternInformation Current { get; }

        public readonly struct ValuePatternInformation
        {
            public ValuePatternInformation(string value) => Value = value;

            public string Value { get; }
        }
    }
}
