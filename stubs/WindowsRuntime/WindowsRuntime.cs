/*
 * Stand-in for the Windows Runtime APIs that JalviTo calls (DeviceInfo.cs and SecurityHelper.cs),
 * so that it builds and runs off Windows. It holds only the members those files call. Each answer is
 * computed from this machine (culture, region, OS version, machine name, network adapters, the
 * running program) or from its input; the crypto members really hash and encode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; }

        public uint Length => (uint)Bytes.Length;

        internal static byte[] Of(IBuffer buffer) => ((ByteBuffer)buffer).Bytes;
    }

    public sealed class DataReader : IDisposable
    {
        private readonly byte[] bytes;
        private int position;

        private DataReader(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public static DataReader FromBuffer(IBuffer buffer) => new DataReader(ByteBuffer.Of(buffer));

        public void ReadBytes(byte[] value)
        {
            Array.Copy(bytes, position, value, 0, value.Length);
            position += value.Length;
        }

        public void Dispose()
        {
        }
    }
}

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding
    {
        Utf8
    }

    public static class CryptographicBuffer
    {
        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding) => new ByteBuffer(Encoding.UTF8.GetBytes(value));

        public static string EncodeToBase64String(IBuffer buffer) => Convert.ToBase64String(ByteBuffer.Of(buffer));

        public static string EncodeToHexString(IBuffer buffer) => string.Concat(ByteBuffer.Of(buffer).Select(b => b.ToString("x2")));
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class HashAlgorithmNames
    {
        public static string Md5 => "MD5";
    }

    public sealed class HashAlgorithmProvider
    {
        private readonly string algorithm;

        private HashAlgorithmProvider(string algorithm)
        {
            this.algorithm = algorithm;
        }

        public static HashAlgorithmProvider OpenAlgorithm(string algorithm) => new HashAlgorithmProvider(algorithm);

        public IBuffer HashData(IBuffer data)
        {
            using (var hash = HashAlgorithm.Create(algorithm))
                return new ByteBuffer(hash.ComputeHash(ByteBuffer.Of(data)));
        }

        public CryptographicHash CreateHash() => new CryptographicHash(this);
    }

    public sealed class CryptographicHash
    {
        private readonly HashAlgorithmProvider provider;
        private readonly MemoryStream appended = new MemoryStream();

        internal CryptographicHash(HashAlgorithmProvider provider)
        {
            this.provider = provider;
        }

        public void Append(IBuffer data)
        {
            var bytes = ByteBuffer.Of(data);
            appended.Write(bytes, 0, bytes.Length);
        }

        public IBuffer GetValueAndReset()
        {
            var value = provider.HashData(new ByteBuffer(appended.ToArray()));
            appended.SetLength(0);
            return value;
        }
    }
}

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    public sealed class EasClientDeviceInformation
    {
        /// <summary>
        /// A Guid made from the MD5 digest of the machine name.
        /// </summary>
        public Guid Id { get; } = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)));
    }
}

namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        /// <summary>
        /// True when this stand-in holds a type of that full name.
        /// </summary>
        public static bool IsTypePresent(string typeName) => typeof(ApiInformation).Assembly.GetType(typeName) != null;
    }
}

namespace Windows.ApplicationModel
{
    /// <summary>
    /// The running program stands for the package: its assembly name and version. With no entry
    /// assembly there is no package identity, and reading Id throws, as it does for an unpackaged
    /// Windows program.
    /// </summary>
    public sealed class Package
    {
        public static Package Current { get; } = new Package();

        public PackageId Id => new PackageId(Assembly.GetEntryAssembly().GetName());
    }

    public sealed class PackageId
    {
        internal PackageId(AssemblyName assemblyName)
        {
            Name = assemblyName.Name;
            var version = assemblyName.Version;
            Version = new PackageVersion { Major = (ushort)version.Major, Minor = (ushort)version.Minor, Build = (ushort)version.Build, Revision = (ushort)version.Revision };
        }

        public string Name { get; }

        public PackageVersion Version { get; }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}

namespace Windows.System.Profile
{
    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo { get; } = new AnalyticsVersionInfo();
    }

    public sealed class AnalyticsVersionInfo
    {
        public string DeviceFamily => Environment.OSVersion.Platform.ToString();

        /// <summary>
        /// The OS version packed as four 16-bit fields into one 64-bit number, major first, written
        /// in decimal.
        /// </summary>
        public string DeviceFamilyVersion
        {
            get
            {
                var version = Environment.OSVersion.Version;
                var fields = new[] { version.Major, version.Minor, version.Build, version.Revision };
                return fields.Aggregate(0UL, (packed, field) => (packed << 16) | (ushort)Math.Max(field, 0)).ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    public static class HardwareIdentification
    {
        /// <summary>
        /// A SHA-256 digest of the machine name, the network adapters' MAC addresses, the running
        /// program's name and the nonce, so it differs between machines and between programs.
        /// </summary>
        public static HardwareToken GetPackageSpecificToken(IBuffer nonce)
        {
            var adapters = string.Join(",", NetworkInterface.GetAllNetworkInterfaces().Select(ni => ni.GetPhysicalAddress().ToString()));
            var identity = Encoding.UTF8.GetBytes(Environment.MachineName + "|" + adapters + "|" + AppDomain.CurrentDomain.FriendlyName);
            var nonceBytes = nonce == null ? new byte[0] : ByteBuffer.Of(nonce);
            using (var sha = SHA256.Create())
                return new HardwareToken(new ByteBuffer(sha.ComputeHash(identity.Concat(nonceBytes).ToArray())));
        }
    }

    public sealed class HardwareToken
    {
        internal HardwareToken(IBuffer id)
        {
            Id = id;
        }

        public IBuffer Id { get; }
    }
}

namespace Windows.System.UserProfile
{
    public static class GlobalizationPreferences
    {
        public static IReadOnlyList<string> Languages => new[] { CultureInfo.CurrentCulture.Name };

        public static string HomeGeographicRegion => RegionInfo.CurrentRegion.TwoLetterISORegionName;
    }

    public static class AdvertisingManager
    {
        /// <summary>
        /// A Guid made from the MD5 digest of the user and machine names.
        /// </summary>
        public static string AdvertisingId => new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.UserName + "@" + Environment.MachineName))).ToString();
    }
}
