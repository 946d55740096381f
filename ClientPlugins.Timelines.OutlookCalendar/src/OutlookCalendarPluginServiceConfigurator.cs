/*
 * Registers the plugin's services for dependency injection. The day-view loader and activity
 * fetcher are singletons. The add-calendar view model is transient, so each resolution yields a
 * new instance.
 */
using Finkit.ManicTime.Client.Main.Plugins;
using Finkit.ManicTime.Client.Plugins.Servers;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<OutlookCalendarDayViewLoader>();
        services.AddSingleton<OutlookCalendarActivityFetcher>();
        services.AddTransient<Wizard.AddOutlookCalendarSourceTimelineViewModel>();
    }
}
