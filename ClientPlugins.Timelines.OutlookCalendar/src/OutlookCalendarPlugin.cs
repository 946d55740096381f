/*
 * Registers the Outlook calendar timeline with the host application. Two static [Plugin] methods
 * supply the timeline type and a single-source timeline extension. The constructor wires a
 * timeline factory, day-view loader, activity fetcher and add-timeline view model factory, all
 * under one shared key. The extension method looks the type up from the repository at once, while
 * the factory does so only when it is invoked.
 */
using System;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views.DayView.ViewModels;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.Tim;
using Finkit.ManicTime.Shared.Plugins.Views.Timelines.Sources;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarPlugin
{
    /// <summary>
    /// A translation key rather than display text; it is wrapped in TranslationKey when the type is
    /// built.
    /// </summary>
    private const string PluginProductName = "ManicTime.Plugin.OutlookCalendar.Name";
    /// <summary>
    /// Source and timeline share this one string, so every registry and repository lookup here uses
    /// the same key.
    /// </summary>
    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";

    public OutlookCalendarPlugin(ITimelineTypeRegistry timelineTypeRegistry,
        ITimelineTypeRepository typeRepository,
        ISourceTypeRegistry sourceTypeRegistry,
        OutlookCalendarDayViewLoader loader,
        OutlookCalendarActivityFetcher activityFetcher,
        Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel)
    {
        // The type is looked up when a timeline is made: it is registered by the method below.
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName,
            () => new OutlookCalendarTimeline(typeRepository.Get<OutlookCalendarTimeline>(TimelineTypeName),
                TimelineTypeName, TimelineTypeName, t => t.TimelineType.GetDefaultDisplayName()));
        // Loader and fetcher are registered as singletons by the configurator, so every timeline
        // of this source shares one instance of each.
        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, activityFetcher);
        // A Func is passed because the view model is registered as transient, so each call yields
        // a fresh one.
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
    }

    [Plugin]
    private static ITimelineType RegisterTimelineType(RegisterContext context)
    {
        // The display name comes from translating the timeline type name, and new empty activities
        // of this type are SingleGroupActivity instances.
        return new TimelineType(
            new TranslationKey(PluginProductName),
            context.Translator
                .GetTranslation(
                    TimelineTypeName),
            style: "outlook-calendar")
        {
            RequiresTimelineSource = true,
            CreateEmptyActivity = () => new SingleGroupActivity()
        };
    }

    [Plugin]
    private static IExtensionFactory RegisterOutlookCalendarTimelineLoader(
        RegisterContext context)
    {
        var typeRepository = context.ComponentContext.Resolve<ITimelineTypeRepository>();

        // Resolved once at registration, unlike the constructor's factory, which looks the type up
        // on each invocation.
        var timelineType = typeRepository.Get<OutlookCalendarTimeline>(TimelineTypeName);

        // Like the constructor's factory, this passes the same name as both type name and generic
        // type name.
        return new TimelineExtension(
            new OutlookCalendarTimeline(
                    timelineType,
                    TimelineTypeName,
                    TimelineTypeName,
                    (a) => a.TimelineType.GetDefaultDisplayName())
                .ToSingleSource()
        );
    }
}
