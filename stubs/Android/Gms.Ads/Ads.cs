// Stand-in for Google Mobile Ads (Xamarin.GooglePlayServices.Ads): an ad service, so a plain
// stand-in. Each request is logged; nothing loads or shows.
using Android.Content;
using Android.Util;
using StandIn;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static void Initialize(Context context, string applicationCode) => Phone.Log("ad: MobileAds.Initialize " + applicationCode);
    }

    public class AdRequest : Java.Lang.Object
    {
        AdRequest() { }

        public class Builder : Java.Lang.Object
        {
            public Builder AddTestDevice(string deviceId) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdView : Android.Widget.FrameLayout
    {
        public AdView(Context context) : base(context) { }
        public AdView(Context context, IAttributeSet attrs) : base(context) { }
        public void LoadAd(AdRequest request) => Phone.Log("ad: banner request");
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }
        public string AdUnitId { get; set; }
        /// <summary>
        /// Always false in this stub, so no interstitial ever counts as loaded, and Show below
        /// displays nothing.
        /// </summary>
        public bool IsLoaded => false;
        public void LoadAd(AdRequest request) => Phone.Log("ad: interstitial request " + AdUnitId);
        public void Show() { }
    }
}
