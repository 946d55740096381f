/*
 * Registers the plugin's services. The Office 365 authentication, calendar service, credentials,
 * day view loader and activity fetcher are singletons shared by all timelines, while the
 * add-timeline view model is transient, so each resolution gets a new instance.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<Office365Authentication>();
        services.AddSingleton<Office365CalendarService>();
        services.AddSingleton<Office365Credentials>();
        services.AddSingleton<ExchangeCalendarDayViewLoader>();
        services.AddSingleton<ExchangeCalendarActivityFetcher>();
        services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
    }
}
