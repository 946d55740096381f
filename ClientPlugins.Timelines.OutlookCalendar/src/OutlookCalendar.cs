/*
 * Holds one calendar's name, integer color and calendar identifier.
 */
namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendar
{
    public string Name { get; set; } = null!;
    public int Color { get; set; }
    public string OutlookCalendarId { get; set; } = null!;
}
