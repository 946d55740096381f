/*
 * Registers the Google Calendar timeline and source types with the host's registries, all from the
 * constructor. It builds one TimelineType that allows multiple instances, and registers a factory
 * for GoogleCalendarTimeline objects plus Activity as the entity type. It then wires the injected
 * day view loader, activity fetcher and add-timeline view model factory under the source type
 * name.
 */
using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView.ViewModels;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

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

        public GoogleCalendarPlugin(ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            PluginContext pluginContext,
            GoogleCalendarDayViewLoader loader,
            GoogleCalendarActivityFetcher activityFetcher,
            Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel)
        {
            // The display name is passed as a delegate, so the translation is looked up each time
            // it is called rather than once at registration.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName,
                    () => translator.GetTranslation(TimelineTypeDescriptionTranslationKey))
                .WithAllowMultipleInstances(true);

            // Every timeline this factory creates shares the single timelineType captured above,
            // and takes its display name from that type's default display name.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
                () => new GoogleCalendarTimeline(timelineType, string.Empty, string.Empty,
                    t => t.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimeline(timelineType);
            timelineTypeRegistry.RegisterTimelineEntityFactory<Activity>(TimelineTypeName, () => new Activity());
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
            // The source type reuses the timeline type's translation key, so both show the same
            // name.
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(SourceTypeName, () => translator.GetTranslation(TimelineTypeDescriptionTranslationKey), 41)
                    .WithHelpTopic(WebTopics.HelpAddGoogleTimeline));
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, activityFetcher);
            // The view model is registered as transient, so each call of this factory yields a new
            // instance.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
        }
    }
}
