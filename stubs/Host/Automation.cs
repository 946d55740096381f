// Stand-in for the host's types for plug-ins that read a window through UI Automation.
using System.Linq;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    /// <summary>Finds the document of a window from its automation tree.</summary>
    public interface IAutomationDocumentRetreiver
    {
        bool TestRules(nint windowHandle);

        DocumentInfo GetDocumentFromProcess(nint windowHandle);
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class ValueExtensions
    {
        public static bool IsAnyOf<T>(this T value, params T[] values) =>
            values.Contains(value);
    }
}
