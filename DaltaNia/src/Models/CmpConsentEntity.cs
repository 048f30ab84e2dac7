/*
 * A consent result: a status string and the list of permissions granted, which the SDK reports
 * through ReportMgCMPResultAsync.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DaltaNia.Models
{
    [DataContract]
    public class CmpConsentEntity
    {
        [DataMember(Name = "consentStatus")]
        public string consentStatus { get; set; }

        [DataMember(Name = "consentPermissions")]
        public List<string> consentPermissions { get; set; }
    }
}
