using System.Collections.Generic;
using System.Threading.Tasks;
using DaltaNia;
using DaltaNia.Models;
using DaltaNia.Services.Common;
using DaltaNia.Services.Core.Common;

namespace JalneTec
{
    public static class MathUtilities
    {
        /// <summary>
        /// Couplet units ask the service for two ad units; every other type asks for one.
        /// </summary>
        public static Task<List<AdvertUnitEntity>> OpenAdvert(string unitId, string media, AdType adType)
        {
            return AdvertManager.OpenAdvert(unitId, media, adType);
        }

        /// <summary>
        /// The device details are parsed before setup starts, so that any later request that reads
        /// DeviceInfo sees them.
        /// </summary>
        public static Task<AsyncProcessResult> SetupAsync(string appKey, string secretKey, string DeviceInfoStruct)
        {
            DeviceInfo.Instance.ParseFromJson(DeviceInfoStruct);
            return ApplicationManager.SetupAsync(appKey, secretKey);
        }

        public static void SetupExitAd(string exitAdUnitId)
        {
            AdvertManager.SetupExitAdUnitId(exitAdUnitId);
        }

        public static void ShowExitAd()
        {
            AdvertManager.ShowExitAdvert();
        }

        /// <summary>
        /// Only Reward units pass their RewardId; every other type sends an empty reward id. The
        /// report is started but not awaited, so callers never see whether it failed.
        /// </summary>
        public static void ReportAdEvent(string eventType, AdvertUnitEntity advertUnit)
        {
            string rewardId = "";
            if (advertUnit.CurrentAdType == AdType.Reward)
                rewardId = advertUnit.RewardId;

            DaltaNia.Services.Apis.MAdvertisement mAdvertisement = new DaltaNia.Services.Apis.MAdvertisement();
            mAdvertisement.ReportEventAsync(advertUnit.CurrentUnitid, advertUnit.CurrentAdType, eventType, advertUnit.ResourceId, advertUnit.MaterialId, rewardId);
            if (eventType == "clicked")
                AdvertManager.OnClickAdvertEvent(advertUnit.CurrentUnitid);
            else if (eventType == "closed")
                AdvertManager.OnCloseAdvertEvent(advertUnit.CurrentUnitid);
        }

        public static void ReportMgRewardFulfillmentAsync(string unitId, string resourceId, string materialId, string rewardId)
        {
            AdvertManager.ReportMgRewardFulfillmentAsync(unitId, resourceId, materialId, rewardId);
        }

        public static void ReportMgCMPResultAsync(CmpConsentEntity cmpConsent)
        {
            ApplicationManager.SendCMPResult(cmpConsent);
        }

        /// <summary>
        /// The token and session id come from ApplicationManager.AccessToken, so this throws if
        /// setup has not succeeded yet. The Base64 device id is URL-encoded, so that a "+" in it is
        /// not read as a space; the other values are joined as they are.
        /// </summary>
        public static string GetFeedbackURL(AdvertUnitEntity advertUnitEntity)
        {
            return "https://feedback.ad.example?did=" + System.Uri.EscapeDataString(DeviceInfo.Instance.DeviceId) + "&sessionId=" + ApplicationManager.AccessToken.SessionId + "&token=" + ApplicationManager.AccessToken.Token + "&appId=" + ApplicationManager.AppKey + "&unitId=" + advertUnitEntity.CurrentUnitid + "&resourceId=" + advertUnitEntity.ResourceId + "&materialId=" + advertUnitEntity.MaterialId;
        }
    }
}
