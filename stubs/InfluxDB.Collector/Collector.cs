// Stand-in for the outside library InfluxDB.Collector (InfluxDB 1.x metrics collector; InfluxDB.Client,
// which is served, has another API): a configured collector that tags each point, batches the points and
// posts them at each interval in InfluxDB's line protocol to <server>/write?db=<database>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace InfluxDB.Collector
{
    public static class Metrics
    {
        public static MetricsCollector Collector { get; set; }

        public static void Write(string measurement, IReadOnlyDictionary<string, object> fields, IReadOnlyDictionary<string, string> tags = null)
        {
            Collector?.Write(measurement, fields, tags);
        }
    }

    public class CollectorConfiguration
    {
        internal readonly Dictionary<string, string> Tags = new Dictionary<string, string>();
        internal TimeSpan Interval = TimeSpan.FromSeconds(1);
        internal Uri Server;
        internal string Database, Username, Password;

        public CollectorConfiguration()
        {
            Tag = new TagConfiguration(this);
            Batch = new BatchConfiguration(this);
            WriteTo = new WriteToConfiguration(this);
        }

        public TagConfiguration Tag { get; }
        public BatchConfiguration Batch { get; }
        public WriteToConfiguration WriteTo { get; }

        public MetricsCollector CreateCollector() => new MetricsCollector(this);

        public class TagConfiguration
        {
            private readonly CollectorConfiguration owner;
            internal TagConfiguration(CollectorConfiguration owner) { this.owner = owner; }

            /// <summary>A tag put on every point; a null or empty value adds none.</summary>
            public CollectorConfiguration With(string key, string value)
            {
                if (!string.IsNullOrEmpty(value)) owner.Tags[key] = value;
                return owner;
            }
        }

        public class BatchConfiguration
        {
            private readonly CollectorConfiguration owner;
            internal BatchConfiguration(CollectorConfiguration owner) { this.owner = owner; }

            public CollectorConfiguration AtInterval(TimeSpan interval)
            {
                owner.Interval = interval;
                return owner;
            }
        }

        public class WriteToConfiguration
        {
            private readonly CollectorConfiguration owner;
            internal WriteToConfiguration(CollectorConfiguration owner) { this.owner = owner; }

            public CollectorConfiguration InfluxDB(string serverBaseAddress, string database, string username = null, string password = null)
            {
                owner.Server = new Uri(serverBaseAddress);
                owner.Database = database;
                owner.Username = username;
                owner.Password = password;
                return owner;
            }
        }
    }

    public class MetricsCollector : IDisposable
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly CollectorConfiguration configuration;
        private readonly List<string> pending = new List<string>();
        private readonly HttpClient client = new HttpClient();
        private readonly Timer timer;

        internal MetricsCollector(CollectorConfiguration configuration)
        {
            this.configuration = configuration;
            timer = new Timer(_ => Flush(), null, configuration.Interval, configuration.Interval);
        }

        public void Write(string measurement, IReadOnlyDictionary<string, object> fields, IReadOnlyDictionary<string, string> tags = null, DateTime? timestamp = null)
        {
            var line = ToLine(measurement, fields, configuration.Tags.Concat(tags ?? new Dictionary<string, string>()), timestamp ?? DateTime.UtcNow);
            if (line == null) return;
            lock (pending) pending.Add(line);
        }

        /// <summary>
        /// One point in line protocol, tags sorted by key; null when it has no field (InfluxDB
        /// refuses such points). Null or empty tag values are left out.
        /// </summary>
        internal static string ToLine(string measurement, IReadOnlyDictionary<string, object> fields, IEnumerable<KeyValuePair<string, string>> tags, DateTime timestamp)
        {
            var fieldText = string.Join(",", fields.Where(f => f.Value != null).Select(f => Escape(f.Key, " ,=") + "=" + FieldValue(f.Value)));
            if (fieldText.Length == 0) return null;
            var sb = new StringBuilder(Escape(measurement, " ,"));
            foreach (var tag in tags.Where(t => !string.IsNullOrEmpty(t.Value)).GroupBy(t => t.Key).Select(g => g.Last()).OrderBy(t => t.Key, StringComparer.Ordinal))
                sb.Append(',').Append(Escape(tag.Key, " ,=")).Append('=').Append(Escape(tag.Value, " ,="));
            sb.Append(' ').Append(fieldText).Append(' ').Append(((timestamp.ToUniversalTime() - Epoch).Ticks * 100).ToString(CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        private static string Escape(string text, string special)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                if (special.IndexOf(c) >= 0) sb.Append('\\');
                sb.Append(c);
            }
            return sb.ToString();
        }

        private static string FieldValue(object value)
        {
            switch (value)
            {
                case bool b: return b ? "true" : "false";
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture) + "i";
                case float _: case double _: case decimal _: case ulong _:
                    return Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture);
                case TimeSpan t: return t.TotalMilliseconds.ToString("R", CultureInfo.InvariantCulture);
                default: return "\"" + value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
        }

        private void Flush()
        {
            string[] lines;
            lock (pending)
            {
                if (pending.Count == 0) return;
                lines = pending.ToArray();
                pending.Clear();
            }
            var query = "write?db=" + Uri.EscapeDataString(configuration.Database);
            if (configuration.Username != null)
                query += "&u=" + Uri.EscapeDataString(configuration.Username) + "&p=" + Uri.EscapeDataString(configuration.Password ?? "");
            try
            {
                client.PostAsync(new Uri(configuration.Server, query), new StringContent(string.Join("\n", lines), Encoding.UTF8)).Wait();
            }
            catch (Exception)
            {
                // The points of a failed send are dropped, as a metrics collector does.
            }
        }

        public void Dispose()
        {
            timer.Dispose();
            Flush();
            client.Dispose();
        }
    }
}
