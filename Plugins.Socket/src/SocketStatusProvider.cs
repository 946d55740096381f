using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

/// <summary>
///     Status provider for browser.
/// </summary>
[ApplicationStatusProvider(ApplicationStatusPriority = ApplicationStatusPriority.High)]
public class SocketStatusProvider : IApplicationStatusProvider
{
    /// <summary>
    ///     This method will be called to determine application status from other status providers. If none
    ///     of the status providers determines a valid application status, the application status will be set
    ///     to some default value based on the user activity. Consecutive reports for the same application and
    ///     document result in only last report being sent. This means that one of possible issues that can arise is
    ///     that application status gets incorrectly reported within intervals in which framework determines that
    ///     no application status change is present. In other words, this method should really only be called when the
    ///     application has actually changed.
    /// </summary>
    /// <param name="process">The active process for which to evaluate application status.</param>
    /// <param name="windowHandle">The window handle of the active process.</param>
    /// <returns>Currently active document url.</returns>
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, System.IntPtr windowHandle)
    {
        var isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);

        if (isPrivate != null)
        {
            return isPrivate == false ? ApplicationStatus.WorkOn : ApplicationStatus.Skip;
        }

        return null;
    }
}
