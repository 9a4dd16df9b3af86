using Xunit;

namespace WebShell.Tests
{
    /// <summary>Ads while the app is not bought, and Remove ads, which the billing stand-in never sells.</summary>
    public class AdsTests
    {
        [Fact]
        public void BannerAndInterstitialAreRequested_AndRemoveAdsBuysNothing()
        {
            using var phone = new PhoneSession().StartEditor();
            Assert.Contains("ad: MobileAds.Initialize ca-app-pub-0000000000000000~0000000000", phone.Log);
            Assert.Contains("ad: banner request", phone.Log);
            // The interstitial is loaded when the editor is left at least 210 s after the last one was shown.
            phone.Ok("wait 211000");
            phone.Ok("menu menuSettings");
            phone.Until("log: ad: interstitial request ca-app-pub-0000000000000000/0000000000");
            phone.Ok("back");

            phone.Ok("menu menuRemoveAds");
            phone.Until("log: billing: purchase remove_all_ads not made");
            Assert.Contains("AdView adView", phone.Ok("show"));
            Assert.DoesNotContain("error: ", phone.Send("menu menuRemoveAds"));
        }
    }
}
