// Stand-in for the host's part in loading a plug-in: runs its configurator, creates its [Plugin]
// classes, calls its [Plugin] static methods and finds its retrievers and status providers.
// Shared by the example host and the tests, so both reach a plug-in as the host does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Client.Plugins.Servers;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

namespace Finkit.ManicTime.Client.Plugins
{
    public sealed class PluginHost : IDisposable
    {
        private readonly ServiceProvider _services;

        /// <summary>Loads the plug-in; its context and the settings default to its assembly's folder.</summary>
        public PluginHost(Assembly assembly, PluginContext context = null, GlobalAppSettings settings = null)
        {
            var types = LoadableTypes(assembly);
            var services = new ServiceCollection();
            AddHostServices(services, assembly, context, settings);

            var hostProvider = services.BuildServiceProvider();
            foreach (var type in types.Where(t => typeof(IServiceConfigurator).IsAssignableFrom(t) && !t.IsAbstract))
            {
                ((IServiceConfigurator)ActivatorUtilities.CreateInstance(hostProvider, type)).ConfigureServices(services);
            }

            var pluginTypes = types.Where(t => t.IsClass && t.GetCustomAttribute<PluginAttribute>() != null).ToArray();
            AddFuncFactories(services, pluginTypes);
            _services = services.BuildServiceProvider();

            Plugins = pluginTypes.Select(t => ActivatorUtilities.CreateInstance(_services, t)).ToList();
            PluginResults = types
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<PluginAttribute>() != null)
                .Select(m => m.Invoke(null, m.GetParameters().Select(p => _services.GetRequiredService(p.ParameterType)).ToArray()))
                .Where(r => r != null)
                .Select(AddResult)
                .ToList();

            DocumentRetreivers = Find<IDocumentRetreiver, DocumentRetreiverAttribute>(types);
            StatusProviders = Find<IApplicationStatusProvider, ApplicationStatusProviderAttribute>(types);
        }

        public IReadOnlyList<object> Plugins { get; }
        public IReadOnlyList<object> PluginResults { get; }
        public IReadOnlyList<IDocumentRetreiver> DocumentRetreivers { get; }
        public IReadOnlyList<IApplicationStatusProvider> StatusProviders { get; }

        /// <summary>A plug-in's types; those that need what this machine lacks (WPF) are left out.</summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        public T Resolve<T>() => _services.GetRequiredService<T>();

        /// <summary>A timeline type that a [Plugin] method returns is registered before the next method runs.</summary>
        private object AddResult(object result)
        {
            if (result is Finkit.ManicTime.Plugins.Timelines.TimelineType type)
                _services.GetRequiredService<Finkit.ManicTime.Client.ActivityTimelines.ITimelineTypeRegistry>().RegisterTimeline(type);
            return result;
        }

        private static void AddHostServices(IServiceCollection services, Assembly assembly, PluginContext context,
            GlobalAppSettings settings)
        {
            services.AddLogging();
            CalendarHostServices.Add(services);
            var assemblyDir = Path.GetDirectoryName(assembly.Location);
            context ??= new PluginContext { AssemblyDir = assemblyDir, ContentDir = assemblyDir };
            services.AddSingleton(context);
            services.AddSingleton(settings ?? new GlobalAppSettings(assemblyDir));
        }

        /// <summary>A [Plugin] class may take a Func&lt;T&gt; of a registered service.</summary>
        private static void AddFuncFactories(IServiceCollection services, IEnumerable<Type> pluginTypes)
        {
            var funcTypes = pluginTypes.SelectMany(t => t.GetConstructors()).SelectMany(c => c.GetParameters())
                .Select(p => p.ParameterType)
                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Func<>))
                .Distinct();
            foreach (var funcType in funcTypes)
            {
                var serviceType = funcType.GetGenericArguments()[0];
                var create = typeof(PluginHost).GetMethod(nameof(CreateFunc), BindingFlags.NonPublic | BindingFlags.Static)!
                    .MakeGenericMethod(serviceType);
                services.AddSingleton(funcType, sp => create.Invoke(null, new object[] { sp }));
            }
        }

        private static Func<T> CreateFunc<T>(IServiceProvider services) => services.GetRequiredService<T>;

        /// <summary>What the plug-in registered, then its marked classes that it did not.</summary>
        private List<T> Find<T, TAttribute>(IEnumerable<Type> types) where TAttribute : Attribute
        {
            var found = _services.GetServices<T>().ToList();
            found.AddRange(types
                .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<TAttribute>() != null)
                .Where(t => found.All(f => f.GetType() != t))
                .Select(t => (T)ActivatorUtilities.CreateInstance(_services, t)));
            return found;
        }

        public void Dispose()
        {
            foreach (var plugin in Plugins.OfType<IDisposable>()) plugin.Dispose();
            _services.Dispose();
        }
    }
}
