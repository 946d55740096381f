// Stand-in for the host's application status types: a provider tells whether time in a window
// counts as work.
using System;

namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking
{
    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle);
    }

    public enum ApplicationStatus
    {
        WorkOn,
        Skip
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public int? ProductMajorPart { get; set; }
    }

    public enum ApplicationStatusPriority
    {
        Normal,
        High
    }

    public enum ApplicationStatusCacheOption
    {
        None,
        UseOnlyWindowHandle
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusPriority ApplicationStatusPriority { get; set; }
        public ApplicationStatusCacheOption ApplicationStatusCacheOption { get; set; }
    }
}
