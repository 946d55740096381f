/*
 * Holds the current Office 365 sign-in state: the access token, its expiry, the account name, and
 * the serialized token cache with its format tag. The values come from the constructor, from an
 * MSAL AuthenticationResult after sign-in or refresh, or from the values stored on an
 * ExchangeCalendarTimeline. Every property is read-only outside the class.
 */
using System;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365Credentials
{
    private DateTimeOffset validUntilUtc;
    private string accessToken;
    private string email;
    private byte[] serializedTokenCache;
    private string serializedTokenCacheFormat;

    internal DateTimeOffset ValidUntil
    {
        get => this.validUntilUtc;
        private set => this.validUntilUtc = value;
    }

    internal string AccessToken
    {
        get => this.accessToken;
        private set => this.accessToken = value;
    }

    internal string Email
    {
        get => this.email;
        private set => this.email = value;
    }

    internal byte[] SerializedTokenCache
    {
        get => this.serializedTokenCache;
        private set => this.serializedTokenCache = value;
    }

    internal string SerializedTokenCacheFormat
    {
        get => this.serializedTokenCacheFormat;
        private set => this.serializedTokenCacheFormat = value;
    }

    public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache)
    {
        this.ValidUntil = validUntilUtc;
        this.AccessToken = accessToken;
        this.Email = email;
        this.SerializedTokenCache = serializedTokenCache;
    }

    public Office365Credentials()
    {
    }

    public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
    {
        // The expiry is converted to UTC, so ValidUntil comparisons don't depend on the local time
        // offset.
        this.ValidUntil = authResult.ExpiresOn.ToUniversalTime();
        this.Email = authResult.Account.Username;
        this.SerializedTokenCache = serializedTokenCache;
        this.AccessToken = authResult.AccessToken;
        this.SerializedTokenCacheFormat = serializedTokenCacheFormat;
    }

    public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
    {
        try
        {
            // A stored expiry that can't be parsed becomes DateTimeOffset.MinValue, so the token
            // reads as already expired.
            this.ValidUntil = DateTimeOffset.Parse(timeline.ValidUntilUtc);
        }
        catch (System.FormatException)
        {
            this.ValidUntil = DateTimeOffset.MinValue;
        }

        this.AccessToken = timeline.AccessToken;
        // Each stored element is cast to a byte to rebuild the cache bytes that
        // Office365Authentication reads back through SerializedTokenCache.
        this.SerializedTokenCache = timeline.SerializedTokenCache.Select(x => (byte)x).ToArray();
        this.SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
    }
}
