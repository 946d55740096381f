/*
 * Fetches calendar events for a date range from an HTTP endpoint, authorizing with a bearer token
 * kept in shared credentials. GetCalendarItems first awaits EnsureAccessToken, which renews the
 * token through the authentication object when it is near expiry. Renewal runs full authentication
 * when no token cache is stored and a silent refresh otherwise. After a renewal, a supplied
 * timeline is given copies of the new token, expiry and cache and is then saved.
 */
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        readonly Office365Authentication authentication;
        /// <summary>
        /// Read again after each renewal, so whatever the authentication calls leave here is what
        /// requests and timelines use.
        /// </summary>
        readonly Office365Credentials globCredentials;
        readonly TimelinesMessageClient timelinesMessageClient;

        public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient)
        {
            this.globCredentials = globCredentials;
            this.authentication = authentication;
            this.timelinesMessageClient = timelinesMessageClient;
        }

        public async Task<Office365CalendarItem[]> GetCalendarItems(
            DateTime from, DateTime to, ExchangeCalendarTimeline? timeline = null)
        {
            await EnsureAccessToken(timeline).ConfigureAwait(false);
            using var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(Helpers.TokenTypeBearer, globCredentials.AccessToken);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(Helpers.MediaTypeApplicationJson));
            httpClient.DefaultRequestHeaders.Add(Helpers.PreferHeader, Helpers.OutlookHeaderString);
            // Only the date parts of from and to reach the query, so their time-of-day components
            // are dropped.
            var response = await httpClient.GetAsync(
                $"{Helpers.MicrosoftGraphEmeaApiEndpoint}/me/calendar/calendarView?startDateTime={from:yyyy-MM-dd}&endDateTime={to:yyyy-MM-dd}").ConfigureAwait(false);
            string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // Any non-success status throws an Exception carrying the status code and the raw
                // response body.
                throw new($"[{response.StatusCode}] {content}");
            }

            var val = JToken.Parse(content);
            // The items are taken from the array under the response object's value key; if that
            // key is absent, the ToString call throws.
            return JsonConvert.DeserializeObject<Office365CalendarItem[]>(val[Helpers.ValueKey]!.ToString(), JsonSettings.Default)!;
        }

        async Task EnsureAccessToken(ExchangeCalendarTimeline? timeline)
        {
            // Renews once fewer than two minutes of validity remain, so a token does not lapse
            // during the request that follows.
            if (globCredentials.ValidUntil < DateTimeOffset.UtcNow.Add(TimeSpan.FromMinutes(2)))
            {
                if (globCredentials.SerializedTokenCache == null)
                {
                    await authentication.AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    await authentication.RefreshTokenSilentlyAsync(shouldAuthenticate: false).ConfigureAwait(false);
                }

                // Refresh timeline
                if (timeline != null)
                {
                    UpdateTimeline(timeline);
                }
            }
        }

        void UpdateTimeline(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = globCredentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(globCredentials.ValidUntil);
            // Each byte of the cache becomes one int; the null-forgiving operator assumes renewal
            // always leaves a cache.
            timeline.SerializedTokenCache = globCredentials.SerializedTokenCache!.Select(b => (int)b).ToArray();
            timeline.SerializedTokenCacheFormat = globCredentials.SerializedTokenCacheFormat;

            // Blocks until the save completes, then copies the returned timestamp so the local
            // timeline matches the stored one.
            var updated = timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
            timeline.Timestamp = updated.Timestamp;
        }
    }
}
