// Stand-in for the host's timeline and source type registries, and the calendar services the
// host hands a plug-in (translator, password protection, timeline store).
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Client.Views.DayView.ViewModels;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Environment;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.Tim;
using Microsoft.Extensions.DependencyInjection;

namespace Finkit.ManicTime.Client.Main.Plugins
{
    /// <summary>Timeline types, and the factories of their timelines and entities.</summary>
    public class TimelineRegistry : ITimelineTypeRegistry, ITimelineTypeRepository, ITimelineFactory, ITimelineEntityFactory
    {
        private readonly List<TimelineType> _types = new();
        private readonly Dictionary<string, Func<Timeline>> _timelineFactories = new();
        private readonly List<(string TimelineTypeName, Type Type, Func<object> Create)> _entityFactories = new();

        public IReadOnlyList<TimelineType> TimelineTypes => _types;

        public void RegisterTimeline(TimelineType timelineType) => _types.Add(timelineType);

        public void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> create) => _timelineFactories[timelineTypeName] = create;

        public void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> create) where T : class =>
            _entityFactories.Add((timelineTypeName, typeof(T), create));

        public TimelineType Get<T>(string timelineTypeName) where T : Timeline =>
            _types.FirstOrDefault(t => t.Name == timelineTypeName) ?? throw new KeyNotFoundException($"no timeline type {timelineTypeName}");

        public Timeline Create(string typeName, string genericTypeName)
        {
            if (!_timelineFactories.TryGetValue(typeName, out var create))
                throw new KeyNotFoundException($"no timeline factory for {typeName}");
            var timeline = create();
            timeline.TypeName = typeName;
            timeline.GenericTypeName = genericTypeName;
            return timeline;
        }

        public T Create<T>(Timeline timeline) where T : class
        {
            var factory = _entityFactories.LastOrDefault(f => f.TimelineTypeName == timeline.TimelineType?.Name && typeof(T).IsAssignableFrom(f.Type));
            return factory.Create != null ? (T)factory.Create() : Activator.CreateInstance<T>();
        }
    }
}

namespace Finkit.ManicTime.Client.Plugins.Servers
{
    /// <summary>Source types, and the day-view loaders, activity fetchers and wizards for each.</summary>
    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        public List<SourceType> SourceTypes { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = new();

        public void RegisterSourceType(SourceType sourceType) => SourceTypes.Add(sourceType);

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;

        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> create) =>
            AddTimelineViewModelFactories[sourceTypeName] = create;
    }

    public static class CalendarHostServices
    {
        public static void Add(IServiceCollection services)
        {
            services.AddSingleton<ITranslator, Translator>();
            services.AddSingleton<IPE, PlainPasswordProtection>();
            services.AddSingleton<TimelinesMessageClient>();
            services.AddSingleton<Main.Plugins.TimelineRegistry>();
            services.AddSingleton<ITimelineTypeRegistry>(sp => sp.GetRequiredService<Main.Plugins.TimelineRegistry>());
            services.AddSingleton<ITimelineTypeRepository>(sp => sp.GetRequiredService<Main.Plugins.TimelineRegistry>());
            services.AddSingleton<ITimelineFactory>(sp => sp.GetRequiredService<Main.Plugins.TimelineRegistry>());
            services.AddSingleton<ITimelineEntityFactory>(sp => sp.GetRequiredService<Main.Plugins.TimelineRegistry>());
            services.AddSingleton<SourceTypeRegistry>();
            services.AddSingleton<ISourceTypeRegistry>(sp => sp.GetRequiredService<SourceTypeRegistry>());
            services.AddSingleton(sp => new RegisterContext(sp.GetRequiredService<ITranslator>(), new ComponentContext(sp)));
        }
    }
}
