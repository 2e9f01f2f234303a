/*
 * Drives the in-game HUD and its dialogs from Profile data: gem, stage and level-progress labels,
 * a countdown reward icon, a new-skin badge and a snail bonus counter. Start wires the pause,
 * skins and reward buttons and syncs the HUD with the saved profile, and Update recomputes the
 * reward countdown every frame. Dialogs are shown by calling their Init with a LevelController and
 * then activating them, and HideAll deactivates all eight. The pause, skins and reward-dialog
 * paths also stop play through SetStarted(false). Animations run through LeanTween, so some
 * profile writes and label updates happen in completion callbacks rather than at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelUIController : MonoBehaviour
{
    /// <summary>
    /// Used by every button handler. Init only forwards its argument to BallSkinDialog and never
    /// sets this field, so it must be assigned before any button is pressed.
    /// </summary>
    public LevelController levelController;
	public Text labelLevel;
	public Text labelGems;
	public Text labelGlobalLevel;

	public Text labelSliderCur;
	public Text labelSliderMax;
	public Slider levelSlider;

	public Image SliderBg;
	public Button RewardIcon;
	public Text RewardTimerLabel;
	public Image RewardBall;
	public GameObject RewardParticles;
	public Button PauseButton;
	public Button BallSkinsButton;
	public Text TutorialString;

	public Image NewSkinImage;

	public Text IAPPrice;

	public Image TopPanel;
	public Image BottomPanel;

	public StageCompleteDialog StageCompleteScreen;
	public StageFailedDialog StageFailedScreen;
	public SplashDialog SplashDialog;
	public MenuDialog MainMenu;
	public PrivacyDialog PrivacyDialog;
	public BallSkinDialog BallSkinDialog;
	public PurchaseDialog PurchaseDialog;
	public RewardDialog RewardDialog;

	public Text SnailCurrent;
	public Text SnailMax;
	public Image SnailIcon;
	public Slider SnailSlider;
	public Image SnailSliderBg;
	public Image SnailPanel;
	public GameObject SnailParticles;
	public GameObject SnailParticles2;


	// Use this for initialization
	void Start()
	{
		PauseButton.onClick.AddListener(() => PauseButtonClicked());
		BallSkinsButton.onClick.AddListener(() => SkinsButtonClicked());
		RewardIcon.onClick.AddListener(() => RewardButtonClicked());
		// Shows the saved gem count without the pop animation.
		UpdateGems(false);
		UpdateNewSkinImage(true);
		UpdateSnailPanel();
		HideSnailPanel();
		UpdateRewardIcon();
		// Stopped here; Update activates the object and plays it again only once the countdown
		// reaches zero.
		RewardParticles.gameObject.GetComponent<ParticleSystem>().Stop();
	}

    void Update()
	{
		if(!Profile.GetInstance().data.RewardReceived)
		{
			// Remaining seconds equal RewardTime minus the time elapsed since RewardStartTime, and
			// go negative once the wait is over.
			int seconds = Profile.RewardTime - (Profile.GetTimestamp() - Profile.GetInstance().data.RewardStartTime);
			if (seconds > 0)
			{
				// Example: 3725 seconds gives hours 1, minutes 62 - 60 = 2 and secs 5, shown as
				// "1:02:05". Hours are not capped.
				int hours = seconds / 3600;
				int minutes = seconds / 60 - hours * 60;
				int secs = seconds % 60;
				RewardTimerLabel.text = string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
			}
			else
			{
				// A RewardStartTime of 0 means no timer was started, so the label keeps its last
				// text and no CLAIM is offered.
				if(Profile.GetInstance().data.RewardStartTime != 0)
				{
					RewardTimerLabel.text = "CLAIM";
					if(!RewardParticles.gameObject.activeInHierarchy)
					{
						// The activeInHierarchy check makes the particles start once instead of every
						// frame.
						RewardParticles.transform.position = RewardIcon.transform.position;
						RewardParticles.gameObject.SetActive(true);
						RewardParticles.GetComponent<ParticleSystem>().Play();
					}
				}
			}
		}
    }

	public void Init(LevelController _levelController)
	{
		BallSkinDialog.Init(_levelController);
	}

	/// <summary>
	/// Visible while a timer has started and the reward is unclaimed, both during the countdown and
	/// once it can be claimed.
	/// </summary>
	public void UpdateRewardIcon()
	{
		if (Profile.GetInstance().data.RewardStartTime == 0 || Profile.GetInstance().data.RewardReceived)
		{
			RewardIcon.gameObject.SetActive(false);
		}
		else
		{
			RewardIcon.gameObject.SetActive(true);
		}
	}

	public void RewardButtonClicked()
	{
		int seconds = Profile.RewardTime - (Profile.GetTimestamp() - Profile.GetInstance().data.RewardStartTime);

		// A claim needs an unclaimed reward, a started timer and a finished countdown. Any other
		// tap, including one during the countdown, opens the reward dialog and pauses play
		// instead.
		if(!Profile.GetInstance().data.RewardReceived && seconds <= 0 && Profile.GetInstance().data.RewardStartTime != 0)
		{
			RewardParticles.gameObject.GetComponent<ParticleSystem>().Stop();
			LeanTween.delayedCall(0.5f, () =>
			{
				RewardParticles.gameObject.SetActive(false);
			});
			LeanTween.scale((RectTransform)RewardIcon.transform, new Vector3(0.0f, 0.0f, 0), 0.5f).setEaseOutSine();
			RewardBall.gameObject.SetActive(true);
			// The zero-length tween with setOnCompleteOnStart snaps the ball to zero size, so the
			// next tween grows it from nothing.
			LeanTween.scale((RectTransform)RewardBall.transform, new Vector3(0.0f, 0.0f, 0), 0.0f).setOnCompleteOnStart(true);
			LeanTween.scale((RectTransform)RewardBall.transform, new Vector3(0.5f, 0.5f, 0.5f), 0.5f).setEaseOutSine().setOnComplete(() =>
			{
				// Converts the skins button's position into BottomPanel's local coordinates so
				// that moveLocal can fly the ball onto that button.
				Vector3 worldpos = BallSkinsButton.transform.position;
				Vector2 screenpos;
				Vector3 screenPoint = Camera.main.WorldToScreenPoint(worldpos);
				RectTransformUtility.ScreenPointToLocalPointInRectangle(BottomPanel.rectTransform, screenPoint, Camera.main, out screenpos);
				LeanTween.moveLocal(RewardBall.gameObject, screenpos, 0.8f).setEaseInOutQuad().setOnComplete(() =>
				{
					LeanTween.scale(RewardBall.gameObject, new Vector3(0.0f, 0.0f, 0), 0.25f).setEaseOutSine();
					// After the flight, the code flags new skins, opens the skin dialog, selects
					// skin 86 and scrolls to it. UpdateRewardIcon then hides the icon because
					// RewardReceived is already true.
					Profile.GetInstance().data.HasNewBallSkins = true;
					UpdateNewSkinImage();
					SkinsButtonClicked();
					Profile.GetInstance().data.CurrentBallSkin = 86;
					BallSkinDialog.SelectAndScrollToActive();
					UpdateRewardIcon();
				});
			});

			// Set right away, not in a callback, so a repeated tap during the animation fails the
			// claim check.
			Profile.GetInstance().data.RewardReceived = true;

			Dictionary<string, object> eventAttributes = new Dictionary<string, object>();
			AppMetrica.Instance.ReportEvent("Reward collected", eventAttributes);
		}
		else
		{
			ShowRewardDialog(levelController);
			levelController.SetStarted(false);
		}
	}

	public void ShowStageCompleteDialog(LevelController _levelController)
    {
		HideAll();
		StageCompleteScreen.Init(_levelController);
		StageCompleteScreen.gameObject.SetActive(true);
    }

    public void ShowStageFailedDialog(LevelController _levelController)
	{
		HideAll();
		StageFailedScreen.Init(_levelController);
		StageFailedScreen.gameObject.SetActive(true);
	}

	/// <summary>
	/// Does not call HideAll, so the menu opens over any dialog that is already showing.
	/// </summary>
	public void ShowMenu(LevelController _levelController)
	{
		MainMenu.Init(_levelController);
		MainMenu.gameObject.SetActive(true);
		_levelController.MenuShowed();
	}

	/// <summary>
	/// With _hideAll false, the splash is layered over the dialogs that are currently open.
	/// </summary>
	public void ShowSplashDialog(LevelController _levelController, string _title, bool _hideAll = true)
	{
		if(_hideAll)
		{
			HideAll();
		}
		SplashDialog.Init(_levelController, _title);
		SplashDialog.gameObject.SetActive(true);
	}

	public void ShowPrivacyDialog(LevelController _levelController)
	{
		PrivacyDialog.Init(_levelController);
		PrivacyDialog.gameObject.SetActive(true);
	}

	public void ShowPurchaseDialog(LevelController _levelController)
	{
		PurchaseDialog.Init(_levelController);
		PurchaseDialog.gameObject.SetActive(true);
	}


    public void ShowBallSkinDialog(LevelController _levelController)
    {
        BallSkinDialog.Init(_levelController);
        BallSkinDialog.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only the stage complete, stage failed and splash paths call this; the other Show methods
    /// leave open dialogs in place.
    /// </summary>
    public void HideAll()
    {
		SplashDialog.gameObject.SetActive(false);
		MainMenu.gameObject.SetActive(false);
		StageFailedScreen.gameObject.SetActive(false);
		StageCompleteScreen.gameObject.SetActive(false);
		PrivacyDialog.gameObject.SetActive(false);
		BallSkinDialog.gameObject.SetActive(false);
		PurchaseDialog.gameObject.SetActive(false);
		RewardDialog.gameObject.SetActive(false);
	}

	void PauseButtonClicked()
	{
		if (Profile.GetInstance().data.Sound)
		{
			// The click sound plays only when the profile's Sound setting is on.
			LeanAudio.play(levelController.SoundButtonClick);
		}
		levelController.SetStarted(false);
		ShowMenu(levelController);
	}

	public void SkinsButtonClicked()
	{
		levelController.SetStarted(false);
		ShowBallSkinDialog(levelController);
	}

	public void UpdateLevel(int _level, int _levels, string _additionalText, bool _lastLevel = false)
	{
		// The stage labels come from the profile, not from the arguments. At CurrentLevel 4 they
		// read "Stage 5", 5 and 6.
		labelGlobalLevel.text = "Stage " + (Profile.GetInstance().data.CurrentLevel + 1);
		labelLevel.text = (_level + 1).ToString() + "/" + _levels.ToString() + " " + _additionalText;
		labelSliderCur.text = (Profile.GetInstance().data.CurrentLevel + 1).ToString();
		labelSliderMax.text = (Profile.GetInstance().data.CurrentLevel + 2).ToString();
		float start = levelSlider.value;
		// Example: _level 2 and _levels 5 give "3/5 ..." and a target of 0.4, and _lastLevel
		// forces the target to 1.0. The tween starts from the slider's current value.
		float target = (float)_level / _levels;
		if (_lastLevel) target = 1.0f;
		LeanTween.value(start, target, 0.5f).setEaseOutSine().setOnUpdate((float _val) =>
		{
			levelSlider.value = _val;
		});
	}

	public void UpdateGems(bool _anim)
	{
		var gems = Profile.GetInstance().data.Crystals;
		labelGems.text = gems.ToString();
		if (_anim)
		{
			// Pops to 2.4 and settles at 2.0, so the label rests at scale 2.0 after any animated
			// update.
			LeanTween.scale(labelGems.rectTransform, new Vector3(2.4f, 2.4f, 2.4f), 0.25f).setEaseOutSine().setOnComplete(() =>
			{
				LeanTween.scale(labelGems.rectTransform, new Vector3(2.0f, 2.0f, 2.0f), 0.25f).setEaseInSine();
			});
		}
	}

	public void UpdatePrice(string _price)
	{
		IAPPrice.text = _price;
		// The null check lets the price arrive before a purchase dialog is assigned.
		if(PurchaseDialog != null)
		{
			PurchaseDialog.UpdatePrice();
		}
	}

	public void UpdateTopColors(Color targetColor)
	{
		labelGems.color = targetColor;
		labelLevel.color = targetColor;
		labelSliderCur.color = targetColor;
		labelSliderMax.color = targetColor;
		labelGlobalLevel.color = targetColor;
		PauseButton.image.color = targetColor;
		BallSkinsButton.image.color = targetColor;
		SliderBg.color = targetColor;
		SnailSliderBg.color = targetColor;
		SnailCurrent.color = targetColor;
	}

	public void UpdateNewSkinImage(bool _force = false)
	{
		Debug.Log("Check new skins " + Profile.GetInstance().data.HasNewBallSkins);
		// While the flag is set, each call snaps the badge's alpha to 0 and fades it in over 0.3
		// s. Otherwise it fades out and is deactivated when the fade ends.
		if (Profile.GetInstance().data.HasNewBallSkins)
		{
			NewSkinImage.gameObject.SetActive(true);
			LeanTween.alpha(NewSkinImage.rectTransform, 0.0f, 0.0f).setOnCompleteOnStart(true);
			LeanTween.alpha(NewSkinImage.rectTransform, 1.0f, 0.3f).setEaseOutSine().setOnComplete(() =>
			{
			});
		}
		else
		{
			LeanTween.alpha(NewSkinImage.rectTransform, 0.0f, 0.3f).setEaseOutSine().setOnComplete(() =>
			{
				NewSkinImage.gameObject.SetActive(false);
			});
		}
	}

	public void AddSnail()
	{
		ShowSnailPanel();
		// The counter rises at once, while the label and slider change only after the first 0.25 s
		// scale step. The slider then tweens from the old count to the new one over 0.15 s.
		Profile.GetInstance().data.SnailBonusCounter++;
		SnailParticles.transform.position = SnailSlider.transform.position;
		SnailParticles2.transform.position = SnailSlider.transform.position;
		SnailParticles.SetActive(true);
		SnailParticles.GetComponent<ParticleSystem>().Play();
		LeanTween.scale((RectTransform)SnailSlider.transform, new Vector3(0.8f, 0.8f, 0.8f), 0.25f).setEaseOutSine().setOnComplete(() =>
		{
			LeanTween.scale((RectTransform)SnailSlider.transform, new Vector3(0.65f, 0.65f, 0.65f), 0.25f).setEaseOutSine();
			SnailCurrent.text = Profile.GetInstance().data.SnailBonusCounter + "/" + Profile.SnailMax;
			LeanTween.value(Profile.GetInstance().data.SnailBonusCounter - 1, Profile.GetInstance().data.SnailBonusCounter, 0.15f).setEaseOutSine().setOnUpdate((float _val) =>
			{
				SnailSlider.value = _val;
			}).setOnComplete(() =>
			{
				
			});
		});

		// The 0.5 s delay outlasts the 0.25 + 0.15 s counter animation, so FlySnailIcon's reset to
		// zero lands after the slider shows the full count.
		if(Profile.GetInstance().data.SnailBonusCounter >= Profile.SnailMax)
		{
			LeanTween.delayedCall(0.5f, FlySnailIcon);
		}
	}

	public void FlySnailIcon()
	{
		LTSeq seq = LeanTween.sequence();
		seq.append(LeanTween.scale((RectTransform)SnailSlider.transform, new Vector3(0.8f, 0.8f, 0.8f), 0.25f).setEaseInSine());
		seq.append(LeanTween.scale((RectTransform)SnailSlider.transform, new Vector3(0.7f, 0.7f, 0.7f), 0.25f).setEaseInSine());
		levelController.FlySnailParticles();

		// The reset happens at once, while the queued pulse tweens are still playing.
		Profile.GetInstance().data.SnailBonusCounter = 0;
		SnailSlider.value = 0.0f;
		UpdateSnailPanel();
	}

	public void ShowSnailPanel()
	{
	}

	public void HideSnailPanel()
	{
	}

	public void UpdateSnailPanel()
	{
		SnailCurrent.text = Profile.GetInstance().data.SnailBonusCounter + "/" + Profile.SnailMax;
		// The slider takes the raw count, from 0 up to SnailMax, not a fraction.
		SnailSlider.value = Profile.GetInstance().data.SnailBonusCounter;
	}

	public void ShowRewardDialog(LevelController _levelController)
	{
		RewardDialog.Init(_levelController);
		RewardDialog.gameObject.SetActive(true);
	}

}
