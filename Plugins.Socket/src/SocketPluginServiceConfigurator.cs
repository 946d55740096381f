using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.Socket;

public class SocketPluginServiceConfigurator:
    IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver>(new SocketDocumentRetreiver());
        services.AddSingleton<IApplicationStatusProvider, SocketStatusProvider>();
    }
}
