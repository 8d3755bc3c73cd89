// Stand-in for the AdMob plug-in (namespace admob), an ad service that can't be had here. It prints what
// it is asked to do. A load makes one ad of that kind ready; showing it uses it up and reports the ad
// closed through the handler on the next frame, a rewarded video being watched to its end first.
using System;
using UnityEngine;

namespace admob
{
    public delegate void AdmobEventHandler(string eventName, string msg);

    public static class AdmobEvent
    {
        public const string onAdClosed = "onAdClosed";
        public const string onRewarded = "onRewarded";
    }

    public sealed class AdSize
    {
        public static readonly AdSize Banner = new AdSize("Banner");
        public static readonly AdSize MediumRectangle = new AdSize("MediumRectangle");
        readonly string name;

        AdSize(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    public static class AdPosition
    {
        public const int BOTTOM_CENTER = 2;
    }

    public sealed class Admob
    {
        internal static Admob instance;
        bool interstitialReady;
        bool rewardedVideoReady;

        public event AdmobEventHandler bannerEventHandler;
        public event AdmobEventHandler interstitialEventHandler;
        public event AdmobEventHandler rewardedVideoEventHandler;
        public event AdmobEventHandler nativeBannerEventHandler;

        public static Admob Instance() => instance ??= new Admob();

        public void initAdmob(string bannerID, string fullID) => Console.WriteLine("ad: init");

        public void loadInterstitial()
        {
            interstitialReady = true;
            Console.WriteLine("ad: interstitial loaded");
        }

        public bool isInterstitialReady() => interstitialReady;

        public void showInterstitial()
        {
            interstitialReady = false;
            Show("interstitial", () => interstitialEventHandler);
        }

        public void loadRewardedVideo(string rewardedVideoID)
        {
            rewardedVideoReady = true;
            Console.WriteLine("ad: rewarded video loaded");
        }

        public bool isRewardedVideoReady() => rewardedVideoReady;

        public void showRewardedVideo()
        {
            rewardedVideoReady = false;
            Show("rewarded video", () => rewardedVideoEventHandler, true);
        }

        public void showBannerRelative(AdSize size, int position, int marginY, string instanceName) =>
            Console.WriteLine("ad: banner " + size + " shown");

        public void removeAllBanner() => Console.WriteLine("ad: banners removed");

        static void Show(string kind, Func<AdmobEventHandler> handler, bool rewarded = false)
        {
            Console.WriteLine("ad: " + kind + " shown");
            EngineLoop.NextFrame(() =>
            {
                if (rewarded) handler()?.Invoke(AdmobEvent.onRewarded, kind);
                Console.WriteLine("ad: " + kind + " closed");
                handler()?.Invoke(AdmobEvent.onAdClosed, kind);
            });
        }
    }
}
