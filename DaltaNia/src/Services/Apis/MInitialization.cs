/*
 * Facade over InitializationService for session setup. It obtains the service from MServiceManager
 * and forwards each call with its arguments unchanged. InitializeAsync yields the first access
 * token and RefreshTokenAsync renews it. The pending-app calls take a session id, and the privacy
 * call reports consent for a device. ConfigureAwait(false) keeps continuations off the caller's
 * context.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DaltaNia.Models;
using DaltaNia.Services.Core.Common;
using DaltaNia.Services.LogicService;

namespace DaltaNia.Services.Apis
{
    internal class MInitialization
    {
        #region Internal Method

        /// <summary>
        /// appKey becomes the appId query parameter of the signed initialize request.
        /// </summary>
        internal async Task<AsyncProcessResult<AccessTokenEntity>> InitializeAsync(string appKey)
        {
            return await MServiceManager.GetService<InitializationService>()
                .InitializeAsync(appKey).ConfigureAwait(false);
        }

        /// <summary>
        /// Both values go out as query parameters of a request that is signed with the device
        /// signature, not sent with a bearer token.
        /// </summary>
        internal async Task<AsyncProcessResult<AccessTokenEntity>> RefreshTokenAsync(string refreshToken, string sessionId)
        {
            return await MServiceManager.GetService<InitializationService>()
                .RefreshTokenAsync(refreshToken, sessionId).ConfigureAwait(false);
        }
        internal async Task<AsyncProcessResult<List<PendingAppEntity>>> GetPendingAppsAsync(string sessionId)
        {
            return await MServiceManager.GetService<InitializationService>()
                .GetPendingAppsAsync(sessionId).ConfigureAwait(false);
        }

        /// <summary>
        /// An empty list sends an empty array of package names.
        /// </summary>
        internal async Task<AsyncProcessResult> InstallPendingAppsAsync(string sessionId, List<string> listApps)
        {
            return await MServiceManager.GetService<InitializationService>()
                .InstallPendingAppsAsync(sessionId, listApps).ConfigureAwait(false);
        }

        /// <summary>
        /// did goes into the request body as given. The body's signature, however, is computed over
        /// the device's own id, not over this argument.
        /// </summary>
        internal async Task<AsyncProcessResult> PrivacyAuthorization(string did, CmpConsentEntity consent)
        {
            return await MServiceManager.GetService<InitializationService>()
                .PrivacyAuthorization(did, consent).ConfigureAwait(false);
        }

        #endregion
    }
}
