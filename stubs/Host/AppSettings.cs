// Stand-in for the host's global settings, as far as the calendar plug-ins need them (the part
// that 006 writes replaces this file).
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string name);
    }

    public partial class GlobalAppSettings
    {
        private readonly Dictionary<string, object> _values = new();

        public IGlobalAppSettingsSnapshot GetSnapshot()
        {
            lock (_values) return new Snapshot(new Dictionary<string, object>(_values));
        }

        private sealed class Snapshot : IGlobalAppSettingsSnapshot
        {
            private readonly Dictionary<string, object> _values;

            public Snapshot(Dictionary<string, object> values) => _values = values;

            public T Get<T>(string name) => _values.TryGetValue(name, out var value) && value is T typed ? typed : default;
        }
    }
}
