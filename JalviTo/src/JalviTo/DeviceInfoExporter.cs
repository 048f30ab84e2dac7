/*
 * Public entry point that copies every value from the shared DeviceInfo instance into a
 * DeviceInfoStruct and returns it serialized as JSON.
 */
#region Using Directives

using System;
using JalviTo.Utilities;
using DaltaNia.Utilities;

#endregion

namespace JalviTo
{
    public class DeviceInfoExporter
    {
        /// <summary>
        /// The first call triggers DeviceInfo construction, with its hardware, WMI and network
        /// work. Later calls reuse those cached values but re-read the per-access properties, such
        /// as AdvertisingId and OsRegion.
        /// </summary>
        public static string GetDeviceInfoJson()
        {
            var deviceInfoStruct = new DeviceInfoStruct();

            // One try wraps all the copies. If a read throws, the fields already copied keep their
            // values, the rest stay null, and the JSON is still returned with empty strings for
            // those keys.
            try
            {
                deviceInfoStruct.AppVersion = DeviceInfo.Instance.AppVersion;
                deviceInfoStruct.LocalIpV6 = DeviceInfo.Instance.LocalIpV6;
                deviceInfoStruct.LocalIpV4 = DeviceInfo.Instance.LocalIpV4;
                deviceInfoStruct.LocalNetmask = DeviceInfo.Instance.LocalNetmask;
                deviceInfoStruct.SdkName = DeviceInfo.Instance.SdkName;

                deviceInfoStruct.AdvertisingId = DeviceInfo.Instance.AdvertisingId;

                deviceInfoStruct.AshwId = DeviceInfo.Instance.AshwId;
                deviceInfoStruct.DeviceId = DeviceInfo.Instance.DeviceId;
                
                deviceInfoStruct.GatewayIpV4 = DeviceInfo.Instance.GatewayIpV4;
                deviceInfoStruct.GatewayIpV6 = DeviceInfo.Instance.GatewayIpV6;
                deviceInfoStruct.GatewayMacAddress = DeviceInfo.Instance.GatewayMacAddress;

                deviceInfoStruct.Language = DeviceInfo.Instance.Language;
                deviceInfoStruct.LocalMacAddress = DeviceInfo.Instance.LocalMacAddress;

                deviceInfoStruct.OsName = DeviceInfo.Instance.OsName;
                deviceInfoStruct.OsRegion = DeviceInfo.Instance.OsRegion;
                deviceInfoStruct.OsVersion = DeviceInfo.Instance.OsVersion;
                deviceInfoStruct.PackageName = DeviceInfo.Instance.PackageName;
                deviceInfoStruct.SdkVersion = DeviceInfo.Instance.SdkVersion;
            }
            catch (Exception)
            {
            }
             
            return deviceInfoStruct.ToJson();
        }
    }
}
