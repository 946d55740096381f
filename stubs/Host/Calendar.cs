// Stand-in for the host's calendar timeline types: timelines, their activities and groups, the
// registries a timeline plug-in fills (timeline types, source types, day-view loaders, activity
// fetchers, wizards), the day-start helpers and the small services the calendar plug-ins call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public interface ITimelineType
    {
        string Name { get; }
    }

    public class TimelineType : ITimelineType
    {
        private readonly Func<string> _getDisplayName;

        public TimelineType(PluginSpec spec, string name, Func<string> getDisplayName)
        {
            Spec = spec;
            Name = name;
            _getDisplayName = getDisplayName;
        }

        public TimelineType(TranslationKey displayNameKey, string name, string style = null)
        {
            Name = name;
            Style = style;
            _getDisplayName = () => Finkit.ManicTime.Common.Localization.Translation.Current[displayNameKey.Key];
        }

        public PluginSpec Spec { get; }
        public string Name { get; }
        public string Style { get; }
        public bool AllowMultipleInstances { get; private set; }
        public bool RequiresTimelineSource { get; set; }
        public Func<Activity> CreateEmptyActivity { get; set; }

        public TimelineType WithAllowMultipleInstances(bool allow)
        {
            AllowMultipleInstances = allow;
            return this;
        }

        public string GetDefaultDisplayName() => _getDisplayName?.Invoke();
    }

    /// <summary>A timeline: its type and what the host stores of it, properties included.</summary>
    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;
        private string _displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; set; }
        public string GenericTypeName { get; set; }
        public string TimelineKey { get; set; }
        public string SourceAddress { get; set; }
        public string SourceTypeName { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public long Timestamp { get; set; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public string DisplayName
        {
            get => string.IsNullOrEmpty(_displayName) ? _getDefaultDisplayName?.Invoke(this) : _displayName;
            set => _displayName = value;
        }

        /// <summary>The stored value as T (converted when stored as another type), or T's default.</summary>
        public T GetPropertyValueOrDefault<T>(string name)
        {
            if (!Properties.TryGetValue(name, out var value) || value == null) return default;
            if (value is T typed) return typed;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            return value is JsonElement element ? element.Deserialize<T>() : JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value));
        }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    using Finkit.ManicTime.Plugins.Groups;

    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string AdditionalData { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; } = true;
        public Group Group { get; set; }
    }

    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins
{
    /// <summary>Creates a timeline's groups and activities, by what its plug-in registered.</summary>
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    /// <summary>Yields a timeline's activities for a search over the day numbers startDate..endDate.</summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> create);
        void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> create) where T : class;
    }
}

namespace Finkit.ManicTime.Client.Views.DayView.ViewModels
{
    using Finkit.ManicTime.Client.Plugins;
    using Finkit.ManicTime.Client.Views.DayView;

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> create);
    }
}

namespace Finkit.ManicTime.Client.Views
{
    /// <summary>A kind of source a timeline can be added from, as the add-timeline list shows it.</summary>
    public class SourceType
    {
        private readonly Func<string> _getName;
        private Func<string> _getDescription;

        public SourceType(string name, Func<string> getName, int order)
        {
            Name = name;
            _getName = getName;
            Order = order;
        }

        public string Name { get; }
        public int Order { get; }
        public string DisplayName => _getName?.Invoke();
        public string Description => _getDescription?.Invoke();
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string path)
        {
            Icon32Path = path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            _getDescription = getDescription;
            return this;
        }
    }
}

namespace Finkit.ManicTime.Shared
{
    public class TranslationKey
    {
        public TranslationKey(string key) => Key = key;

        public string Key { get; }
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginSpec
    {
    }

    /// <summary>The plug-in's spec, that its timeline types name.</summary>
    public partial class PluginContext
    {
        public PluginSpec Spec { get; } = new();
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    using Finkit.ManicTime.Common;

    /// <summary>Handed to a plug-in's [Plugin] static methods.</summary>
    public class RegisterContext
    {
        public RegisterContext(ITranslator translator, ComponentContext componentContext)
        {
            Translator = translator;
            ComponentContext = componentContext;
        }

        public ITranslator Translator { get; }
        public ComponentContext ComponentContext { get; }
    }

    public class ComponentContext
    {
        private readonly IServiceProvider _services;

        public ComponentContext(IServiceProvider services) => _services = services;

        public T Resolve<T>() => (T)(_services.GetService(typeof(T)) ?? throw new InvalidOperationException($"{typeof(T)} is not registered"));
    }
}

namespace Finkit.ManicTime.Shared.Plugins.Tim
{
    public interface ITimelineTypeRepository
    {
        TimelineType Get<T>(string timelineTypeName) where T : Timeline;
    }
}

namespace Finkit.ManicTime.Shared.Plugins.Views.Timelines.Sources
{
    /// <summary>A source that gives a single timeline.</summary>
    public class SingleTimelineSource
    {
        public SingleTimelineSource(Timeline timeline) => Timeline = timeline;

        public Timeline Timeline { get; }
    }

    public static class TimelineSourceExtensions
    {
        public static SingleTimelineSource ToSingleSource(this Timeline timeline) => new(timeline);
    }

    public interface IExtensionFactory
    {
    }

    public class TimelineExtension : IExtensionFactory
    {
        public TimelineExtension(SingleTimelineSource source) => Source = source;

        public SingleTimelineSource Source { get; }
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string genericTypeName);
    }

    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    /// <summary>The stand-in has no translation tables: a text is its own translation.</summary>
    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => Localization.Translation.Current[key];
    }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = nameof(HelpAddExchangeTimeline);
        public const string HelpAddGoogleTimeline = nameof(HelpAddGoogleTimeline);
        public const string HelpAddOutlookTimeline = nameof(HelpAddOutlookTimeline);
    }

    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; } = new();

        public string this[string text] => text;
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>The host's protection of stored passwords.</summary>
    public interface IPE
    {
        string Decrypt(string protectedText);
    }
}

namespace Finkit.ManicTime.Shared.Environment
{
    using Finkit.ManicTime.Common.Servers.Repositories;

    /// <summary>
    /// The host protects a stored password with the user's Windows key, which this machine lacks:
    /// the stand-in keeps it as given.
    /// </summary>
    public class PlainPasswordProtection : IPE
    {
        public string Decrypt(string protectedText) => protectedText;
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        /// <summary>No COM here: answers as Windows does when no such object is running.</summary>
        public static object GetActiveObject(string progId) =>
            throw new System.Runtime.InteropServices.COMException($"Operation unavailable ({progId})", unchecked((int)0x800401E3));
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Saves timelines to the host's store; the stand-in keeps them in memory.</summary>
    public class TimelinesMessageClient
    {
        private readonly Dictionary<Timeline, long> _saved = new();
        private long _lastTimestamp;

        public Task<Timeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            lock (_saved)
            {
                _saved[timeline] = timeline.Timestamp = ++_lastTimestamp;
            }

            return Task.FromResult(timeline);
        }
    }
}

namespace Finkit.ManicTime.Shared.Json
{
    public static class JsonSettings
    {
        public static Newtonsoft.Json.JsonSerializerSettings Default { get; } = new();
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    public static class ColorHelper
    {
        public static int RgbValuesToColor(byte red, byte green, byte blue) => (red << 16) | (green << 8) | blue;

        /// <summary>A colour text "#RRGGBB" as 0xRRGGBB.</summary>
        public static int ToRgb(this string color) => Convert.ToInt32(color.TrimStart('#'), 16) & 0xFFFFFF;

        /// <summary>A colour text "#RRGGBB" as 0xAARRGGBB, opaque.</summary>
        public static int ToArgb(this string color) => unchecked((int)0xFF000000) | color.ToRgb();
    }

    public static class RandomColorGenerator
    {
        /// <summary>A colour picked by the text, so the same text gives the same colour.</summary>
        public static int GetRandomColor(string text)
        {
            var hash = 17;
            foreach (var c in text ?? "") hash = unchecked(hash * 31 + c);
            var random = new Random(hash);
            return ColorHelper.RgbValuesToColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
        }
    }

    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items) action(item);
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    public static class DayNumbers
    {
        /// <summary>The day number of a date (days since 0001-01-01), as the host numbers days.</summary>
        public static int ToDayNumber(this DateTime date) => DateOnly.FromDateTime(date).DayNumber;
    }
}

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    /// <summary>
    /// The host's day may start later than midnight (the day start shift); a day number then
    /// stands for the time from its date plus the shift to the next date plus the shift.
    /// </summary>
    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(this int date, TimeSpan dayStartShift) =>
            DateOnly.FromDayNumber(date).ToDateTime(TimeOnly.MinValue) + dayStartShift;

        /// <summary>The start of the shifted day that the time falls in.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).Date + dayStartShift;

        /// <summary>A time of a shifted day as the time of the unshifted day (a day start becomes midnight).</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }

    public static class DateTimeHelper
    {
        /// <summary>A time as local wall-clock time, whatever kind it was given as.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time) =>
            time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
    }
}
