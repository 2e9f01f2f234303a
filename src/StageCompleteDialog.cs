/*
 * Shows the end-of-stage panel, where the crystals earned in the stage fly one at a time into a
 * progress slider. The slider runs from the price of the last entry in the previous skins list to
 * the prices of the next one or two skins. Init wires the Next button once and calls Appearance,
 * which resets the tweens, fills the three ball markers and places each one by moving the slider
 * and reading the knob's position. After 0.5 s, CrystalTick launches the crystals; each landing
 * goes through CrystalAfterTick into UpdateCrystalsSlider. Reaching the next skin's price runs
 * PlayBallEffect, BallEffectReplace and BallEffectReplace2, which reveal the new skin with
 * particles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StageCompleteDialog : MonoBehaviour {

    public Text Title;
    public Button NextButton;
    public Image Bg;
    public Text CrystalsLabel;
    public Image Ball1;
    public Image Ball2;
    public Image Ball3;
    public Text Price1;
    public Text Price2;
    public Text Price3;
    public Image Point1;
    public Image Point2;
    public Image Point3;
    public Text LevelCrystals;
    public GameObject CrystalRef;
    /// <summary>
    /// World position of Ball2, captured only on the first Init.
    /// </summary>
    private Vector3 mBall2InitPos;
    public GameObject ProgressGroup;
    public Slider ProgressSlider;
    public Image Knob;
    public GameObject NewBallParticles;
    public GameObject NewBallParticles2;
    public Button TargetButton;

    /// <summary>
    /// Count last shown on the slider. CrystalTick increments it as each crystal is launched, and
    /// UpdateCrystalsSlider overwrites it with the landed count.
    /// </summary>
    private int mCurrentCrystals;
    /// <summary>
    /// Crystals that have finished their flight, starting from the count held before this stage.
    /// </summary>
    private int mLandedCrystals;
    private float mBall1Val;
    /// <summary>
    /// Threshold for the unlock effect: the first next skin's price, or the starting count plus
    /// 1000 when there is no next skin.
    /// </summary>
    private float mBall2Val;
    /// <summary>
    /// Keeps PlayBallEffect to one run per Appearance.
    /// </summary>
    private bool mWasBallEffect;
    /// <summary>
    /// First entry of GetNextBallSkin. It is not cleared, so it keeps its earlier value when a
    /// later Appearance finds no next skin.
    /// </summary>
    private BallSkinDefinition mNextBallSkinDef;
    /// <summary>
    /// Crystals from this stage still to be launched.
    /// </summary>
    private int mLevelCrystalsCounter;

    LevelController mLevelController;

    void Start()
    {
    }

    void Update()
    {

    }

    public void Init(LevelController _levelController)
    {
        // The null check makes the listener registration and the Ball2 capture happen once, so
        // repeated Init calls don't stack click handlers.
        if (mLevelController == null)
        {
            mLevelController = _levelController;
            NextButton.onClick.AddListener(() =>
            {
                NextButtonClicked();
            });

            mBall2InitPos = Ball2.rectTransform.position;
        }

        Title.text = "Stage " + Profile.GetInstance().data.CurrentLevel;

        mWasBallEffect = false;

        NewBallParticles.SetActive(false);

        Appearance();
    }

    public void NextButtonClicked()
    {
        // The controller is notified first; the dialog then fades over 0.5 s and is deactivated,
        // along with the second particle system, when the fade ends.
        mLevelController.NextStageClicked();
        LeanTween.alpha(gameObject, 0.0f, 0.5f).setEaseOutSine().setOnComplete(() =>
        {
            gameObject.SetActive(false);
            NewBallParticles2.SetActive(false);
        });
    }

    public void Appearance()
    {
        // Zero-duration tweens with setOnCompleteOnStart apply at once, restoring the alpha that
        // HideLevelCrystals and NextButtonClicked faded out.
        LeanTween.alphaText(LevelCrystals.rectTransform, 1.0f, 0.0f).setOnCompleteOnStart(true);
        LeanTween.alpha(LevelCrystals.rectTransform, 1.0f, 0.0f).setOnCompleteOnStart(true);

        LeanTween.alpha(gameObject, 1.0f, 0.0f).setOnCompleteOnStart(true);
        gameObject.SetActive(true);

        // Title and button start at 1% scale and grow to full size over 0.25 s, with the button
        // 0.1 s behind.
        Title.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        NextButton.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);

        LeanTween.alpha(Bg.rectTransform, 0.0f, 0.0f);

        LeanTween.alpha(ProgressGroup.transform as RectTransform, 0.0f, 0.0f).setOnCompleteOnStart(true);

        LeanTween.alpha(Bg.rectTransform, 0.6f, 0.1f).setEaseOutSine();


        LeanTween.scale(Title.rectTransform, new Vector3(1.0f, 1.0f, 1.0f), 0.25f).setEaseOutSine();
        LeanTween.scale(NextButton.transform as RectTransform, new Vector3(1.0f, 1.0f, 1.0f), 0.25f).setEaseOutSine().setDelay(0.1f);

        LeanTween.alpha(ProgressGroup.transform as RectTransform, 1.0f, 0.25f).setEaseOutSine().setDelay(0.05f);

        // Ball2 starts at half scale; PlayBallEffect grows it from this size.
        LeanTween.scale(Ball2.rectTransform, new Vector3(0.5f, 0.5f, 0.5f), 0.0f).setOnCompleteOnStart(true);

        mLevelCrystalsCounter = mLevelController.GetCrystalsInStage();
        // The profile total already includes this stage's crystals, so they are subtracted to get
        // the starting count, which is clamped at zero. Example: 350 in the profile and 50 in the
        // stage start the bar at 300.
        int currentCrystals = Profile.GetInstance().data.Crystals - mLevelController.GetCrystalsInStage();
        if (currentCrystals < 0) currentCrystals = 0;

        List<BallSkinDefinition> nextBalls = BallSkinsManager.GetInstance().GetNextBallSkin(currentCrystals);
        List<BallSkinDefinition> prevBalls = BallSkinsManager.GetInstance().GetPrevBallSkin(currentCrystals);

        mCurrentCrystals = currentCrystals;
        mLandedCrystals = currentCrystals;

        // Defaults used when no skins exist: the bar runs from 0 to the starting count plus 1000.
        float barStart = 0.0f;
        float barEnd = currentCrystals + 1000;

        float min = barStart;
        float max = barEnd;
        float ball3Value = barEnd;

        LevelCrystals.text = "+" + mLevelCrystalsCounter;

        // Ball1 shows the real sprite of the last previous skin with its price label hidden, and
        // its price becomes the bar start.
        if (prevBalls.Count > 0)
        {
            barStart = prevBalls[prevBalls.Count - 1].Price;
            BallSkinDefinition ballSkin = prevBalls[prevBalls.Count - 1];
            Sprite ballSprite = ballSkin.GetSprite();
            if (ballSprite != null)
            {
                Ball1.gameObject.SetActive(true);
                Ball1.GetComponent<Image>().sprite = ballSprite;
                Price1.text = ballSkin.Price.ToString();
                Price1.gameObject.SetActive(false);
                Point1.gameObject.SetActive(true);
            }
            else
            {
         
                Ball1.gameObject.SetActive(false);
                Price1.gameObject.SetActive(false);
                Point1.gameObject.SetActive(false);
            }
        }
        else
        {          
            Ball1.gameObject.SetActive(false);
            Price1.gameObject.SetActive(false);
            Point1.gameObject.SetActive(false);
        }     

        // The first upcoming skin is drawn with the hidden sprite plus its price, and that price
        // becomes the unlock threshold.
        if (nextBalls.Count > 0)
        {
            barEnd = nextBalls[0].Price;
            BallSkinDefinition nextBallSkin = nextBalls[0];
            mNextBallSkinDef = nextBallSkin;

            max = nextBallSkin.Price;

            Sprite ballSprite = BallSkinsManager.GetInstance().GetHiddenBallSprite();
            if (ballSprite != null)
            {
                Ball2.gameObject.SetActive(true);
                Ball2.GetComponent<Image>().sprite = ballSprite;
                Price2.text = nextBallSkin.Price.ToString();
                Price2.gameObject.SetActive(true);
                Point2.gameObject.SetActive(true);
            }
            else
            {
                Ball2.gameObject.SetActive(false);
                Price2.gameObject.SetActive(false);
                Point2.gameObject.SetActive(false);
            }
        }
        else
        {
            Ball2.gameObject.SetActive(false);
            Price2.gameObject.SetActive(false);
            Point2.gameObject.SetActive(false);
        }

        // A second upcoming skin moves the far end of the bar to its price, so the first upcoming
        // skin sits inside the range.
        if (nextBalls.Count > 1)
        {
            barEnd = nextBalls[1].Price;
            BallSkinDefinition nextBallSkin = nextBalls[1];

            Sprite ballSprite = BallSkinsManager.GetInstance().GetHiddenBallSprite();
            if (ballSprite != null)
            {
                Ball3.gameObject.SetActive(true);
                Ball3.GetComponent<Image>().sprite = ballSprite;
                Price3.text = nextBallSkin.Price.ToString();
                Price3.gameObject.SetActive(true);
                Point3.gameObject.SetActive(true);
            }
            else
            {
                Ball2.gameObject.SetActive(false);
                Price3.gameObject.SetActive(false);
                Point3.gameObject.SetActive(false);
            }
        }
        else
        {
            Ball3.gameObject.SetActive(false);
            Price3.gameObject.SetActive(false);
            Point3.gameObject.SetActive(false);
        }


        // min keeps the bar start for placing Ball1; ball3Value keeps the far end before the clamp
        // below.
        min = barStart;
        ball3Value = barEnd;

        // If the profile already holds more crystals than the far end, the bar is stretched so the
        // final count still fits.
        if (barEnd < Profile.GetInstance().data.Crystals)
        {
            barEnd = Profile.GetInstance().data.Crystals;
        }

        // Pads 15% of the range on each side so the end markers are not clipped. Example:
        // barStart = 100 and barEnd = 500 give a width of 400, so the slider spans 40 to 560.
        float sliderWidth =  barEnd - barStart;

        ProgressSlider.minValue = barStart - 0.15f * sliderWidth;
        ProgressSlider.maxValue = barEnd + 0.15f * sliderWidth;
        ProgressSlider.value = mCurrentCrystals;

        mBall2Val = max;

        // Placement works by setting the slider value and reading the knob's world x. Ball1 lands
        // where min sits on the bar, and its y and z are kept for Ball2.
        ProgressSlider.value = min;

        Vector3 pos = Ball1.rectTransform.position;
        pos.x = Knob.rectTransform.position.x;
        float y = pos.y;
        float z = pos.z;
        Ball1.rectTransform.position = pos;

        pos = Price1.rectTransform.position;
        // Price labels sit slightly to the right of their ball.
        pos.x = Knob.rectTransform.position.x + 0.005f;
        Price1.rectTransform.position = pos;

        Point1.transform.position = Knob.rectTransform.position;

        // Ball2 is placed at the centre of the padded range, not at its price value.
        ProgressSlider.normalizedValue = 0.5f;

        pos.x = Knob.rectTransform.position.x;
        pos.y = y;
        pos.z = z;
        Ball2.rectTransform.position = pos;

        pos = Price2.rectTransform.position;
        pos.x = Knob.rectTransform.position.x + 0.005f;
        Price2.rectTransform.position = pos;
        Point2.transform.position = Knob.rectTransform.position;

        // Point2 starts white and Price2 is hidden at once; PlayBallEffect later recolours the
        // point.
        Point2.color = Color.white;

        LeanTween.alphaText(Price2.rectTransform, 0.0f, 0.0f).setOnCompleteOnStart(true);
        LeanTween.alpha(Price2.rectTransform, 0.0f, 0.0f).setOnCompleteOnStart(true);

        // The slider is left at ball3Value here only for placement; UpdateCrystalsSlider resets it
        // to the real count straight after.
        ProgressSlider.value = ball3Value;

        pos = Ball3.rectTransform.position;
        pos.x = Knob.rectTransform.position.x;
        Ball3.rectTransform.position = pos;

        pos = Price3.rectTransform.position;
        pos.x = Knob.rectTransform.position.x + 0.005f;
        Price3.rectTransform.position = pos;
        Point3.transform.position = Knob.rectTransform.position;

        Point3.color = Color.white;

        // Puts the slider back at the starting count. This can trigger the unlock effect right
        // away if the start already reaches mBall2Val.
        UpdateCrystalsSlider(mCurrentCrystals);

        LeanTween.delayedCall(0.5f, () =>
        {
            CrystalTick();
        });


    }

    public void CrystalTick()
    {
        // Each call launches one crystal and schedules the next 0.1 s later; the last launch
        // schedules HideLevelCrystals instead. Nothing happens once the counter is zero.
        if (mLevelCrystalsCounter > 0)
        {
            mLevelCrystalsCounter--;
            mCurrentCrystals++;
            LevelCrystals.text = "+ " + mLevelCrystalsCounter;

            // The copy is parented to the knob. Its start point is the template's world position,
            // taken into screen space with a null camera as for an overlay canvas, then into
            // knob-local space. It flies to the knob's origin, so it follows the knob as it moves.
            GameObject crystalImg = GameObject.Instantiate(CrystalRef);
            crystalImg.transform.SetParent(Knob.transform, false);

            // convert pos
            Vector3 srcPos = CrystalRef.transform.position;
            Vector2 localPos;
            Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(null, srcPos);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Knob.transform as RectTransform, screenPos, null, out localPos);
            crystalImg.transform.localPosition = localPos;


            // The label and slider advance from the landed count when each 0.8 s flight ends, so
            // they lag the launches.
            LeanTween.move(crystalImg.transform as RectTransform, new Vector3(0.0f, 0.0f, 0.0f), 0.8f).setEaseInOutQuad().setOnComplete(() =>
            {
                CrystalAfterTick();
                GameObject.Destroy(crystalImg);
            });

            if (mLevelCrystalsCounter > 0)
            {
                LeanTween.delayedCall(0.1f, () =>
                {
                    CrystalTick();
                });
            }
            else
            {
                LeanTween.delayedCall(0.1f, () =>
                {
                    HideLevelCrystals();
                });
            }
        }
    }

    private void HideLevelCrystals()
    {
        LeanTween.alphaText(LevelCrystals.rectTransform, 0.0f, 0.25f).setEaseOutSine();
        LeanTween.alpha( LevelCrystals.rectTransform, 0.0f, 0.25f).setEaseOutSine();
    }

    private void CrystalAfterTick()
    {
        mLandedCrystals++;
        UpdateCrystalsSlider(mLandedCrystals);
    }

    /// <summary>
    /// Sets the label and slider to the given count and fires the unlock effect the first time the
    /// count reaches mBall2Val. Example: with a threshold of 500, the landing that makes 500
    /// triggers it.
    /// </summary>
    public void UpdateCrystalsSlider(int _val)
    {
        mCurrentCrystals = _val;

        float val = Mathf.Round(mCurrentCrystals);
        CrystalsLabel.text = val.ToString();

        ProgressSlider.value = mCurrentCrystals;

        if (mCurrentCrystals >= mBall2Val  && !mWasBallEffect)
        {
            mWasBallEffect = true;
            PlayBallEffect();
        }
    }

    public void PlayBallEffect()
    {
        // The slider is moved to its centre only to read the knob position there, then restored.
        // Ball2's target is 200 units above that point.
        float oldSliderPos = ProgressSlider.value;

        ProgressSlider.normalizedValue = 0.5f;
        Vector3 ballPos = Knob.rectTransform.position;

        ProgressSlider.value = oldSliderPos;

        ballPos.y += 200.0f;

        Vector3 initScale = Ball2.rectTransform.localScale;

        // Ball2 rises for 1 s while growing to 1.4 times its scale, then BallEffectReplace runs.
        LeanTween.move(Ball2.rectTransform, ballPos, 1.0f).setEaseInOutQuad().setOnComplete(
            () => {
                BallEffectReplace();
            });

        LeanTween.scale(Ball2.rectTransform, initScale * 1.4f, 1.0f).setEaseOutSine();

       // Point2 takes Point1's colour to show it has been reached, and Price2 fades out.
       Point2.color = Point1.color;

       LeanTween.alphaText(Price2.rectTransform, 0.0f, 0.2f).setEaseOutSine();
       LeanTween.alpha(Price2.rectTransform, 0.0f, 0.2f).setEaseOutSine();
        
        // Only when the profile's TestEnableApplyNewBall flag is set is the new skin stored and
        // applied to the level's ball.
        if(Profile.GetInstance().TestEnableApplyNewBall)
        {
            Profile.GetInstance().data.CurrentBallSkin = mNextBallSkinDef.Id;
            mLevelController.ball.GetComponent<BallController>().ApplySkin( mNextBallSkinDef.Id);
        }
        
    }

    public void BallEffectReplace()
    {
        // Stops if the dialog was closed during the 1 s rise, so no particles play on a hidden
        // panel.
        if (!gameObject.activeInHierarchy) return;

        // UpdateParticlesPosition then overwrites the position and scale of both particle systems.
        NewBallParticles.transform.position = Ball2.transform.position;
        UpdateParticlesPosition();
        NewBallParticles.SetActive(true);
        NewBallParticles.GetComponent<ParticleSystem>().Play();

        // After 0.2 s the ball shrinks to zero over 0.1 s. The sprite is swapped while it is
        // invisible, and the ball grows to twice the scale read before the shrink.
        Vector3 srcScale = Ball2.rectTransform.localScale;

        LeanTween.scale(Ball2.rectTransform, new Vector3(0.0f, 0.0f, 0.0f), 0.1f).setEaseOutSine().setOnComplete( 
            ()=>
        {
            BallEffectReplace2();
            LeanTween.scale(Ball2.rectTransform, srcScale * 2.0f, 0.15f).setEaseOutSine().setOnComplete(
                () =>
                {
                });
        }).setDelay(0.2f);


        NewBallParticles2.transform.position = Ball2.transform.position;
        UpdateParticlesPosition();
        NewBallParticles2.SetActive(true);
        NewBallParticles2.GetComponent<ParticleSystem>().Play();

        mLevelController.levelUiController.UpdateNewSkinImage(false);
    }

    /// <summary>
    /// Moves Ball2 to TargetButton, converted into the local space of Ball2's parent, while
    /// shrinking it to zero. Both tweens wait 1 s and last 0.5 s, and the new skin image is updated
    /// when the move ends.
    /// </summary>
    public void BallEffectReplace3()
    {
        Vector3 pos = TargetButton.transform.position;
        Vector2 localPos;
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(null, pos);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(Ball2.transform.parent as RectTransform, screenPos, null, out localPos);

        LeanTween.move(Ball2.rectTransform, localPos, 0.5f).setEaseInOutQuad().setDelay(1.0f).setOnComplete(
               () =>
               {
                   mLevelController.levelUiController.UpdateNewSkinImage(false);
               });

        LeanTween.scale(Ball2.rectTransform, new Vector3(0.0f, 0.0f, 0.0f), 0.5f).setEaseInOutQuad().setDelay(1.0f);
    }

    public void BallEffectReplace2()
    {
        // Does nothing when no next skin was recorded; otherwise shows that skin's real sprite in
        // place of the hidden one.
        if (mNextBallSkinDef != null)
        {
            Sprite skin = mNextBallSkinDef.GetSprite();
            Ball2.sprite = skin;
        }
    }

    /// <summary>
    /// Returns an anchored position in `to` matching `from`'s screen point. The pivot-derived
    /// offsets are width times pivot plus xMin; since RectTransform.rect is measured from the
    /// pivot, a 100-wide rect with pivot 0.5 has xMin −50, giving an offset of 0.
    /// </summary>
    private Vector2 SwitchToRectTransform(RectTransform from, RectTransform to)
    {
        Vector2 localPos;
        Vector2 fromPivotDerivedOffset = new Vector2(from.rect.width * from.pivot.x + from.rect.xMin, from.rect.height * from.pivot.y + from.rect.yMin);
        Vector2 screenP = RectTransformUtility.WorldToScreenPoint(null, from.position);
        screenP += fromPivotDerivedOffset;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenP, null, out localPos);
        Vector2 pivotDerivedOffset = new Vector2(to.rect.width * to.pivot.x + to.rect.xMin, to.rect.height * to.pivot.y + to.rect.yMin);
        return to.anchoredPosition + localPos - pivotDerivedOffset;
    }

    /// <summary>
    /// Ball2's world position is used as a screen point with a null camera and projected onto
    /// Ball2's plane. Both particle systems are moved there and set to one-tenth scale.
    /// </summary>
    private void UpdateParticlesPosition()
    {

        Vector3 pos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(Ball2.rectTransform, Ball2.transform.position, null, out pos);
        NewBallParticles.transform.position = pos;
        NewBallParticles.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

        RectTransformUtility.ScreenPointToWorldPointInRectangle(Ball2.rectTransform, Ball2.transform.position, null, out pos);
        NewBallParticles2.transform.position = pos;
        NewBallParticles2.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
    }
}
