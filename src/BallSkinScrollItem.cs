/*
 * Shows one ball skin as a selectable button in the skin dialog. Init fills the price text and
 * preview image from a definition. A click goes to OnSelect, which checks the player's profile and
 * then either asks the owning BallSkinDialog to select this item or opens the purchase dialog and
 * reports an analytics event. The dialog controls the frame highlight through SetSelected and
 * SetDeselected, and controls visibility through SetAvailable and SetSemiAvailable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BallSkinScrollItem : MonoBehaviour
{
    public int Uid { get; set; }
    public int Price { get; set; }
    public bool Available { get; set; }

    public Image FrameSprite;
    public Image Crystal;
    public Text PriceLabel;

    public BallSkinDialog BallSkinDialog;

    bool mSelected;

    void Start()
    {
        // The listener is attached in Start, so clicks reach OnSelect only after the object has
        // started.
        GetComponent<Button>().onClick.AddListener(() => { this.OnSelect(); });
        mSelected = false;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Init(BallSkinDefinition _def)
    {
        Uid = _def.Id;
        Price = _def.Price;

        // A price of -100 marks a premium skin and 0 marks a free one; both hide the crystal icon,
        // and any other price shows its number.
        if (Price == -100)
        {
            PriceLabel.text = "premium";
            Crystal.gameObject.SetActive(false);
        }
        else if (Price == 0)
        {
            PriceLabel.text = "free";
            Crystal.gameObject.SetActive(false);
        }
        else
            PriceLabel.text = Price.ToString();

        string prevSpriteName = _def.Name + "_prev";
        // The preview sprite path is "Sphere/<Name>_prev"; if nothing loads, the button keeps its
        // existing image.
        Sprite sphSprite = Resources.Load<Sprite>("Sphere/" + prevSpriteName);
        if (sphSprite != null)
        {
            Image img = GetComponent<Image>();
            img.sprite = sphSprite;
        }
    }

    public void OnSelect()
    {
        // The price is read from the manager by Uid rather than from the Price field, and the
        // manager falls back to skin 1 for unknown ids.
        var skinDef = BallSkinsManager.GetInstance().GetBallSkin(Uid);
        // Premium skins are selected once NoAdBought is set, and otherwise a click opens the
        // purchase offer. Skins priced -1 need RewardReceived, priced skins need at least that
        // many crystals, and any other click does nothing.
        if (skinDef.Price == -100 && Profile.GetInstance().data.NoAdBought == true)
        {
            BallSkinDialog.SelectOnlyItem(this, true);
        }
        else if (skinDef.Price == -100)
        {
            BallSkinDialog.LevelController.levelUiController.ShowPurchaseDialog(BallSkinDialog.LevelController);
            Dictionary<string, object> eParams = new Dictionary<string, object>();
            eParams["source"] = "BallSkin";
            eParams["level"] = Profile.GetInstance().data.CurrentLevel + 1;
            eParams["noad"] = Profile.GetInstance().data.NoAdBought;
            eParams["videos"] = Profile.GetInstance().data.VideosShown;
            eParams["interst"] = Profile.GetInstance().data.InterstitialsShown;
            AppMetrica.Instance.ReportEvent("ShowPurchase", eParams);
        }
        else if (skinDef.Price == -1 && Profile.GetInstance().data.RewardReceived == true)
        {
            BallSkinDialog.SelectOnlyItem(this, true);
        }
        else if (skinDef.Price >= 0 && Profile.GetInstance().data.Crystals >= skinDef.Price)
        {
            BallSkinDialog.SelectOnlyItem(this, true);
        }
    }

    public void SetSelected()
    {
        FrameSprite.gameObject.SetActive(true);
        mSelected = true;
    }

    public void SetDeselected()
    {
        FrameSprite.gameObject.SetActive(false);
        mSelected = false;
    }

    public void SetAvailable(bool _val)
    {
        Available = _val;
        // Premium items ignore availability and keep their current button and visibility state. An
        // available item hides its price label, and an unavailable one is hidden entirely.
        if (Price != -100)
        {
            if (Available)
            {
                GetComponent<Button>().interactable = true;
                gameObject.SetActive(true);
                PriceLabel.gameObject.SetActive(false);
            }
            else
            {
                GetComponent<Button>().interactable = false;
                gameObject.SetActive(false);
            }
        }
    }

    public void SetSemiAvailable()
    {
        // The item is shown but not clickable, with its price still visible.
        GetComponent<Button>().interactable = false;
        gameObject.SetActive(true);
        PriceLabel.gameObject.SetActive(true);
    }
}
