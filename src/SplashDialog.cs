/*
 * A full-screen overlay with two title texts that fades in and out using LeanTween. Init stores
 * the LevelController once and sets the first title. FadeInOut fades the texts in right away and
 * starts FadeOut after half a second. FadeOut fades the background image from opaque to clear and
 * then deactivates the object through HideMe. FadeIn starts the image and both texts fully clear
 * and brings them to opaque together.
 */
using UnityEngine.UI;
using UnityEngine;

public class SplashDialog : MonoBehaviour
{
    public Text SplashTitle;
    public Text SplashTitle2;

    LevelController mLevelController;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Init(LevelController _levelController, string _title)
    {
        if (mLevelController == null)
        {
            this.mLevelController = _levelController;
        }

        SplashTitle.text = _title;
    }

    public void FadeInOut()
    {
        // Both calls are timed from now, so the fade-out starts half a second later, when the text
        // fade-in ends.
        LeanTween.delayedCall(0f, () => { FadeInText(); });
        LeanTween.delayedCall(0.5f, () => { FadeOut(); });
    }

    public void FadeInText()
    {
        // A zero-length tween sets the alpha to 0 at once, so the fade always starts from clear
        // text.
        LeanTween.alphaText(SplashTitle.rectTransform, 0f, 0f).setOnCompleteOnStart(true);
        // When the title finishes fading in, FadeOut is also called from here.
        LeanTween.alphaText(SplashTitle.rectTransform, 1f, 0.5f).setEaseOutSine().setOnComplete(() => { FadeOut(); });

        LeanTween.alphaText(SplashTitle2.rectTransform, 0f, 0f).setOnCompleteOnStart(true);
        LeanTween.alphaText(SplashTitle2.rectTransform, 1f, 0.5f).setEaseOutSine();
    }

    public void FadeIn()
    {
        Image image = transform.GetComponent<Image>();
        Color myColor = image.color;
        // The image starts fully clear, so the half-second tween to 1 below always runs over the
        // full range.
        myColor.a = 0;

        image.color = myColor;

        LeanTween.alphaText(SplashTitle.rectTransform, 0f, 0f).setOnCompleteOnStart(true);
        LeanTween.alphaText(SplashTitle2.rectTransform, 0f, 0f).setOnCompleteOnStart(true);

        LeanTween.alpha(image.rectTransform, 1f, 0.5f).setEaseOutSine();
        LeanTween.alphaText(SplashTitle.rectTransform, 1f, 0.5f).setEaseOutSine();
        LeanTween.alphaText(SplashTitle2.rectTransform, 1f, 0.5f).setEaseOutSine();
    }

    public void FadeOut()
    {
        Image image = transform.GetComponent<Image>();
        Color myColor = image.color;
        // The image is set to opaque first so the fade-out always starts from full alpha.
        myColor.a = 1;

        image.color = myColor;

        // Waits 0.1 s, fades over 0.5 s, then deactivates the object.
        LeanTween.alpha(image.rectTransform, 0f, 0.5f).setDelay(0.1f).setOnComplete(HideMe);
    }

    public void HideMe()
    {
        gameObject.SetActive(false);
    }

    public void DestroyMe()
    {
        Destroy(gameObject);
    }
}
