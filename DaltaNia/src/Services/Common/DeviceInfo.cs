/*
 * Holds device and app details in one lazily created instance shared by the whole process.
 * ParseFromJson reads a flat JSON object and copies each value whose key exactly matches a
 * property name into that property as text. Unknown keys are ignored, and properties not named in
 * the JSON keep their current values. PackageName and AppVersion start as "-" and every other
 * field starts as null.
 */
using System;

namespace DaltaNia.Services.Common
{
    internal sealed class DeviceInfo
    {
        private static DeviceInfo _instance = null;
        internal static DeviceInfo Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists,
                // and the inner check stops two threads that both saw null from each creating one.
                if (_instance == null)
                {
                    lock (lockObj)
                    {
                        if (_instance == null)
                        {
                            _instance = new DeviceInfo();
                        }
                    }
                }
                return _instance;
            }
        }

        public DeviceInfo()
        {
            
        }

        /// <summary>
        /// Static field initialisers run before the first use of any static member, so this object
        /// exists before Instance first locks on it.
        /// </summary>
        private static readonly object lockObj = new object();
        private string osVersion;
        private string sdkVersion;
        private string sdkName;
        private string deviceId;
        private string language;
        /// <summary>
        /// "-" is the value PackageName and AppVersion keep until the JSON supplies one.
        /// </summary>
        private string packageName = "-";
        private string appVersion = "-";
        private string osRegion;
        private string osName;
        private string ashwId;
        private string advertisingId;
        private string gatewayIpV4;
        private string gatewayIpV6;
        private string gatewayMacAddress;
        private string localIpV4;
        private string localIpV6;
        private string localMacAddress;
        private string localNetmask;

        public string OsVersion { get => osVersion; set => osVersion = value; }
        public string SdkVersion { get => sdkVersion; set => sdkVersion = value; }
        public string SdkName { get => sdkName; set => sdkName = value; }
        public string DeviceId { get => deviceId; set => deviceId = value; }
        public string Language { get => language; set => language = value; }
        public string PackageName { get => packageName; set => packageName = value; }
        public string AppVersion { get => appVersion; set => appVersion = value; }
        public string OsRegion { get => osRegion; set => osRegion = value; }
        public string OsName { get => osName; set => osName = value; }
        public string AshwId { get => ashwId; set => ashwId = value; }
        public string AdvertisingId { get => advertisingId; set => advertisingId = value; }
        public string GatewayIpV4 { get => gatewayIpV4; set => gatewayIpV4 = value; }
        public string GatewayIpV6 { get => gatewayIpV6; set => gatewayIpV6 = value; }
        public string GatewayMacAddress { get => gatewayMacAddress; set => gatewayMacAddress = value; }
        public string LocalIpV4 { get => localIpV4; set => localIpV4 = value; }
        public string LocalIpV6 { get => localIpV6; set => localIpV6 = value; }
        public string LocalMacAddress { get => localMacAddress; set => localMacAddress = value; }
        public string LocalNetmask { get => localNetmask; set => localNetmask = value; }

        /// <summary>
        /// Null or empty input changes nothing, and malformed JSON is written to the console before
        /// any property is set. Keys are compared case-sensitively, so
        /// {"DeviceId":"abc","deviceid":"x"} sets DeviceId to abc and ignores the second key.
        /// Non-string values are stored through ToString, and JSON null is stored as "".
        /// </summary>
        public void ParseFromJson(string jsonData)
        {
            if (string.IsNullOrEmpty(jsonData))
                return;

            try
            {
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                var jsonObject = serializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(jsonData);

                foreach (var kvp in jsonObject)
                {
                    // 根据JSON键名设置对应属性的值
                    SetPropertyValue(kvp.Key, kvp.Value?.ToString()??"");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("解析JSON数据时发生错误: " + ex.Message);
            }
        }
        /// <summary>
        /// LocalMacAddress and LocalNetmask are matched in the default branch with the same exact
        /// comparison, so every property can be set from JSON. Any other name falls through with no
        /// effect.
        /// </summary>
        private void SetPropertyValue(string propertyName, string value)
        {
            switch (propertyName)
            {
                case nameof(OsVersion):
                    OsVersion = value;
                    break;
                case nameof(SdkVersion):
                    SdkVersion = value;
                    break;
                case nameof(SdkName):
                    SdkName = value;
                    break;
                case nameof(DeviceId):
                    DeviceId = value;
                    break;
                case nameof(Language):
                    Language = value;
                    break;
                case nameof(PackageName):
                    PackageName = value;
                    break;
                case nameof(AppVersion):
                    AppVersion = value;
                    break;
                case nameof(OsRegion):
                    OsRegion = value;
                    break;
                case nameof(OsName):
                    OsName = value;
                    break;
                case nameof(AshwId):
                    AshwId = value;
                    break;
                case nameof(AdvertisingId):
                    AdvertisingId = value;
                    break;
                case nameof(GatewayIpV4):
                    GatewayIpV4 = value;
                    break;
                case nameof(GatewayIpV6):
                    GatewayIpV6 = value;
                    break;
                case nameof(GatewayMacAddress):
                    GatewayMacAddress = value;
                    break;
                case nameof(LocalIpV4):
                    LocalIpV4 = value;
                    break;
                case nameof(LocalIpV6):
                    LocalIpV6 = value;
                    break;
                default:
                    if (propertyName == nameof(LocalMacAddress))
                        LocalMacAddress = value;
                    else if (propertyName == nameof(LocalNetmask))
                        LocalNetmask = value;
                    break;
            }
        }

    }
}
