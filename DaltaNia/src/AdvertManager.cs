/*
 * Fetches adverts from the ad service and handles one exit advert. SetupExitAdUnitId caches a
 * single image unit in the background. ShowExitAdvert later reports a closed event for that unit
 * and opens its redirect with a cid tag added. OpenAdvert fetches units for any slot and stamps
 * each one with the unit id and ad type it was asked for, so later event reports can read them
 * back from the unit. Click and close notifications reach host subscribers through two static
 * events. All state is static, and ShowExitAdvert does nothing until the background fetch has
 * stored a unit.
 */
using DaltaNia.Models;
using DaltaNia.Services;
using DaltaNia.Services.Apis;
using DaltaNia.Services.Common;
using DaltaNia.Services.Core.Common;
using DaltaNia.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DaltaNia
{
    public class AdvertManager
    {
        /// <summary>
        /// Raised by OnClickAdvertEvent with the unit id as the argument and a null sender.
        /// </summary>
        public static event EventHandler<string> ClickAdvertEvent;
        public static event EventHandler<string> CloseAdvertEvent;

        private AdvertManager()
        {
        }

        /// <summary>
        /// Set only by the background fetch in SetupExitAdUnitId. While it is null, ShowExitAdvert
        /// skips both the report and the redirect.
        /// </summary>
        private static AdvertUnitEntity ExitAdUnit { get; set; }
        /// <summary>
        /// Set synchronously before the fetch starts, so it can name a unit whose advert has not
        /// arrived yet.
        /// </summary>
        private static string ExitAdUnitId { get; set; }

        public static void SetupExitAdUnitId(string exitAdUnitId)
        {
            ExitAdUnitId = exitAdUnitId;
            // The fetch is started without waiting, so this method returns at once and gives no
            // signal when ExitAdUnit becomes available.
            Task.Run(async () =>
            {
                try
                {
                    MAdvertisement mAdvertisement = new MAdvertisement();
                    var result = await mAdvertisement.GetAdvertisementsAsync(exitAdUnitId, "image", 1);
                    // A failed or empty result is only logged, and ExitAdUnit keeps whatever value
                    // it had before.
                    if (result.Success && result.Data.Count > 0)
                    {
                        ExitAdUnit = result.Data[0];
                        return;
                    }
                    LogHelper.WriteLog($"exitAdUnitId={exitAdUnitId} 广告已被关闭");
                }
                catch (Exception ex)
                {
                    // Nothing awaits this task, so exceptions are logged here and go no further.
                    LogHelper.WriteError(ex, "SetupExitAdUnitId");
                }
            });
        }

        public static AsyncProcessResult ShowExitAdvert()
        {
            AsyncProcessResult result = new AsyncProcessResult();
            try
            {
                if (ExitAdUnit != null)
                {
                    // The closed report runs on a pool task that is not awaited, and the redirect
                    // below is opened whether or not the report succeeds.
                    Task.Run(async () =>
                    {
                        MAdvertisement mAdvertisement = new MAdvertisement();
                        result = await mAdvertisement.ReportEventAsync(ExitAdUnitId, AdType.Exit, "closed", ExitAdUnit.ResourceId, ExitAdUnit.MaterialId, "");
                    }).ConfigureAwait(false).GetAwaiter();
                    // 点击跳转
                    AdvertUnitEntity advertUnitEntity = ExitAdUnit;
                    // The redirect defaults to the web page. For a windows.appstore target it is
                    // replaced by a Store product-page URI built from ProductId.
                    String redirectUrl = advertUnitEntity.Redirect.Webpage;
                    if (advertUnitEntity.Redirect.Target == "windows.appstore")
                        redirectUrl = "ms-windows-store://pdp/?ProductId=" + advertUnitEntity.Redirect.WindowsApp.ProductId;
                    if (!String.IsNullOrEmpty(redirectUrl))
                    {
                        // Adds a cid tag of the form ad-{unitId}:{resourceId}. For unit U and
                        // resource R, a URL already ending in ?a=1 gets &cid=ad-U:R, and a URL
                        // with no query gets ?cid=ad-U:R.
                        if (redirectUrl.Contains("?"))
                            redirectUrl = redirectUrl + "&cid=ad-" + ExitAdUnitId + ":" + advertUnitEntity.ResourceId;
                        else
                            redirectUrl = redirectUrl + "?cid=ad-" + ExitAdUnitId + ":" + advertUnitEntity.ResourceId;
                        // Only absolute http, https or ms-windows-store URIs are passed to
                        // Process.Start, which opens them with the shell's default handler. Any
                        // other value is only logged.
                        if (Uri.TryCreate(redirectUrl, UriKind.Absolute, out Uri redirectUri) && IsLaunchableScheme(redirectUri))
                            Process.Start(redirectUri.AbsoluteUri);
                        else
                            LogHelper.WriteLog($"exitAdUnitId={ExitAdUnitId} redirect not opened");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building or opening the redirect are recorded in the result
                // rather than thrown.
                result.SetErrorResult(ex);
            }
            return result;
        }

        /// <summary>
        /// Uri lower-cases the scheme it parses, so the ordinal http and https checks match any
        /// input casing.
        /// </summary>
        private static bool IsLaunchableScheme(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp
                || uri.Scheme == Uri.UriSchemeHttps
                || string.Equals(uri.Scheme, "ms-windows-store", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Couplet slots request two units and every other type requests one. Returns null when the
        /// service sends no data, because the null-conditional skips the stamping step.
        /// </summary>
        public async static Task<List<AdvertUnitEntity>> OpenAdvert(string unitId, string media, AdType adType)
        {
            //开始获取广告数据
            MAdvertisement advertisement = new MAdvertisement();
            var result = await advertisement.GetAdvertisementsAsync(unitId, media, adType == AdType.Couplet ? 2 : 1);
            // Each unit records the unit id and ad type it was fetched for, so
            // MathUtilities.ReportAdEvent can report events from the unit alone.
            result.Data?.ForEach(unit => { unit.CurrentUnitid = unitId; unit.CurrentAdType = adType; });
            return result.Data;
        }

        /// <summary>
        /// Exceptions from subscribers are swallowed, so a throwing handler does not break the
        /// report call that raised the event.
        /// </summary>
        internal static void OnClickAdvertEvent(string args)
        {
            try
            {
                ClickAdvertEvent?.Invoke(null, args);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Subscriber exceptions are swallowed here, the same way as for the click event.
        /// </summary>
        internal static void OnCloseAdvertEvent(string args)
        {
            try
            {
                CloseAdvertEvent?.Invoke(null, args);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 检查是否安装了媒体显示器
        /// </summary>
        /// <returns></returns>
        private static bool CheckMediaPlayerIsInstalled()
        {
            // Returns true at once if the first component key has IsInstalled equal to "1".
            // Otherwise the second key decides. A missing key or value gives false, and a registry
            // exception is swallowed and also gives false.
            bool value = false;
            try
            {
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Active Setup\Installed Components\{6BF52A52-394A-11d3-B153-00C04F79FAA6}");
                if (registryKey != null)
                {
                    object o = registryKey.GetValue("IsInstalled");
                    if (o != null && o.ToString() == "1")
                    {
                        return true;
                    }
                }
                RegistryKey registryKey1 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Active Setup\Installed Components\{22d6f312-b0f6-11d0-94ab-0080c74c7e95}");
                if (registryKey1 != null)
                {
                    object o = registryKey1.GetValue("IsInstalled");
                    if (o != null && o.ToString() == "1")
                    {
                        value = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return value;
        }

        /// <summary>
        /// Sends a rewarded event carrying the given reward id. Errors are logged and returned in
        /// the result, not thrown.
        /// </summary>
        public static async Task<AsyncProcessResult> ReportMgRewardFulfillmentAsync(string unitId, string resourceId, string materialId, string rewardId)
        {
            AsyncProcessResult result = new AsyncProcessResult();
            try
            {
                MAdvertisement mAdvertisement = new MAdvertisement();
                result = await mAdvertisement.ReportEventAsync(unitId, AdType.Reward, "rewarded", resourceId, materialId, rewardId);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(ex, "ReportEventAsync");
                result.SetErrorResult(ex);
            }
            return result;
        }
    }
}
