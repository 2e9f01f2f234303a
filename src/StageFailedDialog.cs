/*
 * Runs the stage-failed dialog. Init wires the two buttons once and fills the snail counter. If
 * the ad manager reports a video, it starts a 10-second continue countdown and restores the dialog
 * elements to full opacity; otherwise it hides the continue group and shows restart at once.
 * Appearance then animates the background and elements in with LeanTween. Update counts the timer
 * down and refreshes the text at each whole second. When the count passes below zero, the continue
 * and snail groups fade out. Init must run before anything else, because it is the only place
 * mLevelController is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StageFailedDialog : MonoBehaviour
{
    private LevelController mLevelController;
    public Button restartButton;
    public Button ContinueButton;
    public Text ContinueTimerText;
    public Text ContinueTextTitle;
    public Image Bg;
    public Image SnailIcon;
    public Image SnailGlow;
    public Text SnailTilte;
    public Text SnailCounter;

    /// <summary>
    /// Seconds left to choose continue; Update counts it down only while it is positive, and -1
    /// turns the countdown off.
    /// </summary>
    private float mContinueTimer;

    void Start()
    {
    }

	void Update () {
		if(mContinueTimer > 0)
        {
            // Comparing the floors before and after the step finds each whole-second crossing,
            // e.g. 9.02 minus 0.03 gives 8.99, so the floor goes from 9 to 8 and the text
            // refreshes.
            int floorOld = Mathf.FloorToInt(mContinueTimer);
            mContinueTimer -= Time.deltaTime;
            int floorNew = Mathf.FloorToInt(mContinueTimer);

            if(floorNew != floorOld)
            {
                UpdateContinueText();
            }

            // Holds only on the frame the count first drops below 9, since later frames start from
            // a floor of 8 or less; with the test flag set, restart appears about a second in.
            if(floorOld >= 9 && mContinueTimer < 9 &&
                Profile.GetInstance().TestEnableRestartButtonPause)
            {
                ShowRestartButton();
            }
        }
        
	}

    public void Init(LevelController _levelController)
    {
        // The guard keeps listeners from being added again when the dialog is reused; otherwise
        // each click would fire once for every earlier Init.
        if(mLevelController == null)
        {
            mLevelController = _levelController;

            restartButton.onClick.AddListener(delegate { RestartButtonClicked(); });
            ContinueButton.onClick.AddListener(delegate { ContinueButtonClicked(); });
        }
        // Drops the glow's tweens from the last showing, so its endless spin does not stack.
        LeanTween.cancel(SnailGlow.gameObject);

        // Shows progress as "count/max", e.g. "3/" followed by Profile.SnailMax.
        SnailCounter.text = Profile.GetInstance().data.SnailBonusCounter + "/" +  Profile.SnailMax ;

        if (mLevelController.AdvManager.IsVideoAvailable())
        {
            mContinueTimer = 10f;
            UpdateContinueText();
            ShowContinueButton();
            // Zero-length tweens set full opacity at once, undoing the fade to 0 left by an
            // earlier countdown that ran out.
            LeanTween.alpha(ContinueButton.transform as RectTransform, 1f, 0f)
                .setOnCompleteOnStart(true);
            LeanTween.alphaText(ContinueTimerText.transform as RectTransform, 1f, 0f)
                .setOnCompleteOnStart(true);
            LeanTween.alphaText(ContinueTextTitle.transform as RectTransform, 1f, 0f)
                .setOnCompleteOnStart(true);

            LeanTween.alphaText(SnailTilte.rectTransform, 1f, 0f)
                .setOnCompleteOnStart(true);
            LeanTween.alphaText(SnailCounter.rectTransform, 1f, 0f)
                .setOnCompleteOnStart(true);
            LeanTween.alpha(SnailIcon.rectTransform, 1f, 0f)
                .setOnCompleteOnStart(true);
            LeanTween.alpha(SnailGlow.rectTransform, 1f, 0f)
                .setOnCompleteOnStart(true);
        }
        else
        {
            // A negative timer keeps Update's countdown branch from running.
            mContinueTimer = -1;
            HideContinueButton();
            ShowRestartButton();
        }

        Appearance();
    }

    void RestartButtonClicked()
    {
        int id = mLevelController.GetCurrentPlatformId();
        // Analytics are sent only for a non-negative platform id, but the stage restarts either
        // way; the level is reported one-based, e.g. CurrentLevel 0 is sent as 1.
        if(id >= 0)
        {
            Dictionary<string, object> eventParams = new Dictionary<string, object>();
            {
                eventParams["platrform"] = id;
                eventParams["level"] = Profile.GetInstance().data.CurrentLevel + 1;
                eventParams["noad"] = Profile.GetInstance().data.NoAdBought;
                eventParams["videos"] = Profile.GetInstance().data.VideosShown;
                eventParams["interst"] = Profile.GetInstance().data.InterstitialsShown;
                AppMetrica.Instance.ReportEvent("Restart", eventParams);
            }
        }

        mLevelController.RestartStage();
        // Deactivated after the restart call, so the dialog is gone while the stage starts again.
        gameObject.SetActive(false);
    }

    void ContinueButtonClicked()
    {
        int id = mLevelController.GetCurrentPlatformId();
        // Same report as restart under the "Continue" event; unlike restart, the dialog stays
        // active here.
        if (id >= 0)
        {
            Dictionary<string, object> eventParams = new Dictionary<string, object>();
            {
                eventParams["platrform"] = id;
                eventParams["level"] = Profile.GetInstance().data.CurrentLevel + 1;
                eventParams["noad"] = Profile.GetInstance().data.NoAdBought;
                eventParams["videos"] = Profile.GetInstance().data.VideosShown;
                eventParams["interst"] = Profile.GetInstance().data.InterstitialsShown;
                AppMetrica.Instance.ReportEvent("Continue", eventParams);
            }
        }

        mLevelController.AdvManager.ShowContinueVideo();
    }

    void UpdateContinueText()
    {
        // Rounds up so the label never shows zero while time is left, e.g. 9.4 shows "10".
        ContinueTimerText.text = "" + Mathf.CeilToInt(mContinueTimer);

        // Once the count is below zero, every continue and snail element fades to transparent over
        // 0.5 s. Only the continue objects are deactivated, after the button fade ends; the snail
        // elements stay active but invisible.
        if (mContinueTimer < 0)
        {
            LeanTween.alpha(ContinueButton.transform as RectTransform, 0, 0.5f).setEaseOutSine().setOnComplete(() =>
            {
                HideContinueButton();
            });
            LeanTween.alphaText(ContinueTimerText.transform as RectTransform, 0, 0.5f).setEaseOutSine();
            LeanTween.alphaText(ContinueTextTitle.transform as RectTransform, 0, 0.5f).setEaseOutSine();

            LeanTween.alphaText(SnailTilte.rectTransform, 0, 0.5f).setEaseOutSine();
            LeanTween.alphaText(SnailCounter.rectTransform, 0, 0.5f).setEaseOutSine();
            LeanTween.alpha(SnailIcon.rectTransform, 0, 0.5f).setEaseOutSine();
            LeanTween.alpha(SnailGlow.rectTransform, 0, 0.5f).setEaseOutSine();
        }
    }

    void Appearance()
    {
        Bg.gameObject.SetActive(true);
        // The background is set transparent at once, then faded to half opacity further down.
        LeanTween.alpha(Bg.rectTransform, 0f, 0.01f).setOnCompleteOnStart(true);
        // Starting at zero scale lets the title, timer and button pop in, staggered by 0, 0.1 and
        // 0.2 s; the button grows past normal size, to 1.4.
        ContinueTextTitle.transform.localScale = new Vector3(0, 0, 0);
        ContinueTimerText.transform.localScale = new Vector3(0, 0, 0);
        ContinueButton.transform.localScale = new Vector3(0, 0, 0);

        // With a video on offer, restart stays hidden and disabled until ShowRestartButton runs.
        if(mLevelController.AdvManager.IsVideoAvailable())
        {
            restartButton.transform.localScale = new Vector3(0, 0, 0);
            restartButton.interactable = false;
        }

        LeanTween.alpha(Bg.rectTransform, 0.5f, 0.2f).setEaseOutSine();
        LeanTween.scale(ContinueTextTitle.rectTransform, new Vector3(1, 1, 1), 0.25f).setEaseOutSine();
        LeanTween.scale(ContinueTimerText.transform as RectTransform, new Vector3(1, 1, 1), 0.25f).setEaseOutSine().setDelay(0.1f);
        LeanTween.scale(ContinueButton.transform as RectTransform, new Vector3(1.4f, 1.4f, 1.4f), 0.25f).setEaseOutSine().setDelay(0.2f);

        // Without the test flag, restart shows at once; with it, Update shows restart once the
        // countdown passes below 9.
        if (!Profile.GetInstance().TestEnableRestartButtonPause)
        {
            ShowRestartButton();
        }

        // The snail group is zeroed every time, and it only grows back when a video is available.
        LeanTween.scale(SnailTilte.rectTransform, new Vector3(0, 0, 0), 0f).setOnCompleteOnStart(true);
        LeanTween.scale(SnailCounter.rectTransform, new Vector3(0, 0, 0), 0f).setOnCompleteOnStart(true);
        LeanTween.scale(SnailIcon.rectTransform, new Vector3(0, 0, 0), 0f).setOnCompleteOnStart(true);
        LeanTween.scale(SnailGlow.rectTransform, new Vector3(0, 0, 0), 0f).setOnCompleteOnStart(true);
        if (mLevelController.AdvManager.IsVideoAvailable())
        {
            LeanTween.scale(SnailTilte.rectTransform, new Vector3(1, 1, 1), 0.2f).setEaseOutSine().setDelay(0.3f);
            LeanTween.scale(SnailCounter.rectTransform, new Vector3(1, 1, 1), 0.2f).setEaseOutSine().setDelay(0.3f);
            LeanTween.scale(SnailIcon.rectTransform, new Vector3(1, 1, 1), 0.2f).setEaseOutSine().setDelay(0.3f);
        }

        // The glow depends only on the counter reaching 5, not on video availability; its spin
        // repeats every 3 s without end.
        if(Profile.GetInstance().data.SnailBonusCounter >= 5)
        {
            LeanTween.scale(SnailGlow.rectTransform, new Vector3(1, 1, 1), 0.2f).setEaseOutSine().setDelay(0.4f);
            LeanTween.rotateAroundLocal(SnailGlow.rectTransform, Vector3.forward, 360, 3).setRepeat(-1).setDelay(0.4f);
        }
    }

    void ShowRestartButton()
    {
        Debug.Log("Show restarrt button");

        restartButton.interactable = true;
        // Resetting to zero before the tween makes every call replay the pop-in from nothing.
        restartButton.transform.localScale = new Vector3(0, 0, 0);
        LeanTween.scale(restartButton.transform as RectTransform, new Vector3(1, 1, 1), 0.25f).setEaseOutSine().setDelay(0.2f);
    }

    void HideContinueButton()
    {
        // The timer, button and title are always hidden together, as one group.
        ContinueTimerText.gameObject.SetActive(false);
        ContinueButton.gameObject.SetActive(false);
        ContinueTextTitle.gameObject.SetActive(false);
    }

    void ShowContinueButton()
    {
        // Reactivates the same three objects that HideContinueButton turns off.
        ContinueTimerText.gameObject.SetActive(true);
        ContinueButton.gameObject.SetActive(true);
        ContinueTextTitle.gameObject.SetActive(true);
    }
}
