// Stand-in for the host's shared helpers that the plug-ins call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Finkit.ManicTime.Shared
{
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public new static readonly ReadOnlyDictionary<TKey, TValue> Empty = new(new Dictionary<TKey, TValue>());

        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    using Finkit.ManicTime.Shared;

    public static class EnumerableExtensions
    {
        public static ReadOnlyDictionary<TKey, TValue> ToReadOnlyDictionary<T, TKey, TValue>(
            this IEnumerable<T> items, Func<T, TKey> keySelector, Func<T, TValue> valueSelector) =>
            new(items.ToDictionary(keySelector, valueSelector));
    }

    public static class StringExtensions
    {
        public static bool IsAnyOfIgnoringCase(this string text, params string[] values) =>
            values.Any(v => string.Equals(text, v, StringComparison.OrdinalIgnoreCase));
    }

    public static class UrlHelper
    {
        /// <summary>The web address in a text (with or without its scheme), or null.</summary>
        public static Uri ExtractUrl(string text)
        {
            text = text?.Trim();
            if (string.IsNullOrEmpty(text) || text.Any(char.IsWhiteSpace)) return null;
            if (!text.Contains("://")) text = "http://" + text;
            return Uri.TryCreate(text, UriKind.Absolute, out var uri) &&
                   (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) &&
                   uri.Host.Contains('.') ? uri : null;
        }
    }

    /// <summary>
    /// A cache of at most maxSize entries (no limit when null), each dropped once it is older than
    /// the expiration; the least recently used goes first when full.
    /// </summary>
    public class LruCache<TKey, TValue>
    {
        private readonly int? _maxSize;
        private readonly TimeSpan? _expiration;
        private readonly Action<TKey, TValue> _onRemoved;
        private readonly Func<DateTime> _now;
        private readonly Dictionary<TKey, (TValue Value, DateTime Added, long Used)> _entries;
        private long _useCounter;

        public LruCache(int? maxSize, TimeSpan? expiration, IEqualityComparer<TKey> comparer,
            Action<TKey, TValue> onRemoved, Func<DateTime> now)
        {
            _maxSize = maxSize;
            _expiration = expiration;
            _onRemoved = onRemoved;
            _now = now ?? (() => DateTime.UtcNow);
            _entries = new Dictionary<TKey, (TValue, DateTime, long)>(comparer);
        }

        public TValue this[TKey key]
        {
            get => GetValueOrDefault(key);
            set
            {
                if (key == null) return;
                lock (_entries)
                {
                    _entries[key] = (value, _now(), ++_useCounter);
                    if (_maxSize is { } max && _entries.Count > max)
                    {
                        var oldest = _entries.OrderBy(e => e.Value.Used).First();
                        Remove(oldest.Key, oldest.Value.Value);
                    }
                }
            }
        }

        public TValue GetValueOrDefault(TKey key)
        {
            if (key == null) return default;
            lock (_entries)
            {
                if (!_entries.TryGetValue(key, out var entry)) return default;
                if (_expiration is { } expiration && _now() - entry.Added > expiration)
                {
                    Remove(key, entry.Value);
                    return default;
                }

                _entries[key] = (entry.Value, entry.Added, ++_useCounter);
                return entry.Value;
            }
        }

        private void Remove(TKey key, TValue value)
        {
            _entries.Remove(key);
            _onRemoved?.Invoke(key, value);
        }
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>The host's log; the stand-in writes to standard error.</summary>
    public static class ApplicationLog
    {
        public static void WriteInfo(string message, params object[] args) => Write("INFO", message, args);

        public static void WriteError(string message, params object[] args) => Write("ERROR", message, args);

        public static void WriteError(Exception exception) => Write("ERROR", exception.ToString());

        public static void WriteError(string message, Exception exception) => Write("ERROR", message + " " + exception);

        private static void Write(string level, string message, params object[] args) =>
            Console.Error.WriteLine($"[{level}] {message}" + (args.Length == 0 ? "" : " " + string.Join(", ", args)));
    }
}
