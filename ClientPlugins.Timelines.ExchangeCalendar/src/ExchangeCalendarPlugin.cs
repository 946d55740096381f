/*
 * Registers the Exchange calendar timeline with the host when the plugin is constructed. It
 * registers the timeline type, a factory for new timelines, the activity entity type, the day view
 * loader, the source type shown to users, the activity fetcher and the factory for the
 * add-timeline view model. Every registration uses Constants.ExchangeCalendarTimelineType as its
 * key, so the host finds all of them under that one key.
 */
using System;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Client.Views.DayView.ViewModels;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar;

[Plugin]
public class ExchangeCalendarPlugin
{
    private const string ManicTimePluginExchangeCalendarName = "ManicTime.Plugin.ExchangeCalendar.Name";

    public ExchangeCalendarPlugin(ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        PluginContext pluginContext,
        ExchangeCalendarDayViewLoader loader,
        Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel,
        ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
    {
        // WithAllowMultipleInstances(true) lets several Exchange calendar timelines exist side by
        // side, each with its own settings.
        var timelineType = new TimelineType(pluginContext.Spec, Constants.ExchangeCalendarTimelineType,
                () => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Name.Timeline"))
            .WithAllowMultipleInstances(true);

        // The factory lambda captures timelineType from above, so every new timeline shares that
        // one type object, and its display name defaults to the type's default display name.
        timelineTypeRegistry.RegisterTimelineFactory(Constants.ExchangeCalendarTimelineType,
            () => new ExchangeCalendarTimeline(timelineType, string.Empty, string.Empty,
                t => t.TimelineType.GetDefaultDisplayName()));

        timelineTypeRegistry.RegisterTimeline(timelineType);
        timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(
            Constants.ExchangeCalendarTimelineType, () => new SingleGroupActivity());
        sourceTypeRegistry.RegisterDayViewLoader(Constants.ExchangeCalendarTimelineType, loader);
        // The name and description are passed as lambdas, so the translator is asked each time
        // they are read, not once here.
        sourceTypeRegistry.RegisterSourceType(
            new SourceType(Constants.ExchangeCalendarTimelineType,
                    () => translator.GetTranslation(ManicTimePluginExchangeCalendarName), 40)
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path("Resources/Picture_Exchange_calendar.png")
                .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description"))
        );
        sourceTypeRegistry.RegisterActivityFetcher(Constants.ExchangeCalendarTimelineType,
            exchangeCalendarActivityFetcher);
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(Constants.ExchangeCalendarTimelineType,
            createAddExchangeCalendarSourceTimelineViewModel);
    }
}
