/*
 * Builds advertisement requests. These cover fetching ad materials for a unit, reporting an ad
 * event and sending feedback on a material. Each method fills a fresh NormalTransport with the app
 * key, session and device identifiers, adds the bearer token header last, and returns the
 * deserialized result. The event and feedback bodies are assembled as JSON text by concatenation,
 * so most values are inserted exactly as given.
 */
using System;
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
    internal class AdvertisementService : IService
    {
        #region Internal Method

        internal async Task<AsyncProcessResult<List<AdvertUnitEntity>>> GetAdvertisementsAsync(string unitId, string media, int count)
        {
            var transport = new NormalTransport();
            // The language is fixed to "en" here, unlike ReportEventAsync, which derives it from
            // the device.
            var language = "en";
            transport.Path = "/unit/materials";
            transport.Parameters.Add("appId", ApplicationManager.AppKey);
            transport.Parameters.Add("language", language);
            // A null media becomes "", which BuildUrl then drops, so the query carries no media
            // key at all. The same happens to a blank unitId.
            transport.Parameters.Add("media", media ?? "");
            transport.Parameters.Add("count", count.ToString());
            transport.Parameters.Add("unitId", unitId);
            // AdditionalHeaders.Add throws if an Authorization header was already added to this
            // transport.
            transport.TryAddAuthorization();
            return await transport.RequestAsync<AsyncProcessResult<List<AdvertUnitEntity>>>();
        }

        internal async Task<AsyncProcessResult> ReportEventAsync(string unitId, AdType adType, string eventType, string resourceId, string materialId, string rewardId)
        {
            var transport = new NormalTransport();
            transport.Path = "/unit/event";
            transport.Method = "POST";

            var incentive = adType == AdType.Reward;
            var jsonContent = new StringBuilder();
            jsonContent.Append("{");
            // Concatenating a bool gives "True" or "False", so the body carries, for example,
            // "incentive":"True" as a string rather than a JSON boolean.
            jsonContent.Append("\"incentive\":\"" + incentive + "\"");
            // ApplicationManager.AccessToken must be non-null here, or building the body throws
            // before any request is sent.
            jsonContent.Append(",\"sessionId\":\"" + ApplicationManager.AccessToken.SessionId + "\"");
            jsonContent.Append(",\"type\":\"" + eventType + "\"");
            jsonContent.Append(",\"did\":\"" + DeviceInfo.Instance.DeviceId + "\"");
            jsonContent.Append(",\"appId\":\"" + ApplicationManager.AppKey + "\"");
            jsonContent.Append(",\"unitId\":\"" + unitId + "\"");
            // Only the first two characters of the OS language are sent; for example, "en-US"
            // gives "en". A language shorter than two characters throws
            // ArgumentOutOfRangeException.
            jsonContent.Append(",\"language\":\"" + DeviceInfo.Instance.Language.Substring(0, 2) + "\"");
            jsonContent.Append(",\"region\":\"" + DeviceInfo.Instance.OsRegion + "\"");
            jsonContent.Append(",\"resourceId\":\"" + resourceId + "\"");
            jsonContent.Append(",\"materialId\":\"" + materialId + "\"");
            jsonContent.Append(",\"rewardId\":\"" + rewardId + "\"");
            jsonContent.Append("}");
            transport.JsonContent = jsonContent.ToString();
            transport.TryAddAuthorization();
            return await transport.RequestAsync();
        }

        internal async Task<AsyncProcessResult> FeedbackAsync(string unitId, string resourceId, string materialId, string reason, DateTime updateTime)
        {
            var transport = new NormalTransport();
            transport.Path = "/feedback/one";
            transport.Method = "POST";
            var jsonContent = new StringBuilder();
            jsonContent.Append("{");
            jsonContent.Append("\"sessionId\":\"" + ApplicationManager.AccessToken.SessionId + "\"");
            jsonContent.Append(",\"did\":\"" + DeviceInfo.Instance.DeviceId + "\"");
            jsonContent.Append(",\"appId\":\"" + ApplicationManager.AppKey + "\"");
            jsonContent.Append(",\"unitId\":\"" + unitId + "\"");
            jsonContent.Append(",\"resourceId\":\"" + resourceId + "\"");
            jsonContent.Append(",\"materialId\":\"" + materialId + "\"");
            // Unlike the other fields, reason is written exactly as JsonHelper.ToJson produces it,
            // and no quotes are added around it here.
            jsonContent.Append(",\"reason\":" + JsonHelper.ToJson(reason));
            // The value is formatted with a 24-hour clock and no time zone. The DateTime is used
            // without conversion, so its Kind is not reflected.
            jsonContent.Append(",\"update\":\"" + updateTime.ToString("yyyy-MM-dd HH:mm:ss") + "\"");
            jsonContent.Append("}");
            transport.JsonContent = jsonContent.ToString();
            transport.TryAddAuthorization();
            return await transport.RequestAsync();
        }

        #endregion
    }
}
