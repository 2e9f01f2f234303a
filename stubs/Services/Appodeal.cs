// Stand-in for the Appodeal ad service: each initialised ad type loads (its listener hears Loaded on
// a later frame) and loads again after each show; show of a loaded ad calls
// Shown, then on later frames Closed (a rewarded video: Finished, then Closed(true)).
using System;

namespace AppodealAds.Unity.Common
{
    public interface IInterstitialAdListener
    {
        void onInterstitialLoaded(bool isPrecache);
        void onInterstitialFailedToLoad();
        void onInterstitialShown();
        void onInterstitialClosed();
        void onInterstitialClicked();
        void onInterstitialExpired();
    }

    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded(bool precache);
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoClosed(bool finished);
        void onRewardedVideoExpired();
    }
}

namespace AppodealAds.Unity.Api
{
    using AppodealAds.Unity.Common;

    public static class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int REWARDED_VIDEO = 2;

        private static int mLoading;
        private static int mLoaded;
        private static IInterstitialAdListener mInterstitialListener;
        private static IRewardedVideoAdListener mRewardedListener;

        static Appodeal()
        {
            UnityEngine.EngineHost.Resetting += () =>
            {
                mLoading = mLoaded = 0;
                mInterstitialListener = null;
                mRewardedListener = null;
            };
        }

        private static string Names(int types)
        {
            string s = ((types & INTERSTITIAL) != 0 ? "INTERSTITIAL|" : "") + ((types & REWARDED_VIDEO) != 0 ? "REWARDED_VIDEO|" : "");
            return s.TrimEnd('|');
        }

        public static void initialize(string appKey, int adTypes)
        {
            ServiceHost.Print("Appodeal", "initialize", appKey, Names(adTypes));
            Load(adTypes & INTERSTITIAL);
            Load(adTypes & REWARDED_VIDEO);
        }

        public static void disableNetwork(string network)
        {
            ServiceHost.Print("Appodeal", "disableNetwork", network);
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener)
        {
            mInterstitialListener = listener;
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
            mRewardedListener = listener;
        }

        public static void setAutoCache(int adTypes, bool autoCache)
        {
            // The setting is only printed: ads load again after each show whether auto-cache is on
            // or off, where the real service waits for a cache call when it is off.
            ServiceHost.Print("Appodeal", "setAutoCache", Names(adTypes), autoCache);
        }

        public static void onResume()
        {
            ServiceHost.Print("Appodeal", "onResume");
        }

        public static bool show(int adTypes)
        {
            int type = (adTypes & mLoaded & INTERSTITIAL) != 0 ? INTERSTITIAL : adTypes & mLoaded & REWARDED_VIDEO;
            ServiceHost.Print("Appodeal", "show", Names(adTypes), type != 0 ? "showing " + Names(type) : "nothing loaded");
            if (type == 0)
            {
                return false;
            }
            mLoaded &= ~type;
            if (type == INTERSTITIAL)
            {
                mInterstitialListener?.onInterstitialShown();
                ServiceHost.Later(1, () =>
                {
                    mInterstitialListener?.onInterstitialClosed();
                    Load(type);
                });
            }
            else
            {
                mRewardedListener?.onRewardedVideoShown();
                // The reward is fixed at amount 1 named "reward", whatever the placement defines.
                ServiceHost.Later(1, () => mRewardedListener?.onRewardedVideoFinished(1, "reward"));
                ServiceHost.Later(2, () =>
                {
                    mRewardedListener?.onRewardedVideoClosed(true);
                    Load(type);
                });
            }
            return true;
        }

        private static void Load(int type)
        {
            if (type == 0 || ((mLoading | mLoaded) & type) != 0)
            {
                return;
            }
            mLoading |= type;
            // Every load succeeds two frames later and reports isPrecache false; the
            // failed-to-load, expired and clicked callbacks are never raised here.
            ServiceHost.Later(1, () =>
            {
                mLoading &= ~type;
                mLoaded |= type;
                if (type == INTERSTITIAL)
                {
                    mInterstitialListener?.onInterstitialLoaded(false);
                }
                else
                {
                    mRewardedListener?.onRewardedVideoLoaded(false);
                }
            });
        }
    }
}
