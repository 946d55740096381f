// Stand-in for Exchange Web Services' FindItem (SOAP 1.1, POST /EWS/Exchange.asmx, Basic
// authentication): a calendar view (start, end, maximum entries) of the user's default calendar
// gives that user's items of the data file that overlap the view, in a FindItemResponse.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CalendarServer
{
    internal static class Ews
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace M = "http://schemas.microsoft.com/exchange/services/2006/messages";
        private static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";

        public static void Map(WebApplication app, JsonObject data)
        {
            app.MapPost("/EWS/Exchange.asmx", async (HttpRequest request, HttpResponse response) =>
            {
                var user = FindUser(data, request.Headers.Authorization.ToString());
                if (user == null)
                {
                    response.StatusCode = StatusCodes.Status401Unauthorized;
                    response.Headers.WWWAuthenticate = "Basic realm=\"127.0.0.1\"";
                    return;
                }

                var envelope = await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted);
                var findItem = envelope.Root?.Element(Soap + "Body")?.Element(M + "FindItem");
                var view = findItem?.Element(T + "CalendarView");
                if (view == null)
                {
                    response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }

                var folder = (string)findItem.Element(M + "ParentFolderIds")?.Element(T + "DistinguishedFolderId")?.Attribute("Id");
                var start = XmlConvert.ToDateTime((string)view.Attribute("StartDate"), XmlDateTimeSerializationMode.Utc);
                var end = XmlConvert.ToDateTime((string)view.Attribute("EndDate"), XmlDateTimeSerializationMode.Utc);
                var max = (int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue;

                XElement message;
                if (folder != "calendar")
                    message = ErrorMessage("ErrorFolderNotFound", "The specified folder could not be found in the store.");
                else if (end < start)
                    message = ErrorMessage("ErrorCalendarEndDateIsEarlierThanStartDate", "EndDate is earlier than StartDate.");
                else
                {
                    var inView = user["items"]!.AsArray()
                        .Where(i => Time(i["start"]) < end && Time(i["end"]) > start)
                        .OrderBy(i => Time(i["start"]))
                        .ToList();
                    message = new XElement(M + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                        new XElement(M + "ResponseCode", "NoError"),
                        new XElement(M + "RootFolder",
                            new XAttribute("TotalItemsInView", inView.Count),
                            new XAttribute("IncludesLastItemInRange", XmlConvert.ToString(inView.Count <= max)),
                            new XElement(T + "Items", inView.Take(max).Select(CalendarItem))));
                }

                var answer = new XDocument(new XElement(Soap + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "s", Soap),
                    new XElement(Soap + "Body",
                        new XElement(M + "FindItemResponse",
                            new XAttribute(XNamespace.Xmlns + "m", M), new XAttribute(XNamespace.Xmlns + "t", T),
                            new XElement(M + "ResponseMessages", message)))));
                response.ContentType = "text/xml; charset=utf-8";
                await response.WriteAsync(answer.ToString(SaveOptions.DisableFormatting));
            });
        }

        /// <summary>The data file's user whose name and password the Basic header carries.</summary>
        private static JsonNode FindUser(JsonObject data, string authorization)
        {
            if (!authorization.StartsWith("Basic ", StringComparison.Ordinal)) return null;
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization["Basic ".Length..]));
            }
            catch (FormatException)
            {
                return null;
            }

            var colon = credentials.IndexOf(':');
            if (colon < 0) return null;
            return data["ews"]?.AsArray().FirstOrDefault(u =>
                (string)u["userName"] == credentials[..colon] && (string)u["password"] == credentials[(colon + 1)..]);
        }

        private static XElement ErrorMessage(string code, string text) =>
            new(M + "FindItemResponseMessage", new XAttribute("ResponseClass", "Error"),
                new XElement(M + "MessageText", text),
                new XElement(M + "ResponseCode", code));

        private static XElement CalendarItem(JsonNode item) =>
            new(T + "CalendarItem",
                new XElement(T + "ItemId", new XAttribute("Id", (string)item["id"]), new XAttribute("ChangeKey", (string)item["id"])),
                new XElement(T + "Subject", (string)item["subject"]),
                item["categories"] is JsonArray categories
                    ? new XElement(T + "Categories", categories.Select(c => new XElement(T + "String", (string)c)))
                    : null,
                new XElement(T + "Start", XmlConvert.ToString(Time(item["start"]), XmlDateTimeSerializationMode.Utc)),
                new XElement(T + "End", XmlConvert.ToString(Time(item["end"]), XmlDateTimeSerializationMode.Utc)),
                new XElement(T + "IsAllDayEvent", XmlConvert.ToString((bool?)item["isAllDay"] ?? false)),
                (string)item["location"] is { } location ? new XElement(T + "Location", location) : null);

        private static DateTime Time(JsonNode time) => DateTime.Parse((string)time, CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    }
}
