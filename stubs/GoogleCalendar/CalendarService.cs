// Stand-in for the Google Calendar v3 client library: the service, its read-only scope and the
// requests the calendar plug-in makes (colours, calendar list, a calendar's events), built on the
// Google.Apis request pipeline. The address is the setting GOOGLE_CALENDAR_API_URL (default: the
// real service).
using System;
using System.Collections.Generic;
using System.Globalization;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public const string UrlSetting = "GOOGLE_CALENDAR_API_URL";
        private const string DefaultUrl = "https://www.googleapis.com/calendar/v3/";

        public CalendarService(Initializer initializer) : base(initializer)
        {
            Colors = new ColorsResource(this);
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
        }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public override string Name => "calendar";
        public override string BaseUri => BaseUriOverride ?? Environment.GetEnvironmentVariable(UrlSetting) ?? DefaultUrl;
        public override string BasePath => "";
        public override string BatchUri => null;
        public override string BatchPath => null;
        public override IList<string> Features => Array.Empty<string>();

        public virtual ColorsResource Colors { get; }
        public virtual CalendarListResource CalendarList { get; }
        public virtual EventsResource Events { get; }
    }

    /// <summary>A GET of the service's path, answered with TResponse.</summary>
    public abstract class CalendarBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        private readonly string _restPath;

        protected CalendarBaseServiceRequest(IClientService service, string methodName, string restPath) : base(service)
        {
            MethodName = methodName;
            _restPath = restPath;
            InitParameters();
        }

        public override string MethodName { get; }
        public override string HttpMethod => "GET";
        public override string RestPath => _restPath;
    }

    public class ColorsResource
    {
        private readonly IClientService _service;

        public ColorsResource(IClientService service) => _service = service;

        public virtual GetRequest Get() => new(_service);

        public class GetRequest : CalendarBaseServiceRequest<Colors>
        {
            public GetRequest(IClientService service) : base(service, "get", "colors")
            {
            }
        }
    }

    public class CalendarListResource
    {
        private readonly IClientService _service;

        public CalendarListResource(IClientService service) => _service = service;

        public virtual ListRequest List() => new(_service);

        public class ListRequest : CalendarBaseServiceRequest<Data.CalendarList>
        {
            public ListRequest(IClientService service) : base(service, "list", "users/me/calendarList")
            {
            }
        }
    }

    public class EventsResource
    {
        private readonly IClientService _service;

        public EventsResource(IClientService service) => _service = service;

        public virtual ListRequest List(string calendarId) => new(_service, calendarId);

        public class ListRequest : CalendarBaseServiceRequest<Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "list", "calendars/{calendarId}/events")
            {
                CalendarId = calendarId;
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public virtual string CalendarId { get; }

            public virtual DateTime? TimeMin { get; set; }
            public virtual DateTime? TimeMax { get; set; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public virtual string TimeMinRaw => TimeMin.HasValue ? new DateTimeOffset(TimeMin.Value).ToString("o", CultureInfo.InvariantCulture) : null;

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public virtual string TimeMaxRaw => TimeMax.HasValue ? new DateTimeOffset(TimeMax.Value).ToString("o", CultureInfo.InvariantCulture) : null;

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public virtual bool? SingleEvents { get; set; }

            protected override void InitParameters()
            {
                base.InitParameters();
                foreach (var name in new[] { "calendarId", "timeMin", "timeMax", "singleEvents" })
                {
                    RequestParameters.Add(name, new Parameter
                    {
                        Name = name, IsRequired = name == "calendarId",
                        ParameterType = name == "calendarId" ? "path" : "query"
                    });
                }
            }
        }
    }
}
