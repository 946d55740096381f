/*
 * Timeline subclass with typed properties for colour, Office 365 token data and the calendar id.
 * Each property is read from and written to the base Properties dictionary under a key equal to
 * its name.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            get => GetPropertyValueOrDefault<int>("Color");
            // Setters write straight into Properties, the same dictionary the importer reads for
            // the legacy user name and password.
            set => Properties["Color"] = value;
        }

        /// <summary>
        /// A non-null value here makes the importer use the Office 365 service, unless a user name
        /// and password are also stored.
        /// </summary>
        public string AccessToken
        {
            get => GetPropertyValueOrDefault<string>("AccessToken");
            set => Properties["AccessToken"] = value;
        }

        public int[] SerializedTokenCache
        {
            get => GetPropertyValueOrDefault<int[]>("SerializedTokenCache"); 
            set => Properties["SerializedTokenCache"] = value;
        }

        public string ValidUntilUtc
        {
            get => GetPropertyValueOrDefault<string>("ValidUntilUtc");
            set => Properties["ValidUntilUtc"] = value;
        }

        public string SerializedTokenCacheFormat
        {
            get => GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat");
            set => Properties["SerializedTokenCacheFormat"] = value;
        }

        public string ExchangeCalendarId
        {
            get => GetPropertyValueOrDefault<string>("ExchangeCalendarId");
            set => Properties["ExchangeCalendarId"] = value;
        }
        
        public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) 
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
