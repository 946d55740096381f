/*
 * Converts a Google Calendar API event into a plain object with settable properties, which the
 * importer turns into activities. Timed events keep their DateTime values; date-only events are
 * flagged as all-day and get their bounds parsed from the date string.
 */
using Google.Apis.Calendar.v3.Data;
using System;
using System.Globalization;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarEvent
    {
        private string _id;
        private DateTime _startTime;
        private DateTime _endTime;
        private string _summary;
        private string _description;
        private string _location;
        private bool _isAllDay;

        public string Id { get => _id; set => _id = value; }
        public DateTime StartTime { get => _startTime; set => _startTime = value; }
        public DateTime EndTime { get => _endTime; set => _endTime = value; }
        public string Summary { get => _summary; set => _summary = value; }
        public string Description { get => _description; set => _description = value; }
        public string Location { get => _location; set => _location = value; }
        public bool IsAllDay { get => _isAllDay; set => _isAllDay = value; }
        
        /// <summary>
        /// Start and End must be non-null. An event counts as all-day only when Start has no
        /// DateTime; End is not consulted for that decision.
        /// </summary>
        public static CalendarEvent FromGoogleEvent(Event googleEvent)
        {
            var calendarEvent = new CalendarEvent
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Description = googleEvent.Description,
                Location = googleEvent.Location,
            };
            // Set time and check if all day
            calendarEvent.IsAllDay = !googleEvent.Start.DateTime.HasValue;
            
            // A date-only value in the yyyy-MM-dd format is parsed with the invariant culture to
            // midnight of that day. A null Date string makes ParseExact throw.
            calendarEvent.StartTime = googleEvent.Start.DateTime.HasValue
                ? googleEvent.Start.DateTime.Value
                : DateTime.ParseExact(googleEvent.Start.Date, "yyyy-MM-dd",
                    CultureInfo.InvariantCulture);
            
            calendarEvent.EndTime = googleEvent.End.DateTime.HasValue
                ? googleEvent.End.DateTime.Value
                : DateTime.ParseExact(googleEvent.End.Date, "yyyy-MM-dd",
                    CultureInfo.InvariantCulture);
            return calendarEvent;
        }
    }
}
