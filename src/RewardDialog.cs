/*
 * A popup that counts down to the welcome reward and lets the player ask for a reminder or close
 * it. Init links it to the LevelController, adds the button listeners only the first time, and
 * shows the popup with a quick scale-up. Either button plays the click sound if sound is on,
 * restarts play when the main menu is not showing, and hides the popup. Only the reminder button
 * sets RewardPermissionReceived, which Profile.ScheduleRewardNotification needs before it
 * schedules anything.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;


public class RewardDialog : MonoBehaviour
{
    public Button RemindButton;
    public Button CloseButton;
    public Text TimerLabel;

    LevelController mLevelController;

	// Use this for initialization
	void Start ()
    {
	
	}

    public void Init(LevelController _levelController)
    {
        // The controller is only null on the first call, so later Init calls do not add duplicate
        // listeners.
        if(mLevelController == null)
        {
            this.mLevelController = _levelController;
            RemindButton.onClick.AddListener(() => RemindButtonClicked());
            CloseButton.onClick.AddListener(() => CloseButtonClicked());
        }

        Appearance();
    }

	// Update is called once per frame
	void Update () {
        // Uses the same sum as Profile.ScheduleRewardNotification. When no time is left, the label
        // is cleared.
        int remainTime = Profile.RewardTime - (Profile.GetTimestamp() - Profile.GetInstance().data.RewardStartTime);
        if(remainTime > 0)
        {
            int hours = remainTime / 3600;
            // Minutes within the hour. For example, 3725 s gives 1 h, 62 - 60 = 2 min and 5 s,
            // shown as "1h 2m 5s".
            int min = (remainTime / 60) - hours * 60;
            int secs = remainTime % 60;

            TimerLabel.text = hours + "h " + min + "m " + secs + "s";
        }
        else 
        {
            TimerLabel.text = string.Empty;
        }
	}

    public void RemindButtonClicked()
    {
        if(Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(mLevelController.SoundButtonClick);
        }

        if(!mLevelController.levelUiController.MainMenu.gameObject.activeInHierarchy)
        {
            mLevelController.SetStarted(true);
        }

        gameObject.SetActive(false);

        // Reports the event and sets the flag only the first time permission is given. The flag is
        // kept in the profile data, which holds it until a save.
        if(!Profile.GetInstance().data.RewardPermissionReceived)
        {
            Dictionary<string, object> appMetricaParams = new Dictionary<string, object>();
            AppMetrica.Instance.ReportEvent("RewardPermission", appMetricaParams);

            Profile.GetInstance().data.RewardPermissionReceived = true;
        }
    }

    public void CloseButtonClicked()
    {
        if(Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(mLevelController.SoundButtonClick);
        }

        if(!mLevelController.levelUiController.MainMenu.gameObject.activeInHierarchy)
        {
            mLevelController.SetStarted(true);
        }
        
        gameObject.SetActive(false);
    }

    private void Appearance()
    {
        gameObject.SetActive(true);        
        // Snaps the scale to zero at once, then grows the popup to full size over a quarter
        // second.
        LeanTween.scale(this.gameObject, new Vector3(0,0,0), 0f).setOnCompleteOnStart(true);
        LeanTween.scale(this.gameObject, new Vector3(1,1,1), 0.25f).setEaseOutSine();
    }
}
