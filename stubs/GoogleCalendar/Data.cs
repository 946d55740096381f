// Stand-in for the Google Calendar v3 client library's data classes: the JSON answers that the
// calendar plug-in reads (colours, calendar list entries, events), fields it reads only.
using System;
using System.Collections.Generic;
using System.Globalization;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3.Data
{
    public class ColorDefinition
    {
        [JsonProperty("background")] public virtual string Background { get; set; }
        [JsonProperty("foreground")] public virtual string Foreground { get; set; }
    }

    public class Colors : IDirectResponseSchema
    {
        /// <summary>Calendar colours by colour id.</summary>
        [JsonProperty("calendar")] public virtual IDictionary<string, ColorDefinition> Calendar { get; set; }
        public virtual string ETag { get; set; }
    }

    public class CalendarListEntry
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("summary")] public virtual string Summary { get; set; }
        [JsonProperty("description")] public virtual string Description { get; set; }
        [JsonProperty("colorId")] public virtual string ColorId { get; set; }
        [JsonProperty("backgroundColor")] public virtual string BackgroundColor { get; set; }
    }

    public class CalendarList : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<CalendarListEntry> Items { get; set; }
        public virtual string ETag { get; set; }
    }

    public class EventDateTime
    {
        /// <summary>The date of an all-day event, yyyy-MM-dd.</summary>
        [JsonProperty("date")] public virtual string Date { get; set; }

        /// <summary>The time of a timed event as RFC 3339 text.</summary>
        [JsonProperty("dateTime")] public virtual string DateTimeRaw { get; set; }

        /// <summary>The time of a timed event, as local time.</summary>
        [JsonIgnore]
        public virtual DateTime? DateTime => DateTimeRaw == null
            ? null
            : DateTimeOffset.Parse(DateTimeRaw, CultureInfo.InvariantCulture).LocalDateTime;
    }

    public class Event
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("summary")] public virtual string Summary { get; set; }
        [JsonProperty("description")] public virtual string Description { get; set; }
        [JsonProperty("location")] public virtual string Location { get; set; }
        [JsonProperty("start")] public virtual EventDateTime Start { get; set; }
        [JsonProperty("end")] public virtual EventDateTime End { get; set; }
    }

    public class Events : IDirectResponseSchema
    {
        [JsonProperty("items")] public virtual IList<Event> Items { get; set; }
        public virtual string ETag { get; set; }
    }
}
