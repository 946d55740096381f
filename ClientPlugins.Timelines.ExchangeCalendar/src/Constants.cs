namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class Constants
{
    public const string ExchangeCalendarTimelineType = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;

    /// <summary>
    /// Timeline property keys of a legacy timeline's sign-in; the password is stored as the host's
    /// password protection gives it.
    /// </summary>
    public const string TimelinePropertyValueUserName = "UserName";
    public const string TimelinePropertyValuePassword = "Password";

    public const string TimelinePropertyValueNotConfiguredException =
        "The calendar timeline has neither a user name and password nor a sign-in token.";
}
