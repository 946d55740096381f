// Stand-in for the host's application settings: named values the user set, the data folder, and
// notice of later changes to whoever subscribed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public partial class GlobalAppSettings
    {
        private readonly object _lock = new();
        private readonly string _dataDir;
        private readonly Dictionary<string, string> _values;
        private readonly List<Action<IGlobalAppSettingsSnapshot>> _subscribers = new();

        public GlobalAppSettings(string dataDir, IDictionary<string, string> values = null)
        {
            _dataDir = dataDir;
            _values = values == null ? new Dictionary<string, string>() : new Dictionary<string, string>(values);
        }

        public IGlobalAppSettingsSnapshot GetSnapshot()
        {
            lock (_lock) return new Snapshot(_dataDir, new Dictionary<string, string>(_values));
        }

        /// <summary>Sets a value (null removes it) and tells the subscribers.</summary>
        public void Set(string key, string value)
        {
            Action<IGlobalAppSettingsSnapshot>[] subscribers;
            lock (_lock)
            {
                if (value == null) _values.Remove(key);
                else _values[key] = value;
                subscribers = _subscribers.ToArray();
            }

            var snapshot = GetSnapshot();
            foreach (var subscriber in subscribers) subscriber(snapshot);
        }

        /// <summary>Calls onChanged with each later change until the returned object is disposed; its
        /// errors are logged, not thrown to the one who changed the setting.</summary>
        public IDisposable SafeSubscribe<T>(Action<T> onChanged)
        {
            Action<IGlobalAppSettingsSnapshot> subscriber = snapshot =>
            {
                try
                {
                    onChanged((T)snapshot);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            };
            lock (_lock) _subscribers.Add(subscriber);
            return new Subscription(() =>
            {
                lock (_lock) _subscribers.Remove(subscriber);
            });
        }

        private sealed class Subscription : IDisposable
        {
            private Action _end;

            public Subscription(Action end) => _end = end;

            public void Dispose()
            {
                _end?.Invoke();
                _end = null;
            }
        }

        private sealed class Snapshot : IGlobalAppSettingsSnapshot
        {
            private readonly string _dataDir;
            private readonly Dictionary<string, string> _values;

            public Snapshot(string dataDir, Dictionary<string, string> values)
            {
                _dataDir = dataDir;
                _values = values;
            }

            public T Get<T>(string key) => _values.TryGetValue(key, out var text)
                ? (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text)
                : default;

            public string DataDir() => _dataDir;
        }
    }

    /// <summary>The settings as they were at one moment.</summary>
    public interface IGlobalAppSettingsSnapshot
    {
        /// <summary>The value of a setting, or the type's default when it isn't set.</summary>
        T Get<T>(string key);

        /// <summary>The host's data folder.</summary>
        string DataDir();
    }
}
