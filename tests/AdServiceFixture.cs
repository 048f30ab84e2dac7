/*
 * Generates a P-256 key pair, picks a free loopback port, launches AdService.exe under mono on
 * that port and collects every line it prints. The constructor blocks until the service reports it
 * is listening, then sets DALTANIA_HOST and runs SetupAsync once, asserting success. Tests call
 * Mark before an action and then WaitForLine or HasLine to find a later line holding all the given
 * substrings; both go through Poll. The assembly attribute turns off parallel runs, so tests run
 * one at a time against the one process and the SDK's static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web.Script.Serialization;
using JalneTec;
using JalviTo;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaltaNia.Tests
{
    /// <summary>
    /// Starts the ad-service stand-in on a free loopback port, points the SDK at it and sets the
    /// SDK up once, as a game does at start. The stand-in's printed request lines are kept.
    /// </summary>
    public sealed class AdServiceFixture : IDisposable
    {
        /// <summary>
        /// The mono process running the service; killed in Dispose.
        /// </summary>
        private readonly Process service;
        /// <summary>
        /// Written by the output handler on a background thread and read by tests, so every access
        /// takes a lock on the list.
        /// </summary>
        private readonly List<string> lines = new List<string>();

        public AdServiceFixture()
        {
            // The same key pair is kept in KeyPair so tests can verify signatures the SDK makes
            // with SecretKey.
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
            KeyPair = generator.GenerateKeyPair();
            SecretKey = Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(KeyPair.Private).GetEncoded());

            // Binding port 0 lets the OS choose a free port; the probe is stopped at once so the
            // service can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AdService.exe");
            // Standard output must be redirected for BeginOutputReadLine to deliver lines; the exe
            // path is quoted so a folder with spaces still works.
            service = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true } };
            // A null Data marks the end of the stream and is not stored.
            service.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            service.Start();
            service.BeginOutputReadLine();
            // The service prints this line only after listener.Start, so requests from the setup
            // below are not refused; the fixture fails after 15 seconds without it.
            WaitForLine(0, "listening on");

            Environment.SetEnvironmentVariable("DALTANIA_HOST", "http://127.0.0.1:" + port);
            DeviceJson = DeviceInfoExporter.GetDeviceInfoJson();
            // The device id the SDK will send as did, taken from the same JSON the SDK is given.
            DeviceId = (string)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(DeviceJson)["DeviceId"];
            // Result blocks because a constructor cannot await.
            Assert.True(MathUtilities.SetupAsync("app-1", SecretKey, DeviceJson).Result.ReturnValue);
        }

        public AsymmetricCipherKeyPair KeyPair { get; }
        public string SecretKey { get; }
        public string DeviceJson { get; }
        public string DeviceId { get; }

        /// <summary>
        /// The number of lines printed so far, to wait for lines printed after it.
        /// </summary>
        public int Mark()
        {
            lock (lines) return lines.Count;
        }

        /// <summary>
        /// Returns the first line at or after index from that contains every part, waiting up to 15
        /// seconds and failing the test if none appears; callers parse the JSON body out of the
        /// returned line.
        /// </summary>
        public string WaitForLine(int from, params string[] parts)
        {
            var match = Lines(from, parts, TimeSpan.FromSeconds(15));
            Assert.True(match != null, "no stand-in line with: " + string.Join(" ", parts));
            return match;
        }

        /// <summary>
        /// Waits only one second and returns false instead of failing, so it serves for checking
        /// that a request was not made; such a check always takes the full second.
        /// </summary>
        public bool HasLine(int from, params string[] parts)
        {
            return Lines(from, parts, TimeSpan.FromSeconds(1)) != null;
        }

        private string Lines(int from, string[] parts, TimeSpan wait)
        {
            string match = null;
            // The lock is taken on each try because lines keep arriving; for example parts POST
            // /unit/event and "type":"closed" match only a line holding both substrings.
            Poll(() => { lock (lines) match = lines.Skip(from).FirstOrDefault(line => parts.All(line.Contains)); return match != null; }, wait);
            return match;
        }

        public static void WaitUntil(Func<bool> condition, string what)
        {
            // Fails with the message what if the condition is still false after 15 seconds.
            Assert.True(Poll(condition, TimeSpan.FromSeconds(15)), what);
        }

        /// <summary>
        /// Checks the condition every 50 ms until it holds or the wait is over; true if it held.
        /// </summary>
        public static bool Poll(Func<bool> condition, TimeSpan wait)
        {
            // The condition is checked before the deadline, so it runs at least once even with a
            // zero wait and returns at once if already true; a one-second wait gives about 20
            // checks.
            var until = DateTime.UtcNow + wait;
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            // xUnit calls this once, after every test in the collection has run.
            service.Kill();
        }
    }

    /// <summary>
    /// The name matches the Collection attribute on SdkJobTests; ICollectionFixture makes xUnit
    /// build one AdServiceFixture and pass it to each test class constructor.
    /// </summary>
    [CollectionDefinition("AdService")]
    public class AdServiceCollection : ICollectionFixture<AdServiceFixture>
    {
    }
}
