/*
 * Session and device-level requests. Initialization and token refresh carry the device-id
 * signature as a query parameter and no bearer token. The pending-app calls use the bearer token,
 * and the privacy call embeds the signature in its body. Each method configures a fresh
 * NormalTransport, attaches credentials last and returns the deserialized result. Initialization
 * sends the app key plus device, OS, network and SDK details as query parameters.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using DaltaNia.Models;
using DaltaNia.Services.Common;
using DaltaNia.Services.Core;
using DaltaNia.Services.Core.Common;
using DaltaNia.Services.Core.Transport;
using DaltaNia.Utilities;
namespace DaltaNia.Services.LogicService
{
    internal class InitializationService : IService
    {
        #region Internal Method

        internal async Task<AsyncProcessResult<AccessTokenEntity>> InitializeAsync(string appId)
        {
            var transport = new NormalTransport();
            transport.Path = "/session/initialize";
            transport.Parameters.Add("appId", appId);
            transport.Parameters.Add("appPackage", DeviceInfo.Instance.PackageName);
            // A blank version becomes "-" so the parameter is kept. BuildUrl drops blank values,
            // as it will for any empty network field below.
            transport.Parameters.Add("appVersion", string.IsNullOrWhiteSpace(DeviceInfo.Instance.AppVersion) ? "-" : DeviceInfo.Instance.AppVersion);
            transport.Parameters.Add("did", DeviceInfo.Instance.DeviceId);
            transport.Parameters.Add("gatewayIpV4", DeviceInfo.Instance.GatewayIpV4);
            transport.Parameters.Add("gatewayIpV6", DeviceInfo.Instance.GatewayIpV6);
            transport.Parameters.Add("gatewayMacAddress", DeviceInfo.Instance.GatewayMacAddress);
            transport.Parameters.Add("localIpV4", DeviceInfo.Instance.LocalIpV4);
            transport.Parameters.Add("localIpV6", DeviceInfo.Instance.LocalIpV6);
            transport.Parameters.Add("localMacAddress", DeviceInfo.Instance.LocalMacAddress);
            transport.Parameters.Add("localNetmask", DeviceInfo.Instance.LocalNetmask);
            transport.Parameters.Add("osLanguage", DeviceInfo.Instance.Language);
            transport.Parameters.Add("osName", DeviceInfo.Instance.OsName);
            transport.Parameters.Add("osRegion", DeviceInfo.Instance.OsRegion);
            transport.Parameters.Add("osVersion", DeviceInfo.Instance.OsVersion);
            transport.Parameters.Add("sdkName", DeviceInfo.Instance.SdkName);
            transport.Parameters.Add("sdkVersion", DeviceInfo.Instance.SdkVersion);

            // The parameters are logged before the signature is added, so the log holds the device
            // details but not the signature.
            LogHelper.WriteInfo(transport.Parameters, "App Initialize");
            transport.TryAddSignParameter();
            return await transport.RequestAsync<AsyncProcessResult<AccessTokenEntity>>();
        }

        /// <summary>
        /// The request uses the device signature, not the current access token, to authorize the
        /// refresh.
        /// </summary>
        internal async Task<AsyncProcessResult<AccessTokenEntity>> RefreshTokenAsync(string refreshToken, string sessionId)
        {
            var transport = new NormalTransport();
            transport.Path = "/session/refresh";
            transport.Parameters.Add("refreshToken", refreshToken);
            transport.Parameters.Add("sessionId", sessionId);
            transport.TryAddSignParameter();
            return await transport.RequestAsync<AsyncProcessResult<AccessTokenEntity>>();
        }

        /// <summary>
        /// did and sessionId travel in the query string, and the bearer token goes in a header.
        /// </summary>
        internal async Task<AsyncProcessResult<List<PendingAppEntity>>> GetPendingAppsAsync(string sessionId)
        {
            var transport = new NormalTransport();
            transport.Path = "/installation/applications/to/be/installed";
            transport.Parameters.Add("did", DeviceInfo.Instance.DeviceId);
            transport.Parameters.Add("sessionId", sessionId);
            transport.TryAddAuthorization();
            return await transport.RequestAsync<AsyncProcessResult<List<PendingAppEntity>>>();
        }

        /// <summary>
        /// Reports installed packages; an empty list yields {"packages":[]}.
        /// </summary>
        internal async Task<AsyncProcessResult> InstallPendingAppsAsync(string sessionId, List<string> listApps)
        {
            var transport = new NormalTransport();
            transport.Path = "/installation/applications/installed";
            transport.Method = "POST";
            // This is a POST, but did and sessionId still go in the query string; only the package
            // list is in the JSON body.
            transport.Parameters.Add("did", DeviceInfo.Instance.DeviceId);
            transport.Parameters.Add("sessionId", sessionId);

            StringBuilder formatJson = new StringBuilder();
            // Package names are serialised as a JSON array, e.g. [a,b] becomes
            // {"packages":["a","b"]}.
            formatJson.Append("{\"packages\":");
            formatJson.Append(JsonHelper.ToJson(listApps));
            formatJson.Append("}");
            transport.JsonContent = formatJson.ToString();
            transport.TryAddAuthorization();
            return await transport.RequestAsync();
        }

        internal async Task<AsyncProcessResult> PrivacyAuthorization(string did, CmpConsentEntity consent)
        {
            var transport = new NormalTransport();
            transport.Path = "/user/privacy/authorization";
            transport.Method = "PUT";
            var jsonContent = new StringBuilder();
            // did and status are inserted between quotes as given, while permissions are written
            // as JsonHelper.ToJson produces them.
            jsonContent.Append("{\"did\":\"" + did + "\",");
            jsonContent.Append("\"status\":\"" + consent.consentStatus + "\",");
            jsonContent.Append("\"permissions\":" + JsonHelper.ToJson(consent.consentPermissions)+",");
            // Sign is called directly, and the result is stored in the body as "signature" rather
            // than as a query parameter. No Authorization header is added for this call.
            jsonContent.Append("\"signature\":\"" + transport.Sign() + "\"}");
            transport.JsonContent = jsonContent.ToString();
            // Method is PUT, so NormalTransport sends the JSON body with that verb.
            return await transport.RequestAsync();
        }

        #endregion
    }
}
