/*
 * Holds the device report as a value type of string fields and writes it out as one flat JSON
 * object with fixed keys in a fixed order. ToJson holds all the logic; the properties only read
 * and write their backing fields.
 */
using System.Text;

namespace JalviTo.Utilities
{
    /// <summary>
    /// Because this is a struct, assigning or passing it copies every field, so changes made to a
    /// copy do not reach the original; a default instance has every field null.
    /// </summary>
    public struct DeviceInfoStruct
    {
        /// <summary>
        /// Windows version
        /// </summary>
        private string osVersion;

        /// <summary>
        /// SdkVersion
        /// </summary>
        private string sdkVersion;

        /// <summary>
        /// SDK name
        /// </summary>
        private string sdkName;

        /// <summary>
        /// deviceId
        /// </summary>
        private string deviceId;

        /// <summary>
        /// language
        /// </summary>
        private string language;

        /// <summary>
        /// packageName
        /// </summary>
        private string packageName;

        /// <summary>
        /// app version
        /// </summary>
        private string appVersion;

        /// <summary>
        /// os region
        /// </summary>
        private string osRegion;

        /// <summary>
        /// os name
        /// </summary>
        private string osName;

        /// <summary>
        /// ashw id
        /// </summary>
        private string ashwId;

        /// <summary>
        /// advertising id
        /// </summary>
        private string advertisingId;

        /// <summary>
        /// gatewayIpV4
        /// </summary>
        private string gatewayIpV4;

        /// <summary>
        /// gatewayIpV6
        /// </summary>
        private string gatewayIpV6;

        /// <summary>
        /// gateway MacAddress
        /// </summary>
        private string gatewayMacAddress;

        /// <summary>
        /// local ip V4
        /// </summary>
        private string localIpV4;

        /// <summary>
        /// local ip V6
        /// </summary>
        private string localIpV6;

        /// <summary>
        /// local mac address
        /// </summary>
        private string localMacAddress;

        /// <summary>
        /// local netmask
        /// </summary>
        private string localNetmask;

        /// <summary>
        /// Gets or sets the os version.
        /// </summary>
        public string OsVersion
        {
            get => this.osVersion;

            // Setters store the value exactly as given, with no trimming or checking, so whatever
            // DeviceInfo produced reaches ToJson unchanged.
            set => this.osVersion = value;
        }

        /// <summary>
        /// Gets or sets the sdk version.
        /// </summary>
        public string SdkVersion
        {
            get => this.sdkVersion;

            set => this.sdkVersion = value;
        }

        /// <summary>
        /// Gets or sets the sdk name.
        /// </summary>
        public string SdkName
        {
            get => this.sdkName;

            set => this.sdkName = value;
        }

        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        public string DeviceId
        {
            get => this.deviceId;

            // May hold Base64 text, which can contain '+', '/' and '=' characters; these are
            // written into the JSON as they are.
            set => this.deviceId = value;
        }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        public string Language
        {
            get => this.language;

            set => this.language = value;
        }

        /// <summary>
        /// Gets or sets the package name.
        /// </summary>
        public string PackageName
        {
            get => this.packageName;

            set => this.packageName = value;
        }

        /// <summary>
        /// Gets or sets the app version.
        /// </summary>
        public string AppVersion
        {
            get => this.appVersion;

            set => this.appVersion = value;
        }

        /// <summary>
        /// Gets or sets the os region.
        /// </summary>
        public string OsRegion
        {
            get => this.osRegion;

            set => this.osRegion = value;
        }

        /// <summary>
        /// Gets or sets the os name.
        /// </summary>
        public string OsName
        {
            get => this.osName;

            set => this.osName = value;
        }

        /// <summary>
        /// Gets or sets the ashw id.
        /// </summary>
        public string AshwId
        {
            get => this.ashwId;

            set => this.ashwId = value;
        }

        /// <summary>
        /// Gets or sets the advertising id.
        /// </summary>
        public string AdvertisingId
        {
            get => this.advertisingId;

            // DeviceInfo supplies an empty string rather than null when it cannot read the value;
            // both serialize as an empty JSON string.
            set => this.advertisingId = value;
        }

        /// <summary>
        /// Gets or sets the gateway IpV4.
        /// </summary>
        public string GatewayIpV4
        {
            get => this.gatewayIpV4;

            set => this.gatewayIpV4 = value;
        }

        /// <summary>
        /// Gets or sets the gateway IpV6.
        /// </summary>
        public string GatewayIpV6
        {
            get => this.gatewayIpV6;

            set => this.gatewayIpV6 = value;
        }

        /// <summary>
        /// Gets or sets the gateway mac address.
        /// </summary>
        public string GatewayMacAddress
        {
            get => this.gatewayMacAddress;

            // When this is never set it stays null, and it still appears in the output as
            // "GatewayMacAddress":"".
            set => this.gatewayMacAddress = value;
        }

        /// <summary>
        /// Gets or sets the local ip V4.
        /// </summary>
        public string LocalIpV4
        {
            get => this.localIpV4;

            set => this.localIpV4 = value;
        }

        /// <summary>
        /// Gets or sets the local ip V6.
        /// </summary>
        public string LocalIpV6
        {
            get => this.localIpV6;

            set => this.localIpV6 = value;
        }

        /// <summary>
        /// Gets or sets the local mac address.
        /// </summary>
        public string LocalMacAddress
        {
            get => this.localMacAddress;

            // Expected in the colon-separated form produced by InitEssentialNetworkInfo; nothing
            // here converts other forms.
            set => this.localMacAddress = value;
        }

        /// <summary>
        /// Gets or sets the local netmask.
        /// </summary>
        public string LocalNetmask
        {
            get => this.localNetmask;

            set => this.localNetmask = value;
        }

        /// <summary>
        /// Builds the object by hand with a StringBuilder. Each key is followed by its value placed
        /// between double quotes exactly as stored, so every value, including versions and
        /// addresses, comes out as a JSON string. A null field appends nothing, which gives
        /// "Key":"".
        /// </summary>
        public string ToJson()
        {
            var sb = new StringBuilder();
            sb.Append("{");

            // Every entry except the last ends with a quote and a comma. The order of these lines
            // is the output order, so a new key must go before the SdkVersion line or carry its
            // own trailing comma.
            sb.Append(@"""AppVersion"":""").Append(this.AppVersion).Append(@""",");
            sb.Append(@"""LocalIpV6"":""").Append(this.LocalIpV6).Append(@""",");
            sb.Append(@"""LocalIpV4"":""").Append(this.LocalIpV4).Append(@""",");
            sb.Append(@"""LocalNetmask"":""").Append(this.LocalNetmask).Append(@""",");
            sb.Append(@"""SdkName"":""").Append(this.SdkName).Append(@""",");
            sb.Append(@"""AdvertisingId"":""").Append(this.AdvertisingId).Append(@""",");
            sb.Append(@"""AshwId"":""").Append(this.AshwId).Append(@""",");
            sb.Append(@"""DeviceId"":""").Append(this.DeviceId).Append(@""",");
            sb.Append(@"""GatewayIpV4"":""").Append(this.GatewayIpV4).Append(@""",");
            sb.Append(@"""GatewayIpV6"":""").Append(this.GatewayIpV6).Append(@""",");
            sb.Append(@"""GatewayMacAddress"":""").Append(this.GatewayMacAddress).Append(@""",");
            sb.Append(@"""Language"":""").Append(this.Language).Append(@""",");
            sb.Append(@"""LocalMacAddress"":""").Append(this.LocalMacAddress).Append(@""",");
            sb.Append(@"""OsName"":""").Append(this.OsName).Append(@""",");
            sb.Append(@"""OsRegion"":""").Append(this.OsRegion).Append(@""",");
            sb.Append(@"""OsVersion"":""").Append(this.OsVersion).Append(@""",");
            sb.Append(@"""PackageName"":""").Append(this.PackageName).Append(@""",");
            // The last entry closes its quote without a comma so that the closing brace follows
            // directly; adding an entry after it means moving the comma rule.
            sb.Append(@"""SdkVersion"":""").Append(this.SdkVersion).Append(@"""");

            sb.Append("}");
            return sb.ToString();
        }
    }
}
