/*
 * Drives the main menu panel. The first Init call stores the LevelController, attaches every
 * button listener and draws the icons from the Profile flags. Every Init call, including the
 * first, then sets the stage label, fades the level's top and bottom panels out and refreshes the
 * no-ad price. Each button handler plays the click sound when Profile sound is on, then either
 * flips a Profile flag and redraws its icon or asks the LevelController's UI controller to open
 * the purchase, privacy or skin dialog. Opening the skin dialog fades out and deactivates the menu
 * buttons, and the public PrepareForSkinScrollOff brings them back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuDialog : MonoBehaviour
{
    /// <summary>
    /// Null until the first Init call. It also marks that the listeners are attached, so later Init
    /// calls don't add a second copy of each listener.
    /// </summary>
    private LevelController mLevelController;

    public Button StartButton;
    public Button RemoveAdButton;
    public Button SettingsButton;
    /// <summary>
    /// True while the settings panel is slid up to y = 180. SettingsButtonClicked toggles it, and
    /// PrepareForSkinScroll resets it.
    /// </summary>
    private bool mSettingsOnScreen;

    public GameObject SettingsPanel;
    public Button RestoreButton;
    public Button PrivacyButton;
    public Button SoundButton;
    public Button BallSkinButton;
    public Button MusicButton;
    /// <summary>
    /// The sound and music sprite pairs are swapped in by UpdateSoundButton and UpdateMusicButton
    /// to match the Profile flags.
    /// </summary>
    public Sprite SoundEnabled;
    public Sprite SoundDisabled;
    public Sprite MusicEnabled;
    public Sprite MusicDisabled;

    /// <summary>
    /// A badge shown while the Profile's HasNewBallSkins flag is true.
    /// </summary>
    public Image NewSkinsImage;

    public Text LevelText;

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Init(LevelController _levelController)
    {
        // Listener wiring and the first icon refresh run only on the first call, and the
        // controller passed to that first call is kept for good.
        if (mLevelController == null)
        {
            mLevelController = _levelController;

            StartButton.onClick.AddListener(delegate { StartButtonClicked(); });
            RemoveAdButton.onClick.AddListener(delegate { RemoveAdButtonClicked(); });
            SettingsButton.onClick.AddListener(delegate { SettingsButtonClicked(); });
            SoundButton.onClick.AddListener(delegate { SoundButtonClicked(); });
            MusicButton.onClick.AddListener(delegate { MusicButtonClicked(); });
            RestoreButton.onClick.AddListener(delegate { RestoreButtonClicked(); });
            PrivacyButton.onClick.AddListener(delegate { PrivacyButtonClicked(); });
            BallSkinButton.onClick.AddListener(delegate { BallSkinButtonClicked(); });

            UpdateMusicButton();
            UpdateSoundButton();
            UpdatePurchaseButton();
            UpdateSkinsButton();
        }

        // CurrentLevel is shown plus one, so a stored 0 displays as "Stage 1".
        LevelText.text = "Stage " + ( Profile.GetInstance().data.CurrentLevel + 1);

        // The top panel fades out over 1 s and the bottom panel over 0.15 s. StartButtonClicked
        // fades both back to full alpha.
        LeanTween.alpha(mLevelController.levelUiController.TopPanel.transform as RectTransform, 0f, 1f).setEase(LeanTweenType.easeOutSine);
        LeanTween.alpha(mLevelController.levelUiController.BottomPanel.transform as RectTransform, 0f, 0.15f).setEase(LeanTweenType.easeOutSine);

        // The price is fetched only once the IAP manager reports it is initialized. Otherwise the
        // UI keeps whatever price it already had.
        if (AppController.GetInstance().GetIAPManager().IsInitialized())
        {
            var price = AppController.GetInstance().GetIAPManager().GetPrice("tiltmaster_noad");
            mLevelController.levelUiController.UpdatePrice(price);
        }

        // This runs outside the guard so the badge follows the current flag on every Init. On the
        // first call it runs twice, which does no harm.
        UpdateSkinsButton();
    }

    /// <summary>
    /// Starts play. It marks the level started, closes the skin dialog, hides this menu, fades the
    /// top and bottom panels back in, refreshes the reward icon, tells the controller the menu is
    /// hidden, and reports an event with no parameters.
    /// </summary>
    private void StartButtonClicked()
    {
        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(mLevelController.SoundButtonClick);
        }

        mLevelController.SetStarted(true);

        mLevelController.levelUiController.BallSkinDialog.CloseButtonClicked();

        gameObject.SetActive(false);

        LeanTween.alpha(mLevelController.levelUiController.TopPanel.transform as RectTransform, 1f, 1f)
                .setEase(LeanTweenType.easeOutSine);
        LeanTween.alpha(mLevelController.levelUiController.BottomPanel.transform as RectTransform, 1f, 1f)
                .setEase(LeanTweenType.easeOutSine);

        mLevelController.levelUiController.UpdateRewardIcon();

        mLevelController.MenuHided();

        Dictionary<string, object> evnt = new Dictionary<string, object>();
        AppMetrica.Instance.ReportEvent("Play clicked", evnt);
    }

    /// <summary>
    /// Opens the purchase dialog and reports its context. The level is reported one-based, the same
    /// as the label.
    /// </summary>
    private void RemoveAdButtonClicked()
    {
        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(mLevelController.SoundButtonClick);
        }

        mLevelController.levelUiController.ShowPurchaseDialog(mLevelController);

        Dictionary<string, object> evnt = new Dictionary<string, object>();
        evnt[ "source" ] = "Menu";
        evnt[ "level" ] = Profile.GetInstance().data.CurrentLevel + 1;
        evnt[ "noad" ] = Profile.GetInstance().data.NoAdBought;
        evnt[ "videos" ] = Profile.GetInstance().data.VideosShown;
        evnt[ "interst" ] = Profile.GetInstance().data.InterstitialsShown;
        AppMetrica.Instance.ReportEvent("ShowPurchase", evnt);
    }

    /// <summary>
    /// Re-reads NoAdBought, so the Profile must already be updated for the remove-ad button to
    /// hide. It also sets the new-skins flag, which makes the badge appear.
    /// </summary>
    public void PurchaseCompleted()
    {
        UpdatePurchaseButton();
        Profile.GetInstance().data.HasNewBallSkins = true;
        UpdateSkinsButton();
    }

    private void SettingsButtonClicked()
    {
        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(mLevelController.SoundButtonClick);
        }

        // Each click flips the panel between shown and hidden.
        if (mSettingsOnScreen) {
            mSettingsOnScreen = false;
            HideSettingsButtons();
        }
        else {
            mSettingsOnScreen = true;
            ShowSettingsButtons();
        }
    }

    private void ShowSettingsButtons() {
        // Slides the panel to y = 180 over 0.2 s. HideSettingsButtons moves it back to 0, the
        // hidden position.
        LeanTween.moveY(SettingsPanel.transform as RectTransform, 180f, 0.2f).setEase(LeanTweenType.easeOutSine);
    }

    private void HideSettingsButtons() {
        LeanTween.moveY(SettingsPanel.transform as RectTransform, 0f, 0.2f).setEase(LeanTweenType.easeOutSine);
    }

    private void RestoreButtonClicked()
    {
        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(mLevelController.SoundButtonClick);
        }

        var iap = AppController.GetInstance().GetIAPManager();

        // Restore goes through BuyProductID with the same product id. Its success callback only
        // hides the remove-ad button. When IAP isn't initialized, the click just plays the sound.
        if (iap.IsInitialized()) {
            iap.BuyProductID("tiltmaster_noad", () => UpdatePurchaseButton(), null);
        }
    }

    private void PrivacyButtonClicked() {
        if (Profile.GetInstance().data.Sound) {
            LeanAudio.play(mLevelController.SoundButtonClick);
        }

        mLevelController.levelUiController.ShowPrivacyDialog(mLevelController);
    }

    private void SoundButtonClicked()
    {
        // The click sound depends on the state before the toggle. Turning sound off still plays
        // the click, and turning it on is silent.
        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(mLevelController.SoundButtonClick);
        }

        if (Profile.GetInstance().data.Sound)
        {
            Profile.GetInstance().data.Sound = false;
        }
        else
        {
            Profile.GetInstance().data.Sound = true;
        }

        UpdateSoundButton();
    }

    private void MusicButtonClicked()
    {
        // The click sound follows the Sound flag, not Music.
        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(mLevelController.SoundButtonClick);
        }

        if (Profile.GetInstance().data.Music) {
            Profile.GetInstance().data.Music = false;

            // Disabling music reports the track that was playing. Enabling reports an empty event.
            mLevelController.DisableMusic();

            Dictionary<string, object> evnt = new Dictionary<string, object>();
            evnt["track"] = mLevelController.mCurrentLevelMusic;
            AppMetrica.Instance.ReportEvent("Disable music", evnt);
        } else {
            Profile.GetInstance().data.Music = true;

            mLevelController.EnableMusic();

            Dictionary<string, object> evnt = new Dictionary<string, object>();
            AppMetrica.Instance.ReportEvent("Enable music", evnt);
        }

        UpdateMusicButton();
    }

    private void BallSkinButtonClicked()
    {
        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(mLevelController.SoundButtonClick);
        }

        mLevelController.levelUiController.ShowBallSkinDialog(mLevelController);
        PrepareForSkinScroll();
    }

    /// <summary>
    /// Each menu button fades to 0 over 0.25 s and is deactivated once its fade completes. The
    /// settings panel is also slid down.
    /// </summary>
    private void PrepareForSkinScroll()
    {
        LeanTween.alpha(RestoreButton.gameObject.transform as RectTransform, 0, 0.25f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => RestoreButton.gameObject.SetActive(false));
        LeanTween.alpha(StartButton.gameObject.transform as RectTransform, 0f, 0.25f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => StartButton.gameObject.SetActive(false));
        LeanTween.alpha(RemoveAdButton.gameObject.transform as RectTransform, 0f, 0.25f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => RemoveAdButton.gameObject.SetActive(false));
        LeanTween.alpha(SettingsButton.gameObject.transform as RectTransform, 0f, 0.25f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => SettingsButton.gameObject.SetActive(false));
        LeanTween.alpha(BallSkinButton.gameObject.transform as RectTransform, 0f, 0.25f).setEase(LeanTweenType.easeOutSine).setOnComplete(() => BallSkinButton.gameObject.SetActive(false));

        // The flag is cleared too, so the next settings click opens the panel.
        mSettingsOnScreen = false;
        HideSettingsButtons();
    }

    /// <summary>
    /// Each button is reactivated when its fade-in starts. The remove-ad button is reactivated only
    /// if NoAdBought is false, although its alpha tween runs either way.
    /// </summary>
    public void PrepareForSkinScrollOff()
    {
        LeanTween.alpha(RestoreButton.gameObject.transform as RectTransform, 1, 0.25f).setEase(LeanTweenType.easeOutSine).setOnStart(() => RestoreButton.gameObject.SetActive(true));
        LeanTween.alpha(StartButton.gameObject.transform as RectTransform, 1f, 0.25f).setEase(LeanTweenType.easeOutSine).setOnStart(() => StartButton.gameObject.SetActive(true));
        LeanTween.alpha(RemoveAdButton.gameObject.transform as RectTransform, 1f, 0.25f).setEase(LeanTweenType.easeOutSine).setOnStart(() => { if(!Profile.GetInstance().data.NoAdBought) RemoveAdButton.gameObject.SetActive(true); });
        LeanTween.alpha(SettingsButton.gameObject.transform as RectTransform, 1f, 0.25f).setEase(LeanTweenType.easeOutSine).setOnStart(() => SettingsButton.gameObject.SetActive(true));
        LeanTween.alpha(BallSkinButton.gameObject.transform as RectTransform, 1f, 0.25f).setEase(LeanTweenType.easeOutSine).setOnStart(() => BallSkinButton.gameObject.SetActive(true));
    }

    /// <summary>
    /// Only reads the Profile and sets the sprite. It is called after each toggle and on the first
    /// Init.
    /// </summary>
    private void UpdateSoundButton()
    {
        if (Profile.GetInstance().data.Sound)
        {
            SoundButton.GetComponent<Image>().sprite = SoundEnabled;
        }
        else
        {
            SoundButton.GetComponent<Image>().sprite = SoundDisabled;
        }
    }

    private void UpdateMusicButton()
    {
        if (Profile.GetInstance().data.Music)
        {
            MusicButton.GetComponent<Image>().sprite = MusicEnabled;
        }
        else
        {
            MusicButton.GetComponent<Image>().sprite = MusicDisabled;
        }
    }

    /// <summary>
    /// The remove-ad button's visibility follows NoAdBought. It is called on the first Init, on
    /// PurchaseCompleted and after a successful restore.
    /// </summary>
    private void UpdatePurchaseButton()
    {
        if (Profile.GetInstance().data.NoAdBought)
        {
            RemoveAdButton.gameObject.SetActive(false);
        }
        else
        {
            RemoveAdButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Public. PurchaseCompleted sets the flag to true, and nothing here clears it.
    /// </summary>
    public void UpdateSkinsButton()
    {
        if(Profile.GetInstance().data.HasNewBallSkins)
        {
            NewSkinsImage.gameObject.SetActive(true);
        }
        else
        {
            NewSkinsImage.gameObject.SetActive(false);
        }
    }
}
