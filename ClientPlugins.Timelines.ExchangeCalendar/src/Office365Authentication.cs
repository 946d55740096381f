/*
 * Obtains Office 365 access tokens through MSAL and hands them, along with the serialized token
 * cache, to a shared Office365Credentials object. RefreshTokenSilentlyAsync first loads the stored
 * cache bytes from the credentials. It then either runs interactive sign-in or builds a public
 * client that loads those bytes before access and tries a silent token request for the first
 * cached account. The after-access hook captures the cache whenever MSAL changes it, so the bytes
 * passed to SetGlobalCredentials hold the latest tokens. If the silent path raises
 * MsalUiRequiredException, it falls back to interactive sign-in; any other error is logged and
 * rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365Authentication
{
    private readonly Office365Credentials globalCredentials;
    /// <summary>
    /// Cache bytes shared between the MSAL hooks and the credentials. They are loaded from the
    /// credentials at the start of a refresh and replaced by AfterAccessNotification whenever MSAL
    /// changes the cache.
    /// </summary>
    private byte[] serializedTokenCache;

    private const string SerializedTokenCacheFormat = "MsalV3";

    public Office365Authentication(Office365Credentials globalCredentials)
    {
        this.globalCredentials = globalCredentials;
    }

    public async Task AuthenticateAsync()
    {
        var pca = PublicClientApplicationBuilder.Create(InfoKeepOut.awL)
                                                .WithRedirectUri(InfoKeepOut.aFb)
                                                .Build();

        // This is registered before the interactive call so the newly issued tokens are serialized
        // into serializedTokenCache before they are stored in the credentials below.
        pca.UserTokenCache.SetAfterAccess(this.AfterAccessNotification);

        var authResult = await pca.AcquireTokenInteractive(new[] { InfoKeepOut.axm })
                                  .ExecuteAsync();

        this.globalCredentials.SetGlobalCredentials(authResult, this.serializedTokenCache, InfoKeepOut.aDG);
    }

    /// <summary>
    /// Refreshes the access token silently (without UI interaction).
    /// </summary>
    /// <param name="shouldAuthenticate">whether should launch authentication if failed to refresh token silently</param>
    /// <returns>a <see cref="Task"/> instance.</returns>
    public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
    {
        try
        {
            // This must come first so the silent path's BeforeAccess hook reads the stored cache,
            // and so the stored bytes are kept if MSAL reports no cache change.
            this.serializedTokenCache = this.globalCredentials.SerializedTokenCache;

            if (shouldAuthenticate)
            {
                await this.AuthenticateAsync().ConfigureAwait(false);
                return;
            }

            var pca = PublicClientApplicationBuilder.Create(InfoKeepOut.awL)
                                                    .WithRedirectUri(InfoKeepOut.aFb)
                                                    .Build();

            // Without this hook the new client starts with an empty cache, and GetAccountsAsync
            // finds no accounts to sign in silently.
            pca.UserTokenCache.SetBeforeAccess(this.BeforeAccessNotification);

            var accounts = await pca.GetAccountsAsync()
                                    .ConfigureAwait(false);

            pca.UserTokenCache.SetAfterAccess(this.AfterAccessNotification);

            // FirstOrDefault yields null when the cache holds no account. An
            // MsalUiRequiredException from this call is sent to interactive sign-in below.
            var authResult = await pca.AcquireTokenSilent(new[] { InfoKeepOut.aFu }, accounts.FirstOrDefault())
                                      .ExecuteAsync();

            this.globalCredentials.SetGlobalCredentials(authResult, this.serializedTokenCache, InfoKeepOut.aGR);
        }
        catch (MsalUiRequiredException)
        {
            await this.AuthenticateAsync()
                      .ConfigureAwait(false);
        }
        catch (System.Exception ex)
        {
            ApplicationLog.WriteError(ex);
            // Rethrowing keeps the original stack trace, so callers still see the failure after it
            // has been logged.
            throw;
        }
    }

    /// <summary>
    /// A notification method that is called each time before the cache is accessed.
    /// </summary>
    private void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        if (this.serializedTokenCache != null)
        {
            try
            {
                // The MSAL v3 format is tried first. If the bytes can't be read that way, the ADAL
                // v3 format is tried, and a failure there is only logged, leaving the cache
                // without entries.
                args.TokenCache.DeserializeMsalV3(this.serializedTokenCache, false);
            }
            catch (System.Exception ex)
            {
                ApplicationLog.WriteError(ex);

                try
                {
                    args.TokenCache.DeserializeAdalV3(this.serializedTokenCache);
                }
                catch (System.Exception adalEx)
                {
                    ApplicationLog.WriteError(adalEx);
                }
            }
        }
    }

    /// <summary>
    /// A notification method that is called each time after the cache is accessed.
    /// </summary>
    private void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        // The cache is serialized only when MSAL reports a change, so accesses that leave the
        // cache unchanged keep the previous bytes.
        if (args.HasStateChanged)
        {
            this.serializedTokenCache = args.TokenCache.SerializeMsalV3();
        }
    }
}
