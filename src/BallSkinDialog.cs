/*
 * A slide-in list of ball skins. The first Init sets LevelController, wires the close button and
 * creates one item per skin sorted by price; later calls only refresh which skins are available.
 * Both paths then select the profile's current skin, scroll to it and slide the panel in.
 * Selecting an item writes the skin id into the Profile and applies it to the ball at once,
 * keeping dialog, profile and ball in step. Closing slides the panel down and, when the main menu
 * is hidden, restarts the level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using GameAnalyticsSDK;

public class BallSkinDialog:MonoBehaviour
{
    public Button CloseButton;

    public GameObject ItemsContainer;

    public BallSkinScrollItem ItemTemplate;

    public ScrollRect ScrollRect;

    public RectTransform ContentPanel;

    public LevelController LevelController;

    private List<BallSkinScrollItem> mItems;

    // Use this for initialization
    void Start()
    {
        // The template stays hidden; Populate only clones it.
        ItemTemplate.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Init(LevelController _levelController)
    {
        // A null LevelController marks the first call. Later calls reuse mItems, so
        // UpdateAvailibiblity must not run before Populate has.
        if (LevelController==null)
        {
            LevelController = _levelController;
            CloseButton.onClick.AddListener(() =>
            {
                CloseButtonClicked();
            });
            Populate();
            SelectAndScrollToActive();
        } else
        {
            UpdateAvailibiblity();
            SelectAndScrollToActive();
        }
        Appearance();
        // Opening the dialog clears the new-skins flag and hides its badges.
        Profile.GetInstance().data.HasNewBallSkins = false;
        LevelController.levelUiController.MainMenu.UpdateSkinsButton();
        LevelController.levelUiController.UpdateNewSkinImage(false);
        LevelController.levelUiController.RewardIcon.gameObject.SetActive(false);
    }

    public void UpdateAvailibiblity()
    {
        foreach (BallSkinScrollItem item in mItems)
        {
            bool avai = BallSkinsManager.GetInstance().IsBallAvailable(item.Uid);
            item.SetAvailable(avai);
        }
    }

    public void Populate()
    {
        mItems = new List<BallSkinScrollItem>();
        Dictionary<int, BallSkinDefinition> skins = BallSkinsManager.GetInstance().GetAllSkins();

        List<int> sortList = new List<int>();
        foreach(KeyValuePair<int, BallSkinDefinition> entry in skins)
        {
            sortList.Add(entry.Key);
        }

        // Ascending by price; List.Sort is not stable, so skins with equal prices may appear in
        // any order.
        sortList.Sort(delegate (int a, int b)
        {
            var skinA = skins[a];
            var skinB = skins[b];
            if (skinA.Price > skinB.Price) return 1;
            if (skinA.Price < skinB.Price) return -1;
            return 0;
        });

        foreach (int key in sortList)
        {
            var skin = skins[key];
            // Each clone is parented with worldPositionStays false, then reset to unit scale, zero
            // position and zero rotation, so layout starts from a plain transform.
            BallSkinScrollItem item = Instantiate(ItemTemplate);
            item.Init(skin);
            item.transform.SetParent(ItemsContainer.transform, false);
            item.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            item.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            item.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);

            bool avai = BallSkinsManager.GetInstance().IsBallAvailable(skin.Id);
            item.SetAvailable(avai);
            
            mItems.Add(item);
        }
    }

    /// <summary>
    /// If no item matches CurrentBallSkin, nothing is selected or scrolled. The scroll runs 0.1 s
    /// later after forcing a canvas update, so it uses laid-out positions. The content's x is set
    /// from the gap between content and item in the scroll rect's local space.
    /// </summary>
    public void SelectAndScrollToActive()
    {
        foreach (BallSkinScrollItem item in mItems)
        {
            if (item.Uid == Profile.GetInstance().data.CurrentBallSkin)
            {
                BallSkinScrollItem selected = SelectOnlyItem(item, false);
                LeanTween.delayedCall(0.1f, () =>
                {
                    Canvas.ForceUpdateCanvases();
                    Vector2 pos = ContentPanel.anchoredPosition;
                    pos.x = ScrollRect.transform.InverseTransformPoint(ContentPanel.transform.position).x - ScrollRect.transform.InverseTransformPoint(selected.gameObject.transform.position).x;
                    ContentPanel.anchoredPosition =  pos;
                });
                break;
            }
        }
    }

    /// <summary>
    /// Selects one item and deselects the rest; the chosen skin is saved and applied to the ball
    /// right away. If _item is not in the list, every item is deselected and null is returned.
    /// </summary>
    public BallSkinScrollItem SelectOnlyItem(BallSkinScrollItem _item, bool _sound = false)
    {
        BallSkinScrollItem ret = null;
        foreach (BallSkinScrollItem item in mItems)
        {
            if (item == _item)
            {
                item.SetSelected();
                Profile.GetInstance().data.CurrentBallSkin = item.Uid;
                LevelController.ball.GetComponent<BallController>().ApplySkin(item.Uid);
                ret = item;
            } else
            {
                item.SetDeselected();
            }
        }

        if (_sound && Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(LevelController.SoundButtonClick);
        }
        return ret;
    }

    public void CloseButtonClicked()
    {
        // Skips closing if Init has not yet set LevelController.
        if (gameObject != null && LevelController != null && LevelController.levelUiController!=null)
        {
            LeanTween.moveY(gameObject.transform as RectTransform, -700, 0.25f).setEaseOutSine().setOnComplete(() =>
            {
                gameObject.SetActive(false);
            });
            LevelController.levelUiController.MainMenu.PrepareForSkinScrollOff();
            // Play resumes only when the main menu is not showing.
            if (!LevelController.levelUiController.MainMenu.gameObject.activeInHierarchy)
            {
                LevelController.SetStarted(true);
                LevelController.levelUiController.UpdateRewardIcon();
            }
        }
    }

    /// <summary>
    /// Jumps to y -700 at once, then eases to -150 over 0.25 s; CloseButtonClicked moves it back to
    /// -700 and deactivates it.
    /// </summary>
    private void Appearance()
    {
        gameObject.SetActive(true);
        LeanTween.moveY(gameObject.transform as RectTransform, -700, 0.0f).setOnCompleteOnStart(true);
        LeanTween.moveY(gameObject.transform as RectTransform, -150, 0.25f).setEaseOutSine();
    }
}
