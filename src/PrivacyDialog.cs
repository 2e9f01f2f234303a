/*
 * Shows the privacy prompt with a scale-in animation and handles its buttons. Accepting records
 * the choice in the profile, hides the dialog and reports an analytics event. The terms button
 * reports an event and opens the terms page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PrivacyDialog : MonoBehaviour
{
	public Button AcceptButton;
	public Button CloseButton;
	public Button TermsButton;

	private LevelController mLevelController;


	void Start()
	{
	}

	void Update()
	{
	}

	/// <summary>
	/// Listeners are added only on the first call, so repeated Init calls neither duplicate
	/// handlers nor replace the first controller. Every call replays the appearance.
	/// </summary>
	public void Init(LevelController _levelController)
	{
		if (mLevelController == null)
		{
			mLevelController = _levelController;
			AcceptButton.onClick.AddListener(() => { AcceptButtonClicked(); });
			TermsButton.onClick.AddListener(() => { TermsButtonClicked(); });
		} 
		Appearance();
	}

	public void AcceptButtonClicked()
	{
		if (Profile.GetInstance().data.Sound)
		{
			LeanAudio.play(mLevelController.SoundButtonClick);
		}

		Profile.GetInstance().data.PolicyAccepted = true;
		gameObject.SetActive(false);

		Dictionary<string, object> eventParameters = new Dictionary<string, object>();
		AppMetrica.Instance.ReportEvent("Privacy accepted", eventParameters);
	}

	public void CloseButtonClicked()
	{
		if (Profile.GetInstance().data.Sound)
		{
			LeanAudio.play(mLevelController.SoundButtonClick);
		}
	}

	public void TermsButtonClicked()
	{
		if (Profile.GetInstance().data.Sound)
		{
			LeanAudio.play(mLevelController.SoundButtonClick);
		}

		Dictionary<string, object> eventParameters = new Dictionary<string, object>();
		AppMetrica.Instance.ReportEvent("Terms clicked", eventParameters);
		Application.OpenURL("https://studio.example/terms-of-service/");
	}

	private void Appearance()
	{
		gameObject.SetActive(true);
		// The zero-length tween with complete-on-start snaps the scale to zero before the 0.25 s
		// grow to full size.
		LeanTween.scale(gameObject, new Vector3(0, 0, 0), 0.0f).setOnCompleteOnStart(true);
		LeanTween.scale(gameObject, new Vector3(1, 1, 1), 0.25f).setEaseOutSine();
	}
}
