/*
 * An app the service wants installed, named by its Windows Store package family name and product
 * id, nested under windowsStoreApp as in the service's JSON.
 */
using System.Runtime.Serialization;

namespace DaltaNia.Models
{
    [DataContract]
    public class PendingAppEntity
    {
        [DataMember(Name = "windowsStoreApp")]
        public WindowsStoreAppEntity WindowsStoreApp { get; set; }
    }

    [DataContract]
    public class WindowsStoreAppEntity
    {
        [DataMember(Name = "packageFamilyName")]
        public string PackageFamilyName { get; set; }

        [DataMember(Name = "productId")]
        public string ProductId { get; set; }
    }
}
