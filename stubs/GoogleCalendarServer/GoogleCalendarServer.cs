// Stand-in for the Google Calendar v3 web service: answers the colour table, the calendar list
// and a calendar's events between timeMin and timeMax, from a JSON data file, for a Bearer token
// that the file gives an account; 401 otherwise. Data file:
// { "colors": { "<colorId>": { "background": "#rrggbb", "foreground": "#rrggbb" } },
//   "accounts": [ { "tokens": [ "<token>" ], "calendars": [ { "id", "summary", "description",
//     "colorId", "events": [ <events as the service gives them> ] } ] } ] }
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GoogleCalendarServer
{
    public sealed class CalendarServer : IDisposable
    {
        private readonly JsonNode _data;
        private readonly HttpListener _listener = new();

        public CalendarServer(string dataFile, int port = 0)
        {
            _data = JsonNode.Parse(File.ReadAllText(dataFile));
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Url = $"http://127.0.0.1:{port}/calendar/v3/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The service's address, as the setting GOOGLE_CALENDAR_API_URL takes it.</summary>
        public string Url { get; }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var (status, body) = Handle(context.Request);
            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        private (int, JsonNode) Handle(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? "";
            var token = header.StartsWith("Bearer ") ? header[7..] : null;
            var account = _data["accounts"]!.AsArray().FirstOrDefault(a => a!["tokens"]!.AsArray().Any(t => (string)t == token));
            if (account == null) return Error(401, "Invalid Credentials");

            var path = request.Url!.AbsolutePath[new Uri(Url).AbsolutePath.Length..].Split('/').Select(Uri.UnescapeDataString).ToArray();
            var calendars = account["calendars"]!.AsArray();
            if (path is ["colors"])
                return (200, new JsonObject { ["kind"] = "calendar#colors", ["calendar"] = _data["colors"]!.DeepClone() });
            if (path is ["users", "me", "calendarList"])
                return (200, Items("calendar#calendarList", calendars.Select(c => new JsonObject
                {
                    ["id"] = (string)c!["id"], ["summary"] = (string)c["summary"], ["description"] = (string)c["description"],
                    ["colorId"] = (string)c["colorId"], ["backgroundColor"] = (string)_data["colors"]![(string)c["colorId"]!]?["background"]
                })));
            if (path is ["calendars", var calendarId, "events"])
            {
                var calendar = calendars.FirstOrDefault(c => (string)c!["id"] == calendarId);
                if (calendar == null) return Error(404, "Not Found");
                var timeMin = Time(request.QueryString["timeMin"]) ?? DateTimeOffset.MinValue;
                var timeMax = Time(request.QueryString["timeMax"]) ?? DateTimeOffset.MaxValue;
                // Events that end after timeMin and start before timeMax.
                return (200, Items("calendar#events", calendar["events"]!.AsArray()
                    .Where(e => EventTime(e!["end"]) > timeMin && EventTime(e["start"]) < timeMax)
                    .Select(e => e!.DeepClone())));
            }

            return Error(404, "Not Found");
        }

        private static JsonObject Items(string kind, System.Collections.Generic.IEnumerable<JsonNode> items) =>
            new() { ["kind"] = kind, ["items"] = new JsonArray(items.ToArray()) };

        private static (int, JsonNode) Error(int code, string message) =>
            (code, new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } });

        private static DateTimeOffset? Time(string text) =>
            text == null ? null : DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>An event's start or end: its time, or the local midnight of an all-day event's date.</summary>
        private static DateTimeOffset EventTime(JsonNode time) =>
            Time((string)time!["dateTime"]) ?? new DateTimeOffset(DateTime.ParseExact((string)time["date"]!, "yyyy-MM-dd", CultureInfo.InvariantCulture));

        public void Dispose() => _listener.Close();
    }
}
