/*
 * Maps one advert unit from the service's JSON: the resource, material and reward ids, and a
 * redirect that nests a target string, a web page and a Windows app's product id. The two
 * properties without DataMember take no part in the JSON and are set by the caller after parsing.
 * Tests read ResourceId and MaterialId from here when checking the events and feedback URL the SDK
 * builds.
 */
using System.Runtime.Serialization;

namespace DaltaNia.Models
{
    [DataContract]
    public class AdvertUnitEntity
    {
        [DataMember(Name = "resourceId")]
        public string ResourceId { get; set; }

        [DataMember(Name = "materialId")]
        public string MaterialId { get; set; }

        [DataMember(Name = "rewardId")]
        public string RewardId { get; set; }

        [DataMember(Name = "redirect")]
        public AdvertRedirectEntity Redirect { get; set; }

        /// <summary>
        /// The unit id and type that OpenAdvert was called with; the service does not send them.
        /// </summary>
        public string CurrentUnitid { get; set; }

        public AdType CurrentAdType { get; set; }
    }

    [DataContract]
    public class AdvertRedirectEntity
    {
        [DataMember(Name = "target")]
        public string Target { get; set; }

        [DataMember(Name = "webpage")]
        public string Webpage { get; set; }

        [DataMember(Name = "windowsApp")]
        public WindowsAppEntity WindowsApp { get; set; }
    }

    [DataContract]
    public class WindowsAppEntity
    {
        [DataMember(Name = "productId")]
        public string ProductId { get; set; }
    }
}
