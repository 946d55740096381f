/*
 * Reads Google Calendar data through the Calendar API v3 with read-only scope, authorizing per
 * timeline key and keeping tokens in a file store at the given folder. Each public read first
 * obtains a credential through GetCredentialsAsync and builds a fresh CalendarService from it.
 * GetCalendarEvents loads the calendar colour map once into CalendarColors, lists the account's
 * calendars, keeps the requested ones and fetches each one's events in the time window.
 * GetCalendarList turns every calendar of the account into a wizard list item with a brush for its
 * background colour.
 */
#nullable enable

using Finkit.ManicTime.Shared.Helpers;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// Passing true makes keyPath the full folder path for stored tokens, rather than a folder
        /// name under the application data directory.
        /// </summary>
        private readonly FileDataStore _store;

        private readonly string ClientSecret;
        private readonly string ClientId;

        /// <summary>
        /// Null means the colour map has not been fetched yet; it is filled once and then reused by
        /// every later event query.
        /// </summary>
        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

        public GoogleCalendarService(string keyPath)
        {
            ClientSecret = @"YOUR_CLIENT_SECRET";
            ClientId = @"YOUR_CLIENT_ID.apps.googleusercontent.com";
            _store = new FileDataStore(keyPath, true);
        }

        /// <summary>
        /// Does nothing once CalendarColors is set; otherwise it makes one Colors.Get request and
        /// keeps only the calendar colour map, keyed by colour id.
        /// </summary>
        public async Task GetColors(string timelineKey)
        {
            if (CalendarColors == null)
            {
                var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None).ConfigureAwait(true);

                var service =
                    new CalendarService(new BaseClientService.Initializer
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "ManicTime",
                    });
                var result = await service.Colors.Get().ExecuteAsync().ConfigureAwait(true);
                CalendarColors = result.Calendar;
            }
        }

        /// <summary>
        /// timelineKey is the user key under which the token is stored, so each timeline authorizes
        /// separately; when the store has no token for that key, the broker runs the interactive
        /// consent flow first.
        /// </summary>
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var secrets = new ClientSecrets
                {
                    ClientId = ClientId,
                    ClientSecret = ClientSecret
                };

                // Only this read-only scope is requested, so the stored token permits reading
                // calendars and events and nothing else.
                var scopes = new[] { CalendarService.Scope.CalendarReadonly };

                return await GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, scopes, timelineKey, cancellationToken, _store, null)
                    .ConfigureAwait(true);
            }
            catch (ArgumentException)
            {
                throw new Exception("Client secrets license file for Calendar API not found or client is not authorized.");
            }
        }

        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to,
            string[] calendarIds)
        {
            if (CalendarColors == null)
            {
                await GetColors(timelineKey).ConfigureAwait(true);
            }

            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None).ConfigureAwait(true);

            var service =
                new CalendarService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "ManicTime",
                });

            var calendarList = (await service.CalendarList.List().ExecuteAsync().ConfigureAwait(true)).Items;
            var resultArray = new List<CalendarGroup>();
            // A null calendarIds makes the condition false for every calendar, giving an empty
            // result; ids ["a","b"] against an account with calendars a and c yield one group, for
            // a, in the account's list order.
            foreach (var calendar in calendarList.Where(a => calendarIds?.Contains(a.Id) == true))
            {
                var result = await GetCalendarEvents(service, calendar.Id, from, to).ConfigureAwait(true);
                // The group's colour comes from the cached map, looked up by the calendar's own
                // colour id.
                var calendarGroup = new CalendarGroup
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = CalendarColors[calendar.ColorId].Background.ToRgb(),
                    CalendarEvents = result.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
                };
                resultArray.Add(calendarGroup);
            }

            return resultArray.ToArray();
        }

        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            var request = service.Events.List(calendarId);
            request.TimeMin = from;
            request.TimeMax = to;
            // Expands recurring events into separate occurrences, so a weekly meeting over a
            // three-week window comes back as three events.
            request.SingleEvents = true;
            return await request.ExecuteAsync().ConfigureAwait(true);
        }

        public async Task<Wizard.GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None).ConfigureAwait(true);

            var service =
                new CalendarService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "ManicTime",
                });

            var calendarList = (await service.CalendarList.List().ExecuteAsync().ConfigureAwait(true)).Items;
            // Every calendar of the account is returned, each initially checked.
            return calendarList.Select(GetCalendarListItem).ToArray();
        }

        /// <summary>
        /// Unpacks a packed ARGB integer into a WPF colour; for example 0xFF336699 gives A 255, R
        /// 51, G 102, B 153.
        /// </summary>
        private System.Windows.Media.Color ColorFromArgb(int color)
        {
            var drawingColor = System.Drawing.Color.FromArgb(color);
            return System.Windows.Media.Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
        }

        private Wizard.GoogleCalendarListItem GetCalendarListItem(CalendarListEntry calendar)
        {
            return new Wizard.GoogleCalendarListItem
            {
                IsChecked = true,
                Summary = calendar.Summary,
                Id = calendar.Id,
                Description = calendar.Description,
                BackgroundColor = new SolidColorBrush(ColorFromArgb(calendar.BackgroundColor.ToArgb()))
            };
        }
    }
}
