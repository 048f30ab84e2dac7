/*
 * Holds the SDK session. SetupAsync stores the app key and secret, exchanges the app key for an
 * access token, and on success starts a background pending-app check and a token refresh timer.
 * InitCompleteEvent is raised after every setup attempt, successful or not, with a JSON copy of
 * the outcome. If a refresh is rejected, the timer stops itself and SetupAsync runs again, which
 * replaces the token and starts a new timer. AccessToken, AppKey, SecretKey and the timer are
 * static and shared by all callers.
 */
using DaltaNia.Models;
using DaltaNia.Services.Apis;
using DaltaNia.Services.Common;
using DaltaNia.Services.Core.Common;
using DaltaNia.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace DaltaNia
{
    public sealed class ApplicationManager
    {
        /// <summary>
        /// Used as both the first delay and the repeat interval, and set again after each tick.
        /// </summary>
        private static readonly TimeSpan RefreshPeriod = TimeSpan.FromMinutes(3);
        /// <summary>
        /// Only one timer is kept: StartRefreshTokenTimer disposes the previous timer before
        /// creating a new one.
        /// </summary>
        private static Timer _refreshTokenTimer;

        private ApplicationManager() { }

        /// <summary>
        /// Does nothing when no timer has been created.
        /// </summary>
        internal static void StopRefreshTokenTimer()
        {
            _refreshTokenTimer?.Dispose();
        }

        public static event EventHandler<string> InitCompleteEvent;

        public static string AppKey { get; private set; }
        public static string SecretKey { get; private set;  }
        public static AccessTokenEntity AccessToken { get; private set; }
        /// <summary>
        /// The is string pattern rejects a null Token, so both a null and an empty token count as
        /// not set up.
        /// </summary>
        public static bool SetupCompletedSuccessfully => AccessToken?.Token is string && AccessToken.Token.Length > 0;

        /// <summary>
        /// Success is set true only on the success branch, and AccessToken changes only there.
        /// SecretKey is not sent here but is kept so the refresh timer can run setup again.
        /// </summary>
        public static async Task<AsyncProcessResult> SetupAsync(string appKey, string secretKey)
        {
            AppKey = appKey;
            SecretKey = secretKey;
            var result = new AsyncProcessResult();
            // Carries the token data for InitCompleteEvent. On failure it stays as constructed,
            // with Success never set and no data.
            var initResult = new AsyncProcessResult<AccessTokenEntity>();
            try
            {
                MInitialization mInitialization = new MInitialization();
                var asyncResult = await mInitialization.InitializeAsync(appKey).ConfigureAwait(false);
                if (asyncResult.Success)
                {
                    result.Success = true;
                    AccessToken = asyncResult.Data;
                    initResult.Success = true;
                    initResult.Data = asyncResult.Data;
                    // Both background steps read AccessToken, so they start only after it is
                    // assigned.
                    CheckLocalPendingApps();
                    // 启动刷新token定时器
                    StartRefreshTokenTimer();
                }
            }
            catch (Exception ex)
            {
                // 出现异常时发送异常信息
                LogHelper.WriteError(ex, "SetupAsyncError");
                result.SetErrorResult(ex);
            }
            // The event is raised after both success and failure. Subscriber exceptions are
            // swallowed so that the setup result is still returned.
            try
            {
                string json = JsonHelper.ToJson(initResult);
                InitCompleteEvent?.Invoke(null, json);
            }
            catch
            {

            }
            return result;
        }

        /// <summary>
        /// Runs in the background. It fetches the session's pending apps and collects the ProductId
        /// of each Store app whose package folder exists under LocalApplicationData\Packages, then
        /// sends all ids in one InstallPendingAppsAsync call. For example, two pending apps with
        /// only one existing folder send a one-item list, and no matches send nothing.
        /// </summary>
        private static void CheckLocalPendingApps()
        {
            Task.Run(async () => {
                try
                {
                    string sessionId = AccessToken.SessionId;
                    MInitialization init = new MInitialization();
                    var result = await init.GetPendingAppsAsync(sessionId).ConfigureAwait(false);
                    if (result.Success && result.Data != null && result.Data.Count > 0)
                    {
                        // The inner try gives errors from the second call their own log title,
                        // separate from errors in the fetch.
                        try
                        {
                            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                            List<String> productIdList = new List<String>();
                            foreach (PendingAppEntity app in result.Data)
                            {
                                // Entries without Store app data are skipped.
                                if (app.WindowsStoreApp != null)
                                {
                                    String directoryPath = localAppData + "\\Packages\\" + app.WindowsStoreApp.PackageFamilyName;
                                    if (Directory.Exists(directoryPath))
                                    {
                                        productIdList.Add(app.WindowsStoreApp.ProductId);
                                    }
                                }
                            }
                            if (productIdList.Count > 0)
                            {
                                await init.InstallPendingAppsAsync(sessionId, productIdList).ConfigureAwait(false);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteError(ex, "InstallPendingAppsEx");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteError(ex, "CheckLocalPendingAppsEx");
                }
            });
        }

        private static void StartRefreshTokenTimer()
        {
            // With no valid token no timer is started, and any existing timer keeps running.
            if (!SetupCompletedSuccessfully) return;

            StopRefreshTokenTimer();

            // Each tick pauses the timer before the awaited refresh so that ticks cannot overlap.
            // The finally block re-arms the timer unless the tick switched to a full setup.
            _refreshTokenTimer = new Timer(async o=> {
                if (!SetupCompletedSuccessfully) return;
                bool stopRefreshTokenTimer = false;
                try
                {
                    _refreshTokenTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    MInitialization initialization = new MInitialization();
                    var result = await initialization.RefreshTokenAsync(AccessToken.RefreshToken, AccessToken.SessionId).ConfigureAwait(false);
                    // A rejected refresh disposes this timer and reruns SetupAsync, which starts a
                    // new timer on success. The flag stops finally from re-arming anything in that
                    // case.
                    if (result.ReturnValue)
                    {
                        AccessToken = result.Data;
                    }
                    else
                    {
                        stopRefreshTokenTimer = true;
                        StopRefreshTokenTimer();
                        await SetupAsync(AppKey, SecretKey);
                    }
                }
                catch(Exception)
                {
                    // An exception ends the tick quietly. Finally still runs and re-arms the
                    // timer, so another refresh is tried after one more period.
                    return;
                }
                finally
                {
                    if (!stopRefreshTokenTimer)
                        _refreshTokenTimer.Change(RefreshPeriod, RefreshPeriod);
                }
            }, null, RefreshPeriod, RefreshPeriod);
        }
        /// <summary>
        /// Declared async void, so callers cannot await it and failures are only logged. The
        /// consent is sent with DeviceInfo's current DeviceId.
        /// </summary>
        public static async void SendCMPResult(CmpConsentEntity cmpConsent)
        {
            try
            {
                MInitialization initialization = new MInitialization();
                await initialization.PrivacyAuthorization(DeviceInfo.Instance.DeviceId, cmpConsent).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(ex, "CMPConsentDecline");
            }
        }
    }
}
