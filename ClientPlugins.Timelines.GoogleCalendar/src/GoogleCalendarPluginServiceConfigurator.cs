/*
 * Registers the plugin's services in the host's dependency injection container, building the
 * calendar service from the plugin's content directory.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        private readonly PluginContext pluginContext;

        public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
        {
            this.pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton(new GoogleCalendarService(pluginContext.ContentDir));
            services.AddSingleton<GoogleCalendarImporter>();
            services.AddSingleton<GoogleCalendarDayViewLoader>();
            services.AddSingleton<GoogleCalendarActivityFetcher>();
            // The wizard view model is transient, so each resolution gets a new instance, while
            // the services above are shared singletons.
            services.AddTransient<Wizard.AddGoogleCalendarTimelineViewModel>();
        }
    }
}
