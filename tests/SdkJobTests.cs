/*
 * Drives the SDK through MathUtilities, ApplicationManager and AdvertManager against the ad
 * service the fixture started, and checks both what the SDK returns and the request lines the
 * service printed. Most tests call service.Mark first so the line search skips requests from
 * earlier tests. Handlers on the static SDK events are attached inside try and removed in finally,
 * so no handler outlives its test. Private static members, the refresh timer and the exit-ad unit,
 * are reached by reflection, and expected ids such as res-101 are those the service serves from
 * its data file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using DaltaNia.Models;
using JalneTec;
using Org.BouncyCastle.Security;
using Xunit;

namespace DaltaNia.Tests
{
    /// <summary>
    /// Makes xUnit pass the shared AdServiceFixture to the constructor.
    /// </summary>
    [Collection("AdService")]
    public class SdkJobTests
    {
        private readonly AdServiceFixture service;

        public SdkJobTests(AdServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public async Task SetupOpensASessionAndRaisesInitComplete()
        {
            string initJson = null;
            EventHandler<string> onInit = (s, json) => initJson = json;
            ApplicationManager.InitCompleteEvent += onInit;
            try
            {
                // The fixture already set up once, so a differing token shows this second setup
                // opened a new session.
                var before = ApplicationManager.AccessToken.Token;
                Assert.True((await MathUtilities.SetupAsync("app-1", service.SecretKey, service.DeviceJson)).ReturnValue);
                Assert.NotEqual(before, ApplicationManager.AccessToken.Token);
                // The service serializes its reply with no spaces, which these substring checks
                // rely on; the handler receives that reply, including the new token.
                Assert.Contains("\"success\":true", initJson);
                Assert.Contains("\"token\":\"" + ApplicationManager.AccessToken.Token + "\"", initJson);
            }
            finally
            {
                ApplicationManager.InitCompleteEvent -= onInit;
            }
        }

        [Fact]
        public async Task SetupWithABadKeyFailsAndStillRaisesInitComplete()
        {
            string initJson = null;
            EventHandler<string> onInit = (s, json) => initJson = json;
            ApplicationManager.InitCompleteEvent += onInit;
            try
            {
                var mark = service.Mark();
                // These bytes are not a PKCS#8 key, so the SDK cannot sign.
                Assert.False((await MathUtilities.SetupAsync("app-1", Convert.ToBase64String(Encoding.UTF8.GetBytes("not a key")), service.DeviceJson)).ReturnValue);
                // The request is still sent, with signature _; the service rejects an empty or _
                // signature with success false, which is what setup returns and what InitComplete
                // carries.
                service.WaitForLine(mark, "GET /session/initialize", "signature=_");
                Assert.Contains("\"success\":false", initJson);
            }
            finally
            {
                ApplicationManager.InitCompleteEvent -= onInit;
            }
        }

        [Fact]
        public async Task PendingAppsAreReportedInstalledOnlyWhenTheirPackageFolderExists()
        {
            Assert.True((await MathUtilities.SetupAsync("app-1", service.SecretKey, service.DeviceJson)).ReturnValue);
            var sessionId = ApplicationManager.AccessToken.SessionId;
            // The pending-apps request carries the session id, which tells this setup's requests
            // apart from earlier ones.
            service.WaitForLine(0, "GET /installation/applications/to/be/installed", sessionId);
            // With no package folder nothing is reported installed; HasLine waits a full second
            // before returning false.
            Assert.False(service.HasLine(0, "POST /installation/applications/installed", sessionId));

            // The folder named by the pending app's package family name under
            // LocalApplicationData\Packages, built with backslashes.
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\" + "Contoso.PuzzleQuest_8wekyb3d8bbwe";
            Directory.CreateDirectory(folder);
            try
            {
                Assert.True((await MathUtilities.SetupAsync("app-1", service.SecretKey, service.DeviceJson)).ReturnValue);
                // The new session id limits the match to the second setup; the body lists the
                // pending app's product id.
                service.WaitForLine(0, "POST /installation/applications/installed", ApplicationManager.AccessToken.SessionId, "{\"packages\":[\"9NBLGGH4R315\"]}");
            }
            finally
            {
                // Non-recursive delete of the empty folder, so later setups find nothing
                // installed.
                Directory.Delete(folder);
            }
        }

        [Fact]
        public void RefreshTimerReplacesTheTokenAndSetsUpAgainWhenRefreshFails()
        {
            // The private static timer driving token refresh; Change(0, Infinite) fires its
            // callback once right away.
            var timer = typeof(ApplicationManager).GetField("_refreshTokenTimer", BindingFlags.NonPublic | BindingFlags.Static);
            var old = ApplicationManager.AccessToken;
            ((Timer)timer.GetValue(null)).Change(0, Timeout.Infinite);
            // A successful refresh keeps the session and swaps only the token, as the service's
            // refresh endpoint does.
            AdServiceFixture.WaitUntil(() => ApplicationManager.AccessToken.Token != old.Token, "the refresh replaces the token");
            Assert.Equal(old.SessionId, ApplicationManager.AccessToken.SessionId);
            service.WaitForLine(0, "GET /session/refresh", old.SessionId);
            // The refresh token sent in the query must not be written to the SDK's log file.
            Assert.DoesNotContain(old.RefreshToken, File.ReadAllText("\\AppData\\LorriLinLog.txt"));

            // The service compares the refresh token with the one it issued, so this value makes
            // the refresh fail.
            var expired = new AccessTokenEntity { Token = ApplicationManager.AccessToken.Token, SessionId = old.SessionId, RefreshToken = "expired" };
            typeof(ApplicationManager).GetProperty("AccessToken").SetValue(null, expired);
            ((Timer)timer.GetValue(null)).Change(0, Timeout.Infinite);
            // A changed session id shows the SDK fell back to a full setup after the failed
            // refresh.
            AdServiceFixture.WaitUntil(() => ApplicationManager.AccessToken.SessionId != old.SessionId, "a failed refresh sets up a new session");
        }

        [Fact]
        public async Task OpenAdvertReturnsTwoUnitsForACoupletAndOneOtherwise()
        {
            var couplet = (await MathUtilities.OpenAdvert("banner-main", "image", AdType.Couplet));
            // The service returns only as many materials as the count query asks for, so two units
            // show the SDK asked for two for a couplet; each unit is stamped with the requested
            // unit id and type.
            Assert.Equal(new[] { "res-101", "res-102" }, couplet.Select(unit => unit.ResourceId));
            Assert.All(couplet, unit => Assert.Equal("banner-main", unit.CurrentUnitid));
            Assert.All(couplet, unit => Assert.Equal(AdType.Couplet, unit.CurrentAdType));
            // The same unit opened as Reward yields one unit.
            Assert.Single((await MathUtilities.OpenAdvert("banner-main", "image", AdType.Reward)));
        }

        [Fact]
        public async Task ReportAdEventSendsTheUnitAndDeviceAndRaisesClickAndClose()
        {
            var clicked = new List<string>();
            var closed = new List<string>();
            EventHandler<string> onClick = (s, unitId) => clicked.Add(unitId);
            EventHandler<string> onClose = (s, unitId) => closed.Add(unitId);
            AdvertManager.ClickAdvertEvent += onClick;
            AdvertManager.CloseAdvertEvent += onClose;
            try
            {
                // The SDK sends the first two letters of the culture name, e.g. en-US gives en; a
                // culture name shorter than two characters makes Substring throw.
                var device = new[] { "\"language\":\"" + CultureInfo.CurrentCulture.Name.Substring(0, 2) + "\"", "\"region\":\"" + RegionInfo.CurrentRegion.TwoLetterISORegionName + "\"" };
                var mark = service.Mark();
                // reward-video serves res-201 with material mat-201 and reward coins-50; a Reward
                // unit is sent with incentive True.
                var reward = (await MathUtilities.OpenAdvert("reward-video", "video", AdType.Reward)).Single();
                MathUtilities.ReportAdEvent("clicked", reward);
                service.WaitForLine(mark, device.Concat(new[] { "POST /unit/event", "\"incentive\":\"True\"", "\"type\":\"clicked\"", "\"unitId\":\"reward-video\"", "\"resourceId\":\"res-201\"", "\"materialId\":\"mat-201\"", "\"rewardId\":\"coins-50\"" }).ToArray());

                // Index 1 is the second couplet unit, res-102, sent with incentive False.
                var banner = (await MathUtilities.OpenAdvert("banner-main", "image", AdType.Couplet))[1];
                MathUtilities.ReportAdEvent("closed", banner);
                service.WaitForLine(mark, device.Concat(new[] { "POST /unit/event", "\"incentive\":\"False\"", "\"type\":\"closed\"", "\"unitId\":\"banner-main\"", "\"resourceId\":\"res-102\"", "\"materialId\":\"mat-102\"" }).ToArray());

                // One entry in each list shows clicked raised only ClickAdvertEvent and closed
                // only CloseAdvertEvent.
                Assert.Equal(new[] { "reward-video" }, clicked);
                Assert.Equal(new[] { "banner-main" }, closed);
            }
            finally
            {
                AdvertManager.ClickAdvertEvent -= onClick;
                AdvertManager.CloseAdvertEvent -= onClose;
            }
        }

        [Fact]
        public void ShowExitAdReportsCloseAndOpensTheWebPageWithItsCidTag()
        {
            var mark = service.Mark();
            // The web page already has a query, so the tag is appended as &cid=ad-<unit
            // id>:<resource id>.
            Assert.True(ShowExitAdOpens("exit-web", "res-301", "https://games.example/offer?src=exit&cid=ad-exit-web:res-301"));
            service.WaitForLine(mark, "POST /unit/event", "\"type\":\"closed\"", "\"unitId\":\"exit-web\"", "\"resourceId\":\"res-301\"", "\"materialId\":\"mat-301\"");
        }

        [Fact]
        public void ShowExitAdOpensTheStoreLinkForAStoreTargetAndNoOtherScheme()
        {
            // A store target opens the store's product page for its ProductId with the same cid
            // tag.
            Assert.True(ShowExitAdOpens("exit-store", "res-401", "ms-windows-store://pdp/?ProductId=9NBLGGH4R315&cid=ad-exit-store:res-401"));
            // A file: URL is not opened, so the marker never appears and the helper returns false.
            Assert.False(ShowExitAdOpens("exit-file", "res-501", "file:/tmp/offer?cid=ad-exit-file:res-501"));
            // The refusal is recorded in the SDK's log with the exit unit id.
            Assert.Contains("exitAdUnitId=exit-file redirect not opened", File.ReadAllText("\\AppData\\LorriLinLog.txt"));
        }

        [Fact]
        public void RewardFulfillmentSendsARewardedIncentiveEvent()
        {
            var mark = service.Mark();
            // Fulfillment sends a rewarded event with incentive True and the reward id, with no
            // advert opened first.
            MathUtilities.ReportMgRewardFulfillmentAsync("reward-video", "res-201", "mat-201", "coins-50");
            service.WaitForLine(mark, "POST /unit/event", "\"type\":\"rewarded\"", "\"incentive\":\"True\"", "\"unitId\":\"reward-video\"", "\"rewardId\":\"coins-50\"");
        }

        [Fact]
        public void ConsentResultIsSentWithTheDevicesSignature()
        {
            var mark = service.Mark();
            MathUtilities.ReportMgCMPResultAsync(new CmpConsentEntity { consentStatus = "accepted", consentPermissions = new List<string> { "ads", "analytics" } });
            var line = service.WaitForLine(mark, "PUT /user/privacy/authorization");
            // The printed line is method, path, query, then body, so the body starts at the first
            // brace, as long as the path and query hold none.
            var body = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(line.Substring(line.IndexOf('{')));
            Assert.Equal(service.DeviceId, body["did"]);
            Assert.Equal("accepted", body["status"]);
            Assert.Equal(new object[] { "ads", "analytics" }, ((ArrayList)body["permissions"]).ToArray());

            // Verifies an SHA-256 ECDSA signature over the UTF-8 device id with the fixture's
            // public key, which shows the SDK signs with the secret key given at setup.
            var verifier = SignerUtilities.GetSigner("SHA-256withECDSA");
            verifier.Init(false, service.KeyPair.Public);
            var signed = Encoding.UTF8.GetBytes(service.DeviceId);
            verifier.BlockUpdate(signed, 0, signed.Length);
            Assert.True(verifier.VerifySignature(Convert.FromBase64String((string)body["signature"])));
        }

        [Fact]
        public async Task FeedbackUrlCarriesTheDeviceSessionAndUnit()
        {
            var unit = (await MathUtilities.OpenAdvert("banner-main", "image", AdType.Reward)).Single();
            var token = ApplicationManager.AccessToken;
            // The device id is URL-escaped while session id and token are used as issued; appId is
            // the one from setup, and a Reward open of banner-main yields res-101 with mat-101.
            Assert.Equal("https://feedback.ad.example?did=" + Uri.EscapeDataString(service.DeviceId) + "&sessionId=" + token.SessionId + "&token=" + token.Token + "&appId=app-1&unitId=banner-main&resourceId=res-101&materialId=mat-101", MathUtilities.GetFeedbackURL(unit));
        }

        [Fact]
        public async Task FeedbackSendsTheReasonAsWritten()
        {
            var mark = service.Mark();
            // Quotes and backslashes must survive JSON encoding and come back from the parsed body
            // unchanged.
            var reason = "The \"skip\" button hides C:\\Games";
            // Calls the API service directly, bypassing MathUtilities, to get its result.
            Assert.True((await new DaltaNia.Services.Apis.MAdvertisement().FeedbackAsync("banner-main", "res-101", "mat-101", reason, new DateTime(2026, 12, 18, 9, 30, 0))).ReturnValue);
            var line = service.WaitForLine(mark, "POST /feedback/one");
            var body = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(line.Substring(line.IndexOf('{')));
            Assert.Equal(reason, body["reason"]);
            Assert.Equal(ApplicationManager.AccessToken.SessionId, body["sessionId"]);
        }

        /// <summary>
        /// Mono's Process.Start runs an executable found at the working folder joined with the URL,
        /// so one placed there shows whether exactly that URL was opened.
        /// </summary>
        private static bool ShowExitAdOpens(string exitUnitId, string resourceId, string url)
        {
            // Private static property holding the loaded exit-ad unit.
            var exitAdUnit = typeof(AdvertManager).GetProperty("ExitAdUnit", BindingFlags.NonPublic | BindingFlags.Static);
            MathUtilities.SetupExitAd(exitUnitId);
            // SetupExitAd loads in the background, so this waits until the expected resource is in
            // place before showing the ad.
            AdServiceFixture.WaitUntil(() => (exitAdUnit.GetValue(null) as AdvertUnitEntity)?.ResourceId == resourceId, "the exit ad loads");

            var launcher = Path.Combine(Environment.CurrentDirectory, url);
            // A unique path is reserved and then removed, so the file existing later proves the
            // script ran.
            var marker = Path.GetTempFileName();
            File.Delete(marker);
            Directory.CreateDirectory(Path.GetDirectoryName(launcher));
            // The script only writes opened into the marker.
            File.WriteAllText(launcher, "#!/bin/sh\necho opened > '" + marker + "'\n");
            // Without the execute bit the launcher cannot run.
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + launcher + "\"") { UseShellExecute = false }).WaitForExit();
            try
            {
                MathUtilities.ShowExitAd();
                // Returns false if the marker has not appeared within three seconds.
                return AdServiceFixture.Poll(() => File.Exists(marker), TimeSpan.FromSeconds(3));
            }
            finally
            {
                // Removes the folder named by the scheme and its colon, such as https:, and
                // everything under it.
                Directory.Delete(Path.Combine(Environment.CurrentDirectory, url.Substring(0, url.IndexOf(':') + 1)), true);
                File.Delete(marker);
            }
        }
    }
}
