/*
 * Creates one instance of each retriever and registers those instances as DI singletons. The title
 * retriever gets the jump-list retriever, so the plugin's enable flag reaches the same object.
 */
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle;

public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
    private readonly PluginContext _pluginContext;

    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        _pluginContext = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        var jumpListRecentFileRetriever = new JumpListRecentFileRetriever();
        var customTitleRetreiver = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir, jumpListRecentFileRetriever);
        // Registered as both the interface and the concrete type, so either one resolves to this
        // single instance.
        services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
        services.AddSingleton(customTitleRetreiver);
        services.AddSingleton(jumpListRecentFileRetriever);
    }
}
