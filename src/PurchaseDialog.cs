/*
 * Shows a popup that sells one in-app product, "tiltmaster_noad", through the shared IAP manager.
 * Init tries to show the price. If the store isn't ready, it starts initialization and refreshes
 * the price from the callback. The buy button stays disabled until a price is shown, and again
 * while a purchase is pending. Success hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Facebook.Unity;

public class PurchaseDialog : MonoBehaviour
{
	public Button AcceptButton;
	public Button CloseButton;

    public Text PriceLabel;

    private LevelController mLevelController;

	void Start()
	{
	}

    void Update()
    {
    }
    
    public void Init(LevelController _levelController)
    {
        // Listeners are added only on the first Init, so repeated calls don't stack handlers; the
        // first controller passed in is kept.
        if(mLevelController == null)
        {
            mLevelController = _levelController;
            AcceptButton.onClick.AddListener(() => { AcceptButtonClicked(); });
            CloseButton.onClick.AddListener(() => { CloseButtonClicked(); });
        }

        if(UpdatePrice() == false)
        {
            AppController.GetInstance().GetIAPManager().InitializePurchasing(()=>{UpdatePrice();},null);
        }

        Appearance ();
    }

	public void AcceptButtonClicked()
	{
		if (Profile.GetInstance ().data.Sound) {
			LeanAudio.play(mLevelController.SoundButtonClick);
		}

        IAPManager iap = AppController.GetInstance().GetIAPManager();
        // If the store isn't initialized, the tap only plays the click sound.
        if(iap.IsInitialized())
        {
            AcceptButton.interactable = false;
            iap.BuyProductID( "tiltmaster_noad", () => { PurchaseCompleted(); }, () => { PurchaseFailed(); });
        }
    }

    public void PurchaseCompleted()
    {
        AcceptButton.interactable = true;
        gameObject.SetActive(false);
    }

    public void PurchaseFailed()
    {
        AcceptButton.interactable = true;
    }

    public void CloseButtonClicked()
	{
		gameObject.SetActive (false);

		if (Profile.GetInstance ().data.Sound) {
			LeanAudio.play(mLevelController.SoundButtonClick);
		}
	}

	void Appearance()
	{
		gameObject.SetActive (true);
		// A zero-length scale to zero, applied on start, makes the pop-in below always begin from
		// nothing.
		LeanTween.scale(gameObject, new Vector3(0f, 0f, 0f), 0f).setOnCompleteOnStart(true);
		LeanTween.scale(gameObject, new Vector3(1f, 1f, 1f), 0.25f).setEaseOutSine();
	}

    public bool UpdatePrice()
    {
        // This returns false and disables the buy button when the manager is missing or not ready,
        // which tells Init to start initialization.
        if(AppController.GetInstance().GetIAPManager() != null && AppController.GetInstance().GetIAPManager().IsInitialized())
        {
            string text = AppController.GetInstance().GetIAPManager().GetPrice("tiltmaster_noad");
            PriceLabel.text = text;
            AcceptButton.interactable = true;

            return true;
        }
        else 
        {
            AcceptButton.interactable = false;
            return false;
        }
    }
}
