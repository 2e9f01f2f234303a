/*
 * Runs the splash screen while it loads the level scene in the background. Start sets up the three
 * content managers and begins loading "LevelScene" with activation held back. Unity stops
 * reporting progress at 0.9 while activation is held, so Update waits for that value and starts
 * the transition once. The logo fades in and grows, then ActivateScene fades out the background
 * and lets the loaded scene take over.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SplashSceneController : MonoBehaviour 
{
	public Image ourLogo;
	public Image bg;
		
	AsyncOperation mAsync;
	bool mTranstionStarted;
	
	void Awake () 
	{
		// Asks the engine for 60 frames per second.
		Application.targetFrameRate = 60;
	}
	
	// Use this for initialization
	void Start () 
	{		
		// A zero-length tween sets the logo to 80% scale at once, so the transition grows it from
		// there.
		LeanTween.scale(ourLogo.rectTransform, new Vector3(0.8f, 0.8f, 0.8f), 0f).setOnCompleteOnStart(true);

		mTranstionStarted = false;
		
		// The managers are set up before loading starts.
		LoadResources();

		mAsync = SceneManager.LoadSceneAsync("LevelScene", LoadSceneMode.Single);
		//allow async to resolve only when speccial level loaded
		mAsync.allowSceneActivation = false;
    }

	void LoadResources()
	{
		LevelsManager.GetInstance().InitializeManager();		
		ColorSchemesManager.GetInstance().InitializeManager();
		BallSkinsManager.GetInstance().InitializeManager();        
	}
	
	void StartTransition()
	{
		Debug.Log("StartTransition");
		
		LeanTween.alpha(ourLogo.rectTransform, 1, 0.7f).setEaseOutSine();
		LeanTween.scale(ourLogo.rectTransform, new Vector3(0.9f, 0.9f, 0.9f), 1.5f).setEaseInSine().setOnComplete(() => {
			ActivateScene();
		});
	}
	
	void AllLoaded()
	{
	}
	
	void NextScene()
	{
	}
		
	IEnumerator load()
	{	
		Debug.LogWarning("ASYNC LOAD STARTED - DO NOT EXIT PLAY MODE UNTIL SCENE LOADS... UNITY WILL CRASH" );
		
		mAsync = SceneManager.LoadSceneAsync("LevelScene", LoadSceneMode.Single);
		
		//allow async to resolve only when speccial level loaded
		mAsync.allowSceneActivation = false;
		
		yield return mAsync;
	}
	
	public void ActivateScene()
	{
		Debug.Log("Activate scene");
		
		LeanTween.alpha(bg.rectTransform, 0, 0.75f).setEaseOutSine().setOnComplete(() => {
			// Switching scenes only after the background has faded out keeps the fade from being
			// cut short.
			mAsync.allowSceneActivation = true;
		});		
	}
		
	void Update ()
	{
		// The flag makes the transition start only once, even though progress stays at 0.9 on
		// every frame until activation.
		if (mAsync != null && mAsync.progress == 0.9f && !mTranstionStarted) 
		{
			mTranstionStarted = true;
			StartTransition();
		}
	}
}
