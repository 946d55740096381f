/*
 * Fixed sign-in settings: client identifier, redirect address and requested Graph scope.
 */
using ClientPlugins.Timelines.ExchangeCalendar;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class AuthenticationConstants
    {
        public const string ClientId = "YOUR_CLIENT_ID";
        public const string ReplyUri  = "http://localhost";
        /// <summary>
        /// The .default suffix requests every permission already configured for the app
        /// registration.
        /// </summary>
        public const string GraphResource = "https://graph.microsoft.com/.default";
    }
}
