/*
 * Collects device, app and network identity values into one lazily created shared instance that
 * the exporter reads. The private constructor runs three start-up steps in a fixed order: OS
 * version, device ID, then network details. Each step is guarded separately, so a failure in one
 * leaves only its own properties null. Values set there are cached for the life of the process.
 * Language, package, region, OS name and the two token-style identifiers are queried again on
 * every property read. The device ID falls back through a chain of sources, ending in an MD5
 * digest of WMI hardware values.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Windows.ApplicationModel;
using Windows.Security.Cryptography;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.Storage.Streams;
using Windows.System.Profile;
using Windows.System.UserProfile;
using System.Text;
using System.Collections.Generic;
using System.Management;

namespace DaltaNia.Utilities
{
    internal sealed class DeviceInfo
    {
        /// <summary>
        /// lock object
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// singleton instance
        /// </summary>
        private static DeviceInfo _instance;

        private DeviceInfo()
        {
            // Each step has its own try, so an exception from one step, such as WMI or network
            // enumeration, does not stop the steps after it; the properties that step would set
            // stay null.
            try
            {
                this.InitOsVersion();

            }
            catch
            {
                // ignored
            }

            try
            {
                this.InitDeviceId();
            }
            catch
            {
                // ignored
            }

            try
            {
                this.InitEssentialNetworkInfo();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// singleton instance
        /// </summary>
        internal static DeviceInfo Instance
        {
            get
            {
                // The first check, outside the lock, keeps later reads cheap once the instance
                // exists. The second check, inside the lock, stops two threads that both saw null
                // from each running the constructor.
                if (_instance == null)
                {
                    lock (lockObj)
                    {
                        // check _instance again
                        if (_instance == null)
                        {
                            // All cached work happens here, so the first caller of Instance pays
                            // for the hardware token, the WMI queries and the network enumeration.
                            _instance = new DeviceInfo();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets the OsVersion.
        /// </summary>
        internal string OsVersion { get; private set; }

        /// <summary>
        /// Gets the SdkVersion.
        /// </summary>
        internal string SdkVersion => "1.0.0";

        /// <summary>
        /// Gets the SdkName.
        /// </summary>
        internal string SdkName => "DaltaNiaSDK";

        /// <summary>
        /// Gets the DeviceId.
        /// </summary>
        internal string DeviceId { get; private set; }

        /// <summary>
        /// Gets the Language.
        /// </summary>
        internal string Language => GlobalizationPreferences.Languages[0];

        /// <summary>
        /// Gets the PackageName.
        /// </summary>
        internal string PackageName
        {
            get
            {
                // "-" is returned when there is no package identity or reading it throws, whereas
                // AppVersion falls back to an empty string.
                var packageName = "-";
                try
                {
                    if (Package.Current != null && Package.Current.Id != null)
                        packageName = Package.Current.Id.Name;
                }
                catch (Exception)
                {
                }

                return packageName;
            }
        }

        /// <summary>
        /// Gets the AppVersion.
        /// </summary>
        internal string AppVersion
        {
            get
            {
                var appVersion = string.Empty;
                try
                {
                    if (Package.Current != null && Package.Current.Id != null)
                    {
                        var version = Package.Current.Id.Version;
                        appVersion = string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
                    }
                }
                catch (Exception)
                {
                }

                return appVersion;
            }
        }

        /// <summary>
        /// Gets the OsRegion.
        /// </summary>
        internal string OsRegion
        {
            get
            {
                try
                {
                    return GlobalizationPreferences.HomeGeographicRegion;
                }
                catch (Exception)
                {
                }

                return "-";
            }
        }

        /// <summary>
        /// Gets the OsName.
        /// </summary>
        internal string OsName
        {
            get
            {
                try
                {
                    return AnalyticsInfo.VersionInfo.DeviceFamily;
                }
                catch (Exception)
                {
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the AshwId.
        /// </summary>
        internal string AshwId
        {
            get
            {
                var ashwid = string.Empty;
                try
                {
                    // ash new id
                    var hwToken = HardwareIdentification.GetPackageSpecificToken(null);
                    // This is the same package-specific hardware token that InitDeviceId uses
                    // first, requested with a null nonce, but rendered differently: as
                    // dash-separated hex here and as Base64 there.
                    IBuffer hardwareId = hwToken.Id;

                    // Convert HardwareId to a hex string
                    using (var dataReader = DataReader.FromBuffer(hardwareId))
                    {
                        var bytes = new byte[hardwareId.Length];
                        dataReader.ReadBytes(bytes);
                        // BitConverter.ToString writes uppercase hex pairs joined by dashes, so
                        // bytes 0x0A and 0xFF become "0A-FF".
                        ashwid = BitConverter.ToString(bytes);
                    }
                }
                catch (Exception)
                {
                }

                return ashwid;
            }
        }

        /// <summary>
        /// Gets the AdvertisingId.
        /// </summary>
        internal string AdvertisingId
        {
            get
            {
                var idfa = string.Empty;
                try
                {
                    // Read on every access; if the call throws, the empty string set above is
                    // returned.
                    idfa = AdvertisingManager.AdvertisingId;
                }
                catch (Exception)
                {
                }

                return idfa;
            }
        }

        /// <summary>
        /// Gets the GatewayIpV4.
        /// </summary>
        internal string GatewayIpV4 { get; private set; }

        /// <summary>
        /// Gets the GatewayIpV6.
        /// </summary>
        internal string GatewayIpV6 { get; private set; }

        /// <summary>
        /// Gets the GatewayMacAddress.
        /// </summary>
        internal string GatewayMacAddress { get; private set; }

        /// <summary>
        /// Gets the LocalIpV4.
        /// </summary>
        internal string LocalIpV4 { get; private set; }

        /// <summary>
        /// Gets the LocalIpV6.
        /// </summary>
        internal string LocalIpV6 { get; private set; }

        /// <summary>
        /// Gets the LocalMacAddress.
        /// </summary>
        internal string LocalMacAddress { get; private set; }

        /// <summary>
        /// Gets the LocalNetmask.
        /// </summary>
        internal string LocalNetmask { get; private set; }

        private void InitOsVersion()
        {
            // DeviceFamilyVersion is a decimal string holding four 16-bit fields in one 64-bit
            // number, highest field first; if it does not parse as a ulong, the fixed string below
            // is used instead.
            if (ulong.TryParse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion, out var versionNumber))
            {
                var versionMajor = (versionNumber & 0xFFFF000000000000L) >> 48;
                var versionMinor = (versionNumber & 0x0000FFFF00000000L) >> 32;
                var versionBuild = (versionNumber & 0x00000000FFFF0000L) >> 16;
                var versionRevision = (versionNumber & 0x000000000000FFFFL);

                this.OsVersion = string.Format("{0}.{1}.{2}.{3}", versionMajor, versionMinor, versionBuild, versionRevision);
            }
            else
            {
                this.OsVersion = "10.0.10240.0";
            }
        }

        /// <summary>
        /// Tries three sources in order and keeps the first non-empty result: the package-specific
        /// hardware token as Base64, then the EAS client Id as Base64 of its ASCII text, then an
        /// MD5 digest of WMI hardware values. Errors in the first two sources are swallowed so that
        /// the next source is tried. Overlong IDs are shortened at the end.
        /// </summary>
        private void InitDeviceId()
        {
            try
            {
                // Checks for the type by name at run time, so on a system without it the first
                // source is skipped rather than throwing.
                if (Windows.Foundation.Metadata.ApiInformation.IsTypePresent(
                        "Windows.System.Profile.HardwareIdentification"))
                {
                    var hardwareToken = HardwareIdentification.GetPackageSpecificToken(null);
                    var hardwareId = hardwareToken.Id;
                    this.DeviceId = CryptographicBuffer.EncodeToBase64String(hardwareId);
                }
            }
            catch
            {
                // This only writes to the debug output; DeviceId is left as it was and the next
                // source is tried.
                Debug.WriteLine("Can not get device identity.");
            }

            if (string.IsNullOrEmpty(this.DeviceId))
            {
                try
                {
                    var eas = new EasClientDeviceInformation();
                    // The EAS Id is a Guid. Its 36-character text is ASCII-encoded and then
                    // Base64-encoded, giving 48 characters, which is well under the shortening
                    // threshold below.
                    this.DeviceId = Convert.ToBase64String(Encoding.ASCII.GetBytes(eas.Id.ToString()));
                }
                catch
                {
                }
            }

            if (string.IsNullOrEmpty(this.DeviceId))
            {
            // The five WMI-derived strings are joined with no separator, so "unknown" or empty
            // pieces still become part of the hashed text. Md5Hash returns a 24-character Base64
            // digest.
            this.DeviceId = (this.GetMotherBoardID() + this.GetBiosSerial() + this.GetCpuID() + this.GetDiskDriveID() + this.GetMacAddress()).Md5Hash();
            }
            if (string.IsNullOrEmpty(this.DeviceId))
                return;

            var length = this.DeviceId.Length;
            // An ID longer than 100 characters becomes its first 34 characters, then the
            // 24-character MD5 Base64 of the whole ID, then its last 34 characters. A
            // 120-character ID therefore becomes 34 + 24 + 34 = 92 characters.
            if (length > 100)
                this.DeviceId = this.DeviceId.Substring(0, 34) + this.DeviceId.Md5Hash() + this.DeviceId.Substring(length - 34);
        }

        /// <summary>
        /// Reads SerialNumber from the first Win32_BaseBoard instance only, because the loop breaks
        /// after one. Any exception, including one from a null property value, yields "unknown"; a
        /// query that returns no instances yields an empty string.
        /// </summary>
        private string GetMotherBoardID()
        {
            var serial = "";
            try
            {
                var mbs = new ManagementClass("Win32_BaseBoard");
                var mbcol = mbs.GetInstances();
                foreach (ManagementObject mo in mbcol)
                {
                    serial = mo.Properties["SerialNumber"].Value.ToString();
                    break;
                }
            }
            catch
            {
                serial = "unknown";
            }
            return serial;
        }

        /// <summary>
        /// Unlike the base-board and disk getters, this loop has no break, so when there are
        /// several Win32_BIOS instances the last SerialNumber wins.
        /// </summary>
        private string GetBiosSerial()
        {
            var serial = "";
            try
            {
                var mbs = new ManagementClass("Win32_BIOS");
                var mbcol = mbs.GetInstances();
                foreach (ManagementObject mo in mbcol)
                {
                    serial = mo.Properties["SerialNumber"].Value.ToString();
                }
            }
            catch
            {
                serial = "unknown";
            }
            return serial;
        }

        /// <summary>
        /// Follows the same pattern as GetBiosSerial for ProcessorId: every processor instance is
        /// visited and the last value is kept.
        /// </summary>
        private string GetCpuID()
        {
            var cpuId = string.Empty;
            try
            {
                var mbs = new ManagementClass("Win32_Processor");
                var mbcol = mbs.GetInstances();
                foreach (ManagementObject mo in mbcol)
                {
                    cpuId = mo.Properties["ProcessorId"].Value.ToString();
                }
            }
            catch
            {
                cpuId = "unknown";
            }
            return cpuId;
        }

        /// <summary>
        /// Takes the SerialNumber of the first Win32_DiskDrive instance returned, so the order of
        /// the query results decides which drive feeds the fallback ID.
        /// </summary>
        private string GetDiskDriveID()
        {
            var serial = "";
            try
            {
                var mbs = new ManagementClass("Win32_DiskDrive");
                var mbcol = mbs.GetInstances();
                foreach (ManagementObject mo in mbcol)
                {
                    serial = mo.Properties["SerialNumber"].Value.ToString();
                    break;
                }
            }
            catch
            {
                serial = "unknown";
            }
            return serial;
        }

        /// <summary>
        /// 获取本机Mac地址
        /// </summary>
        private string GetMacAddress()
        {
            //本机MAC地址
            var macAddress = "";
            // Returns the MAC of the first IP-enabled adapter whose first IP address contains
            // "192.168.", with colons turned into dashes, so "00:11:22:AA:BB:CC" becomes
            // "00-11-22-AA-BB-CC". Adapters with other first addresses are skipped. An empty
            // string is returned when none match, and any exception returns "unknow" as written.
            try
            {
                var query = new ManagementClass("Win32_NetworkAdapterConfiguration");
                var moc = query.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    if ((bool)mo["IPEnabled"])
                    {
                        string[] addresses = mo["IPAddress"] as string[];
                        // 通过IP地址判断是否是内网
                        if(!addresses[0].Contains("192.168."))
                        {
                            continue;
                        }
                        macAddress = mo["MacAddress"].ToString();
                        macAddress = macAddress.Replace(':', '-');
                        break;

                    }
                }
            }
            catch
            {
                macAddress = "unknow";
            }
            return macAddress;
        }


        /// <summary>
        /// 初始化 MAC, IPv4, IPv6 ,GatewayIpV4, GatewayIpV6
        /// </summary>
        private void InitEssentialNetworkInfo()
        {

            // Visits every interface that is up and not loopback, in the order the system lists
            // them. Each interface that passes the virtual-MAC filter overwrites the properties it
            // can fill. A field is assigned only when that interface has a matching value, so the
            // final MAC, IPv4, IPv6 and gateway values can come from different interfaces, and the
            // last qualifying interface wins for each one.
            foreach (var ni in NetworkInterface.GetAllNetworkInterfaces().Where(ni =>
                ni.OperationalStatus == OperationalStatus.Up &&
                ni.NetworkInterfaceType != NetworkInterfaceType.Loopback))
            {
                var ipProps = ni.GetIPProperties();

                // 1. MAC 地址
                var mac = ni.GetPhysicalAddress().ToString();

                // The filter runs before any property is set, so a skipped adapter contributes
                // nothing, not even its addresses.
                if (this.IsVirtualByMacAddress(mac))
                {
                    continue; // 如果是虚拟机网卡，继续遍历下一个接口
                }

                // PhysicalAddress.ToString gives twelve hex digits with no separators, and this
                // splits them into six pairs, so "001122AABBCC" becomes "00:11:22:AA:BB:CC". This
                // colon form differs from the dash form produced by GetMacAddress. An adapter with
                // a shorter or no hardware address, such as a VPN, leaves the MAC as it was.
                if (mac.Length >= 12)
                    this.LocalMacAddress = string.Join(":", Enumerable.Range(0, 6)
                        .Select(i => mac.Substring(i * 2, 2)));

                // 2. IPv4 地址和子网掩码
                var ipv4 = ipProps.UnicastAddresses
                    .FirstOrDefault(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork);
                if (ipv4 != null)
                {
                    this.LocalIpV4 = ipv4.Address.ToString();
                    this.LocalNetmask = ipv4.IPv4Mask.ToString();
                }

                // 3. IPv6 地址（排除链路本地地址）
                var ipv6 = ipProps.UnicastAddresses
                    .FirstOrDefault(addr => addr.Address.AddressFamily == AddressFamily.InterNetworkV6 &&
                                            !addr.Address.IsIPv6LinkLocal);
                // Because link-local addresses are excluded, an interface with only fe80::
                // addresses leaves the previously set LocalIpV6 unchanged.
                if (ipv6 != null)
                {
                    this.LocalIpV6 = ipv6.Address.ToString();
                }

                // 4. 网关地址（IPv4/IPv6）
                foreach (var gateway in ipProps.GatewayAddresses)
                {
                    // Every gateway is written in turn, so with several gateways of one family the
                    // last one listed is kept; any family other than IPv4 goes to GatewayIpV6.
                    if (gateway.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // IPv4 地址
                        this.GatewayIpV4 = gateway.Address.ToString();
                    }
                    else // Default to set GatewayIpV6
                    {
                        // IPv6 地址
                        this.GatewayIpV6 = gateway.Address.ToString();
                    }
                }
            }

        }

        /// <summary>
        /// Removes ':' and '-', upper-cases the string and compares its first six hex digits
        /// exactly against the fixed prefix list. Null, empty and strings shorter than 8 characters
        /// count as not virtual. For example, "001122AABBCC" gives "001122", which is not in the
        /// list, so the method returns false.
        /// </summary>
        private bool IsVirtualByMacAddress(string macAddress)
        {
            if (string.IsNullOrEmpty(macAddress) || macAddress.Length < 8) return false;

            // 纠正后的虚拟机 MAC 前缀（格式：XXYYZZ）
            var macPrefix =
                macAddress.Replace(":", "").Replace("-", "").Substring(0, 6).ToUpper(); // 例如 "00:0C:29:AC:FA:3D"
            var virtualMacPrefixes = new List<string>
            {
                // VMware
                "000C29", "005056",

                // 不常见的MAC前缀
                "000569",

                // VirtualBox
                "080027", "0A0027",

                // Parallels
                "001C14", "001C42",

                // Oracle/Sun
                "0003FF",

                // Windows Hyper-V
                "001DD8",

                // QEMU/KVM
                "002248",

                // XenSource
                "2C4138",

                // ParallelsM
                "0E1134"
            };

            // 检查是否匹配虚拟机 MAC 前缀
            return virtualMacPrefixes.Contains(macPrefix);
        }
    }
}
