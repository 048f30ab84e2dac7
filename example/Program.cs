/*
 * Uses the SDK as a game does: device details from JalviTo, then setup, adverts, events, reward,
 * consent, the exit ad and the feedback URL through JalneTec.MathUtilities.
 * Arguments: appKey unitId coupletUnitId exitUnitId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DaltaNia;
using DaltaNia.Models;
using JalneTec;
using JalviTo;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace Example
{
    internal static class Program
    {
        private static async Task Main(string[] args)
        {
            var deviceJson = DeviceInfoExporter.GetDeviceInfoJson();
            Console.WriteLine("device: " + deviceJson);

            ApplicationManager.InitCompleteEvent += (s, json) => Console.WriteLine("init complete: " + json);
            AdvertManager.ClickAdvertEvent += (s, unitId) => Console.WriteLine("clicked: " + unitId);
            AdvertManager.CloseAdvertEvent += (s, unitId) => Console.WriteLine("closed: " + unitId);

            // The app's EC private key as Base64 PKCS#8; here a fresh one.
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
            var secretKey = Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(generator.GenerateKeyPair().Private).GetEncoded());

            var setup = await MathUtilities.SetupAsync(args[0], secretKey, deviceJson);
            Console.WriteLine("setup success: " + setup.ReturnValue);

            var unit = (await MathUtilities.OpenAdvert(args[1], "video", AdType.Reward))[0];
            Console.WriteLine("unit: " + unit.CurrentUnitid + " " + unit.ResourceId);
            var couplet = await MathUtilities.OpenAdvert(args[2], "image", AdType.Couplet);
            Console.WriteLine("couplet: " + string.Join(", ", couplet.Select(u => u.CurrentUnitid + " " + u.ResourceId)));

            MathUtilities.ReportAdEvent("clicked", unit);
            MathUtilities.ReportMgRewardFulfillmentAsync(unit.CurrentUnitid, unit.ResourceId, unit.MaterialId, unit.RewardId);
            MathUtilities.ReportMgCMPResultAsync(new CmpConsentEntity { consentStatus = "accepted", consentPermissions = new List<string> { "ads" } });

            MathUtilities.SetupExitAd(args[3]);
            // The exit ad loads in the background.
            await Task.Delay(1000);
            MathUtilities.ShowExitAd();

            Console.WriteLine("feedback: " + MathUtilities.GetFeedbackURL(unit));
            // The reports above run in the background.
            await Task.Delay(1000);
        }
    }
}
