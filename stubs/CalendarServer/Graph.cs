// Stand-in for Microsoft Graph's calendar view (GET /v1.0/me/calendar/calendarView): the events
// of the account whose token the Bearer header carries that overlap startDateTime..endDateTime.
// Times are kept and given in UTC, as the plug-in asks (Prefer: outlook.timezone="UTC").
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CalendarServer
{
    internal static class Graph
    {
        public static void Map(WebApplication app, JsonObject data)
        {
            app.MapGet("/v1.0/me/calendar/calendarView", (HttpRequest request) =>
            {
                var token = CalendarServer.BearerToken(request);
                var account = token != null
                    ? data["graph"]?.AsArray().FirstOrDefault(a => (string)a["token"] == token)
                    : null;
                if (account == null)
                    return Error(StatusCodes.Status401Unauthorized, "InvalidAuthenticationToken", "Access token is empty or invalid.");

                if (!TryParseUtc(request.Query["startDateTime"], out var start) || !TryParseUtc(request.Query["endDateTime"], out var end))
                    return Error(StatusCodes.Status400BadRequest, "ErrorInvalidParameter",
                        "This request requires a time window specified by the query string parameters StartDateTime and EndDateTime.");

                var events = account["events"]!.AsArray()
                    .Where(e => Time(e["start"]) < end && Time(e["end"]) > start)
                    .OrderBy(e => Time(e["start"]))
                    .Select(e => e.DeepClone())
                    .ToArray();
                return Results.Json(new JsonObject { ["value"] = new JsonArray(events) });
            });
        }

        private static DateTime Time(JsonNode time) => DateTime.Parse((string)time!["dateTime"], CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        private static bool TryParseUtc(string text, out DateTime time) => DateTime.TryParse(text, CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time);

        private static IResult Error(int status, string code, string message) =>
            Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, statusCode: status);
    }
}
