/*
 * Forwards advertisement calls to the AdvertisementService that MServiceManager hands out, passing
 * every argument through unchanged and returning the service's result as is. Each await uses
 * ConfigureAwait(false), so continuations do not resume on the caller's synchronization context.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DaltaNia.Models;
using DaltaNia.Services.Core.Common;
using DaltaNia.Services.LogicService;


namespace DaltaNia.Services.Apis
{
    internal class MAdvertisement
    {
        #region Internal Method

        internal async Task<AsyncProcessResult<List<AdvertUnitEntity>>> GetAdvertisementsAsync(string unitId, string media, int count)
        {
            // This class holds no fields. Each call asks MServiceManager for the service again,
            // and the service builds a new transport per request.
            return await MServiceManager.GetService<AdvertisementService>()
                .GetAdvertisementsAsync(unitId, media, count).ConfigureAwait(false);
        }

        /// <summary>
        /// adType is compared against AdType.Reward to set the incentive flag; other values
        /// report as non-incentive.
        /// </summary>
        internal async Task<AsyncProcessResult> ReportEventAsync(string unitId, AdType adType, string eventType, string resourceId, string materialId, string rewardId)
        {
            return await MServiceManager.GetService<AdvertisementService>()
                .ReportEventAsync(unitId, adType, eventType, resourceId, materialId, rewardId).ConfigureAwait(false);
        }
        /// <summary>
        /// updateTime is passed through as given. The service formats it as local text and does not
        /// convert it to UTC.
        /// </summary>
        internal async Task<AsyncProcessResult> FeedbackAsync(string unitId, string resourceId, string materialId, string reason, System.DateTime updateTime)
        {
            return await MServiceManager.GetService<AdvertisementService>()
                .FeedbackAsync(unitId, resourceId, materialId, reason, updateTime).ConfigureAwait(false);
        }
        #endregion
    }
}
