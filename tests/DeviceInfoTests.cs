/*
 * Checks that DeviceInfoExporter's JSON describes this machine and that the SDK's DeviceInfo reads
 * it back unchanged. It collects the IP properties of interfaces that are up and not loopback,
 * maps each IPv4 address to its mask, and requires the exported address, mask and gateway to
 * belong to them. OS version, culture name and region must equal what .NET reports, and the two
 * ids must be non-empty. The same JSON is then parsed by DeviceInfo and each property compared
 * with the raw value.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using DaltaNia.Services.Common;
using JalviTo;
using Xunit;

namespace DaltaNia.Tests
{
    public class DeviceInfoTests
    {
        [Fact]
        public void DeviceInfoJsonCarriesThisMachinesValuesIntoTheSdk()
        {
            var json = DeviceInfoExporter.GetDeviceInfoJson();
            var values = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(json);

            // Only interfaces that are up and not loopback count, so an exported loopback address
            // fails the lookup below.
            var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(ni => ni.GetIPProperties()).ToList();
            // ToDictionary throws if two interfaces report the same IPv4 address.
            var ipv4 = interfaces.SelectMany(p => p.UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .ToDictionary(a => a.Address.ToString(), a => a.IPv4Mask.ToString());
            // An exported address missing from the map throws KeyNotFoundException, which also
            // fails the test.
            Assert.Equal(ipv4[values["LocalIpV4"]], values["LocalNetmask"]);
            Assert.Contains(values["GatewayIpV4"], interfaces.SelectMany(p => p.GatewayAddresses).Select(g => g.Address.ToString()));
            Assert.NotEmpty(values["DeviceId"]);
            Assert.NotEmpty(values["AshwId"]);
            Assert.Equal(System.Environment.OSVersion.Version.ToString(), values["OsVersion"]);
            // Under the invariant culture CurrentCulture.Name is empty, so this fails although the
            // next assertion would pass.
            Assert.NotEmpty(values["Language"]);
            Assert.Equal(CultureInfo.CurrentCulture.Name, values["Language"]);
            Assert.Equal(RegionInfo.CurrentRegion.TwoLetterISORegionName, values["OsRegion"]);

            var sdkDeviceInfo = new DeviceInfo();
            sdkDeviceInfo.ParseFromJson(json);
            Assert.Equal(values["LocalIpV4"], sdkDeviceInfo.LocalIpV4);
            Assert.Equal(values["LocalNetmask"], sdkDeviceInfo.LocalNetmask);
            Assert.Equal(values["GatewayIpV4"], sdkDeviceInfo.GatewayIpV4);
            Assert.Equal(values["DeviceId"], sdkDeviceInfo.DeviceId);
            Assert.Equal(values["AshwId"], sdkDeviceInfo.AshwId);
            Assert.Equal(values["OsVersion"], sdkDeviceInfo.OsVersion);
            Assert.Equal(values["Language"], sdkDeviceInfo.Language);
            Assert.Equal(values["OsRegion"], sdkDeviceInfo.OsRegion);
        }
    }
}
