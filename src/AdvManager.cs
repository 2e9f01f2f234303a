/*
 * Sets up the app's analytics and ad SDKs and tracks how many Appodeal interstitials and rewarded
 * videos are ready to show. InitSDK must run first because it registers this object as the
 * listener for both ad types. The load, show and close callbacks then keep the two counters that
 * IsInterstitialAvailable and IsVideoAvailable read. A finished rewarded video resumes the failed
 * stage through the LevelController on the same GameObject, and both ad kinds add to counters in
 * the shared Profile data, which ReportMetricaProfile sends as a user profile. GameAnalytics
 * remote values switch three numbered tests in the same Profile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.Characters.FirstPerson;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

using UnityEngine;
using UnityEngine.SceneManagement;


public class AdvManager : MonoBehaviour, IInterstitialAdListener, IRewardedVideoAdListener
{
    /// <summary>
    /// Count of loaded interstitials: it rises on each load callback and falls when one closes.
    /// ShowInterlevelAd shows an ad only while it is above zero.
    /// </summary>
    public int InterstitialsLoaded;
    /// <summary>
    /// Count of loaded rewarded videos: it rises on load and falls one frame after a video is
    /// shown.
    /// </summary>
    public int RewardedLoaded;

    private AdvManager()
    {

    }

    /// <summary>
    /// The network disables come before initialize, and the two ad types combined as a bit mask are
    /// the ones the callbacks below are registered for.
    /// </summary>
    public void InitSDK()
    {
        Debug.Log("Init sdks");

        AppMetrica metrica = AppController.GetInstance().GetAppmetrica();
        metrica.gameObject.SetActive(true);

        Facebook.Unity.FB.Init();
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID("YOUR_APPSFLYER_APP_ID");
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");

        string appKey = "YOUR_APPODEAL_APP_KEY";
        appKey = "YOUR_APPODEAL_APP_KEY_2";
        Appodeal.disableNetwork("ogury");
        Appodeal.disableNetwork("admob");
        Appodeal.initialize(appKey, Appodeal.INTERSTITIAL | Appodeal.REWARDED_VIDEO);
    
        // Registering this instance routes the ad callbacks in the Callbacks region here; without
        // it the load counters stay at zero and no ad is ever reported available.
        Appodeal.setInterstitialCallbacks(this);
        Appodeal.setRewardedVideoCallbacks(this);
        // Auto-cache keeps loading rewarded videos after one is used, so RewardedLoaded can climb
        // back above zero.
        Appodeal.setAutoCache(Appodeal.REWARDED_VIDEO, true);

        GameObject analytics = AppController.GetInstance().GetGameAnalytics();
        analytics.SetActive(true);
        // The handler is attached before Initialize, so the first command-center update reaches
        // it.
        GameAnalyticsSDK.GameAnalytics.OnCommandCenterUpdatedEvent += OnCommandCenterUpdateFunction;
        GameAnalyticsSDK.GameAnalytics.Initialize();
    }

    /// <summary>
    /// Each key maps to a test number. Only the exact string "true" enables a test, and any other
    /// value disables it. With no remote values the fallbacks apply, so tests 1 and 3 end up
    /// enabled and test 2 disabled.
    /// </summary>
    static void OnCommandCenterUpdateFunction()
    {
        if (GameAnalyticsSDK.GameAnalytics.IsCommandCenterReady())
        {
            string test1Val = GameAnalyticsSDK.GameAnalytics.GetCommandCenterValueAsString("test_1", "true");
            string test2Val = GameAnalyticsSDK.GameAnalytics.GetCommandCenterValueAsString("ab_test_2", "false");
            string test3Val = GameAnalyticsSDK.GameAnalytics.GetCommandCenterValueAsString("test_3", "true");
            if (test1Val == "true")
                Profile.GetInstance().EnableTest(1);
            else
                Profile.GetInstance().DisableTest(1);

            if (test2Val == "true")
                Profile.GetInstance().EnableTest(2);
            else
                Profile.GetInstance().DisableTest(2);

            if (test3Val == "true")
                Profile.GetInstance().EnableTest(3);
            else
                Profile.GetInstance().DisableTest(3);

            Debug.Log($"Got ab {test1Val} {test2Val} {test3Val}");
        }
    }

    /// <summary>
    /// Does nothing when no interstitial is counted as loaded.
    /// </summary>
    public void ShowInterlevelAd()
    {
        if (IsInterstitialAvailable())
            Appodeal.show(Appodeal.INTERSTITIAL);
    }

    #region Callbacks
    public void onInterstitialLoaded(bool isPrecache)
    {
        print("Interstitial loaded");
        InterstitialsLoaded++;
    }

    public void onInterstitialFailedToLoad()
    {
        print("Interstitial failed");
    }

    public void onInterstitialShown()
    {
        print("Interstitial opened");

    }

    /// <summary>
    /// Closing, not showing, is what uses up an interstitial count here; the show is also recorded
    /// in the profile.
    /// </summary>
    public void onInterstitialClosed()
    {
        print("Interstitial closed");
        InterstitialsLoaded--;
        InterstitialCompleted();
    }

    public void onInterstitialClicked()
    {
        print("Interstitial clicked");
    }


    public void onRewardedVideoLoaded(bool _precached)
    {
        print("Video loaded");
        RewardedLoaded++;
    }

    public void onRewardedVideoFailedToLoad()
    {
        print("Video failed");
    }

    /// <summary>
    /// The muting and counter change happen on the next frame through a coroutine rather than
    /// inside this callback.
    /// </summary>
    public void onRewardedVideoShown()
    {
        print("Video shown");
        StartCoroutine(RewardedShownCoroutine());
    }

    /// <summary>
    /// Only when finished is true does the closing coroutine call VideoAdCompleted.
    /// </summary>
    public void onRewardedVideoClosed(bool finished)
    {
        print("Video closed");
        StartCoroutine(RewardedClosedCoroutine(finished));
    }

    public void onRewardedVideoFinished(double amount, string name)
    {
        print("Reward: " + amount + " " + name);
    }
    #endregion

    /// <summary>
    /// Does not check IsVideoAvailable itself.
    /// </summary>
    public void ShowContinueVideo()
    {
        Appodeal.show(Appodeal.REWARDED_VIDEO);
    }

    public bool IsVideoAvailable()
    {
        if(RewardedLoaded > 0)
        {
            return true;
        }
        return false;
    }

    public bool IsInterstitialAvailable()
    {
        if(InterstitialsLoaded > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Needs a LevelController on this same GameObject; it resumes the stage, hides the
    /// stage-failed screen and counts the view.
    /// </summary>
    void VideoAdCompleted()
    {
        gameObject.GetComponent<LevelController>().ContinueStage();
        gameObject.GetComponent<LevelController>().levelUiController.StageFailedScreen.gameObject.SetActive(false);
        Profile.GetInstance().data.VideosShown++;
    }

    void InterstitialCompleted()
    {
        Profile.GetInstance().data.InterstitialsShown++;
    }

    public void onInterstitialExpired()
    {
    }

    public void onRewardedVideoExpired()
    {
    }


    /// <summary>
    /// yield return null skips one frame before audio is paused and the counter is decremented.
    /// </summary>
    public IEnumerator RewardedShownCoroutine()
    {
        yield return null;
        AudioListener.pause = true;
        RewardedLoaded--;
    }

    /// <summary>
    /// Restores the audio paused in RewardedShownCoroutine one frame after close, then grants the
    /// continue only for a finished video.
    /// </summary>
    public IEnumerator RewardedClosedCoroutine(bool finished)
    {
        yield return null;
        AudioListener.pause = false;
        if (finished) VideoAdCompleted();
    }

    /// <summary>
    /// Builds one AppMetrica user profile from the Profile data. Level is reported as -100 until
    /// the policy is accepted, otherwise as CurrentLevel plus one; for example, CurrentLevel 4
    /// reports 5.
    /// </summary>
    public void ReportMetricaProfile()
    {
        YandexAppMetricaUserProfile profile = new YandexAppMetricaUserProfile();
        profile.Apply(
            new YandexAppMetricaNumberAttribute("Videos").WithValue(Profile.GetInstance().data.VideosShown)
        );
        profile.Apply(
            new YandexAppMetricaNumberAttribute("Interstitial").WithValue(Profile.GetInstance().data.InterstitialsShown)
        );
        profile.Apply(
            new YandexAppMetricaBooleanAttribute("NoAds").WithValue(Profile.GetInstance().data.NoAdBought)
        );
        profile.Apply(
            new YandexAppMetricaNumberAttribute("Crystals").WithValue(Profile.GetInstance().data.Crystals)
        );
        profile.Apply(
            new YandexAppMetricaNumberAttribute("LosesInSession").WithValue(Profile.GetInstance().AnalLosesInSession)
        );
        profile.Apply(
            new YandexAppMetricaNumberAttribute("WinsInSession").WithValue(Profile.GetInstance().AnalWinInSession)
        );
        profile.Apply(
            new YandexAppMetricaNumberAttribute("LosesInStage").WithValue(Profile.GetInstance().AnalLosesInRow)
        );
        if(!Profile.GetInstance().data.PolicyAccepted)
            profile.Apply(
            new YandexAppMetricaNumberAttribute("Level").WithValue(-100)
        );
        else
            profile.Apply(
            new YandexAppMetricaNumberAttribute("Level").WithValue(Profile.GetInstance().data.CurrentLevel+1)
        );

        AppMetrica.Instance.ReportUserProfile(profile);
    }
}
