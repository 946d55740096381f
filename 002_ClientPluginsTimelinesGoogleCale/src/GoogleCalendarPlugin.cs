using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [PluginAttribute]
    public class GoogleCalendarPlugin
    {
        /// <summary>
        /// The source type and the timeline type use the same identifier string.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        /// <summary>
        /// Translation key for the timeline type's display name.
        /// </summary>
        private const string TimelineTypeDescriptionTranslationKey = "ManicTime.Plugin.GoogleCalendar.Name";
    }
}
