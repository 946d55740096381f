using System;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class Helpers
{
    public const string TokenTypeBearer = "Bearer";
    public const string MediaTypeApplicationJson = "application/json";

    /// <summary>Graph gives event times in the time zone this header names: UTC, as the importer takes them.</summary>
    public const string PreferHeader = "Prefer";
    public const string OutlookHeaderString = "outlook.timezone=\"UTC\"";

    /// <summary>The key under which Graph's answer holds the events.</summary>
    public const string ValueKey = "value";

    /// <summary>Microsoft Graph's address; the MICROSOFT_GRAPH_URL environment variable points it elsewhere.</summary>
    public static string MicrosoftGraphEmeaApiEndpoint =>
        Environment.GetEnvironmentVariable("MICROSOFT_GRAPH_URL") ?? "https://graph.microsoft.com/v1.0";
}
