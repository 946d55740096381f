/*
 * Registers BluebeamRevuRetriever as the singleton IDocumentRetreiver, so one instance and its
 * metadata caches last as long as the container.
 */
using Microsoft.Extensions.DependencyInjection;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.BluebeamRevu
{
    public class BluebeamRevuPluginServiceConfigurator : IServiceConfigurator
    {
        public void ConfigureServices( IServiceCollection services )
        {
            services.AddSingleton<IDocumentRetreiver, BluebeamRevuRetriever>();
        }
    }
}
