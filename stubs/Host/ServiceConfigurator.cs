// Stand-in for the host's plug-in entry points.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime
{
    /// <summary>Run by the host when it loads a plug-in, to add the plug-in's services.</summary>
    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks a class that the host creates on load, or a static method that it calls.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class PluginAttribute : Attribute
    {
    }
}
