// Stand-in for Google Calendar v3 (under /calendar/v3): the colour table, the calendar list and a
// calendar's events between timeMin and timeMax, of the account whose Bearer token the data file
// knows; 401 otherwise. Data: "google": { "colors": { "<colorId>": { "background", "foreground" } },
//   "accounts": [ { "tokens": [ "<token>" ], "calendars": [ { "id", "summary", "description",
//     "colorId", "events": [ <events as the service gives them> ] } ] } ] }
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CalendarServer
{
    internal static class Google
    {
        public static void Map(WebApplication app, JsonObject data)
        {
            var google = data["google"];
            app.MapGet("/calendar/v3/colors", (HttpRequest request) => Account(request, google) == null
                ? Unauthorized()
                : Results.Json(new JsonObject { ["kind"] = "calendar#colors", ["calendar"] = google!["colors"]!.DeepClone() }));

            app.MapGet("/calendar/v3/users/me/calendarList", (HttpRequest request) => Account(request, google) is not { } account
                ? Unauthorized()
                : Items("calendar#calendarList", account["calendars"]!.AsArray().Select(c => new JsonObject
                {
                    ["id"] = (string)c!["id"], ["summary"] = (string)c["summary"], ["description"] = (string)c["description"],
                    ["colorId"] = (string)c["colorId"], ["backgroundColor"] = (string)google!["colors"]![(string)c["colorId"]!]?["background"]
                })));

            app.MapGet("/calendar/v3/calendars/{calendarId}/events", (HttpRequest request, string calendarId) =>
            {
                if (Account(request, google) is not { } account) return Unauthorized();
                var calendar = account["calendars"]!.AsArray().FirstOrDefault(c => (string)c!["id"] == calendarId);
                if (calendar == null) return Error(404, "Not Found");
                var timeMin = Time(request.Query["timeMin"]) ?? DateTimeOffset.MinValue;
                var timeMax = Time(request.Query["timeMax"]) ?? DateTimeOffset.MaxValue;
                // Events that end after timeMin and start before timeMax.
                return Items("calendar#events", calendar["events"]!.AsArray()
                    .Where(e => EventTime(e!["end"]) > timeMin && EventTime(e["start"]) < timeMax)
                    .Select(e => e!.DeepClone()));
            });
        }

        private static JsonNode Account(HttpRequest request, JsonNode google)
        {
            var token = CalendarServer.BearerToken(request);
            return google?["accounts"]!.AsArray().FirstOrDefault(a => a!["tokens"]!.AsArray().Any(t => (string)t == token));
        }

        private static IResult Items(string kind, IEnumerable<JsonNode> items) =>
            Results.Json(new JsonObject { ["kind"] = kind, ["items"] = new JsonArray(items.ToArray()) });

        private static IResult Unauthorized() => Error(401, "Invalid Credentials");

        private static IResult Error(int code, string message) =>
            Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, statusCode: code);

        private static DateTimeOffset? Time(string text) =>
            text == null ? null : DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>An event's start or end: its time, or the local midnight of an all-day event's date.</summary>
        private static DateTimeOffset EventTime(JsonNode time) =>
            Time((string)time!["dateTime"]) ?? new DateTimeOffset(DateTime.ParseExact((string)time["date"]!, "yyyy-MM-dd", CultureInfo.InvariantCulture));
    }
}
