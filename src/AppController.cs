/*
 * A persistent singleton holding the AppMetrica and GameAnalytics references and the IAPManager on
 * its GameObject. The first instance to start keeps itself across scene loads, and any later copy
 * destroys itself, so GetInstance returns null until some Start has run. It starts purchasing and,
 * once that calls back, pushes the no-ads price into a LevelController found by name. On losing
 * focus it saves the Profile, reports a user profile to AppMetrica, flushes its event buffer and
 * reschedules notifications.
 */
using System.Collections.Generic;
using UnityStandardAssets.Characters.FirstPerson;
using GameAnalyticsSDK;
using AppodealAds.Unity.Api;

using UnityEngine;


public class AppController : MonoBehaviour
{

    /// <summary>
    /// Set by the first Start and null before that, so GetInstance called earlier returns null.
    /// </summary>
    static AppController instance = null;

    public AppMetrica AppMetrica;
    public GameObject GameAnalytics;

    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // A duplicate is destroyed and returns before DontDestroyOnLoad or purchasing setup,
            // so only the surviving instance starts purchasing.
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        IAPManager iapM = GetIAPManager();
        // The first callback calls IAPReady; the second does nothing, so the UI price is left as
        // it was in that case.
        iapM.InitializePurchasing(() =>
        {
            IAPReady();
        }, () =>
        {

        });

        // Single touch only, so input code sees at most one touch.
        Input.multiTouchEnabled = false;
    }

    /// <summary>
    /// Looks up LevelController by GameObject name. If none exists, purchasing is not initialized,
    /// or its UI controller is unset, nothing happens, so calling this early is a no-op.
    /// </summary>
    public void IAPReady()
    {
        GameObject lcGO = GameObject.Find("LevelController");
        if (lcGO != null)
        {
            LevelController lc = lcGO.GetComponent<LevelController>();
            if (AppController.GetInstance().GetIAPManager().IsInitialized())
            {
                string price = AppController.GetInstance().GetIAPManager().GetPrice("tiltmaster_noad");
                if (lc.levelUiController != null)
                {
                    lc.levelUiController.UpdatePrice(price);
                }
            }
        }
    }

    public static AppController GetInstance()
    {
        return instance;
    }

    public AppMetrica GetAppmetrica()
    {
        return AppMetrica;
    }

    /// <summary>
    /// Fetched with GetComponent on every call, so the IAPManager must sit on this same GameObject.
    /// </summary>
    public IAPManager GetIAPManager()
    {
        return GetComponent<IAPManager>();
    }

    public GameObject GetGameAnalytics()
    {
        return GameAnalytics;
    }

    /// <summary>
    /// Losing focus is where data is persisted: the profile is saved first, then reported, and the
    /// AppMetrica buffer is flushed so pending events go out now. Gaining focus counts a launch and
    /// resumes Appodeal.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {

        if (!hasFocus)
        {
            Profile.GetInstance().Save();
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
            // Same rule as ReportMetricaProfile: -100 before the policy is accepted, otherwise
            // CurrentLevel plus one.
            if (!Profile.GetInstance().data.PolicyAccepted)
                profile.Apply(
                new YandexAppMetricaNumberAttribute("Level").WithValue(-100)
            );
            else
                profile.Apply(
                new YandexAppMetricaNumberAttribute("Level").WithValue(Profile.GetInstance().data.CurrentLevel+1)
            );
            AppMetrica.Instance.ReportUserProfile(profile);
            AppMetrica.Instance.SendEventsBuffer();
            // Existing notifications are cleared before the reward notification is scheduled
            // again.
            Profile.GetInstance().ResetAllNotifications();
            Profile.GetInstance().ScheduleRewardNotification();
        }
        else
        {
            // Every regain of focus counts as a launch, including a return from background.
            Profile.GetInstance().data.Launches++;
        }

        if (hasFocus)
        {
            Appodeal.onResume();
        }

    }

    /// <summary>
    /// Reports only when pausing, with the in-session win and loss counts as event properties.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {

        if (pauseStatus)
        {
            Dictionary<string, object> eventProperties = new Dictionary<string, object>();
            eventProperties["losesInSession"] = Profile.GetInstance().AnalLosesInSession;
            eventProperties["winsInSession"] = Profile.GetInstance().AnalWinInSession;
            AppMetrica.Instance.ReportEvent("OnPause", eventProperties);
        }
    }


    // Update is called once per frame
    void Update()
    {
       
    }
}
