namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>Translation keys of the wizard's texts.</summary>
    public static class GoogleCalendarTimelineStrings
    {
        public const string AddTimelineHeader = "ManicTime.Plugin.GoogleCalendar.AddTimelineHeader";
        public const string DefaultTimelineTitle = "ManicTime.Plugin.GoogleCalendar.DefaultTimelineTitle";
        public const string ChooseCalendar = "ManicTime.Plugin.GoogleCalendar.ChooseCalendar";
    }
}
