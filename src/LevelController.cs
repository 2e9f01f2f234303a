/*
 * Runs one stage of a ball-rolling game. It builds the stage's platforms from the profile's stage
 * definition and shows them one at a time. While the player drags, it tilts the current platform
 * around the ball, and it keeps the camera, ball light and fog plane on the ball. Its public
 * trigger methods (level started, level finished, shadow, bonus, bottom collision) advance
 * mLevelInStage, report analytics and open win or fail dialogs through the UI controller. All
 * methods share the platform list, the current platform index and the mWin, mLose and mStarted
 * flags, which gate input and camera work in Update. Start sets up ads, UI and the first stage;
 * RestartStage, ContinueStage and NextStageClicked then reuse or rebuild the platforms.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine.Purchasing;
using Security;
using UnityEngine.Purchasing.Security;
using Stores;
using System;
using System.IO;
using UnityEngine.UI;


/// <summary>
/// Expects ball, levelUiController, RaycastCamera, the lights, particle objects and audio sources
/// to be assigned in the scene, and an AdvManager component on the same GameObject, which Start
/// fetches.
/// </summary>
public class LevelController : MonoBehaviour
{
    public GameObject ball = null;
    public LevelUIController levelUiController = null;
    /// <summary>
    /// Placed on the current platform's start trigger when a platform is shown and on the ball
    /// while it is on a platform; bursts of 30 particles are emitted 0.1 s after it is
    /// repositioned.
    /// </summary>
    public GameObject fireflyParticles;

    /// <summary>
    /// Holds one platform object per entry of the stage definition, in play order. Each sits under
    /// its own parent GameObject, and that parent is what gets moved, scaled and rotated.
    /// PrepareStage rebuilds the list.
    /// </summary>
    List<GameObject> mPlatforms = null;

    /// <summary>
    /// UpdateFogPlane keeps this 5 units below the current platform's finish trigger and turned
    /// like the platform, every frame.
    /// </summary>
    public GameObject BottomPlane;
    /// <summary>
    /// Follows the ball's position each frame; PrepareStage sets its colour from the colour scheme.
    /// </summary>
    public GameObject BallLight;
    public GameObject MainLight;
    public GameObject FinalHoleParticles;
    public GameObject SnailParticles;
    

    /// <summary>
    /// Sound effects play through LeanAudio only when the profile's Sound flag is on.
    /// </summary>
    public  AudioClip SoundBallFalling;
    public  AudioClip SoundBallOnPlatform;
    public  AudioClip SoundHoleCompleted;
    public  AudioClip SoundCrystal;
    public  AudioClip SoundStageCompleted;
    public  AudioClip SoundButtonClick;
    public  AudioClip SoundContinue;
    public  AudioClip SoundNewBall2;
    /// <summary>
    /// Menu and level music are crossfaded over 1 s by MenuShowed and MenuHided.
    /// </summary>
    public  AudioSource MusicMenuBg;
    public  AudioSource MusicLevelBg;
    /// <summary>
    /// Number, 1 to 3, of the level track now loaded; PlayRandomMusic never picks this same number
    /// for the next track.
    /// </summary>
    public int mCurrentLevelMusic;
    /// <summary>
    /// True while the left mouse button is held for a drag that began with the ball on a platform.
    /// </summary>
    bool mClicked = false;

	/// <summary>
	/// Screen position from the previous drag frame; OnMouseMove turns the difference into tilt.
	/// </summary>
	Vector3 mPrevMousePosition = Vector3.zero;
	Vector3 mPrevMouseWorldPosition = Vector3.zero;

    /// <summary>
    /// mFailedInRow is reset when a platform is completed; mRestartsInRow is reset by
    /// NextStageClicked and counts toward the ad on every third restart.
    /// </summary>
    int mFailedInRow = 0;
    int mRestartsInRow = 0;

	/// <summary>
	/// Accumulated platform tilt in degrees, kept within -35..35 by RotateBy and reset to 0
	/// whenever a platform is shown, restarted or continued. RotateBy overwrites the sensitivity
	/// with 0.05 on every call.
	/// </summary>
	float
	mRotationSensitivity = 0.5f,
	mRotationX = 0,
	mRotationY = 0;

	/// <summary>
	/// The 45 degree pitch the camera snaps to when the first platform of a stage is shown.
	/// </summary>
	Quaternion mOriginalRotation;
    /// <summary>
    /// Index into mPlatforms of the platform in play. LevelFinishedTrigger increments it, so after
    /// the last platform is finished it equals mPlatforms.Count.
    /// </summary>
    int mLevelInStage = 0;

    /// <summary>
    /// World y for the current platform's parent: 0 for the first platform and 15 below the ball
    /// for later ones.
    /// </summary>
    float mCurrentWorldY = 0;

    /// <summary>
    /// Radius of the ball's SphereCollider, read in PreStartLevel; the ball spawns at twice this
    /// height. It stays 0 until PreStartLevel runs.
    /// </summary>
    float mSphereSize = 0;

    /// <summary>
    /// Set by LevelStartedTrigger and ContinueStage and cleared when a platform is finished or
    /// lost; drag input and the idle tutorial act only while it is true.
    /// </summary>
    bool mBallOnPlatform = false;

	Rect mViewportRect;

    /// <summary>
    /// Once either flag is set, the win and lose handlers, Update's gameplay part and FollowTheBall
    /// return early until a restart, continue or next stage clears them.
    /// </summary>
    bool mWin = false;
    bool mLose = false;

    /// <summary>
    /// Gameplay input in Update runs only while this is true; SetStarted changes it together with
    /// the ball's kinematic state.
    /// </summary>
    bool mStarted = false;

    /// <summary>
    /// Velocity saved by SetStarted(false) and given back to the ball by SetStarted(true).
    /// </summary>
    Vector3 mPrevVelocity = new Vector3(0, 0, 0);

    /// <summary>
    /// Seconds spent with the ball on a platform and no drag; at 10 the tutorial text appears.
    /// </summary>
    float mNoMoveTimer = 0;

    bool mTutorialOnScreen = false;

    int mCrystalsInStage = 0;

    public Camera RaycastCamera;

    Quaternion mTargetRotation;

    /// <summary>
    /// Ordered platform ids and angles for the current stage, as returned by the profile.
    /// </summary>
    StageDefinition mStageDefinition = null;

    float mDeltaTime = 0;

    float mFPS = 0;

    int mLowFpsCounter = 0;

    bool mSettingsAdjusted = false;

    /// <summary>
    /// Seconds the ball has been off a platform during play; after 10 the on-platform flag is
    /// forced back on.
    /// </summary>
    float mBallOutPlatformTimer = 0f;

    /// <summary>
    /// Offset from the ball used to place the main camera when a stage is reset, before
    /// FollowTheBall corrects it.
    /// </summary>
    public Vector3 mCameraFollowOffset = new Vector3(0f, 5f, -8f);

    Vector3 mZeroAngle = new Vector3(45f, 0f, 0f);

    /// <summary>
    /// Fetched from this GameObject in Start, so restart, next-stage and reporting calls need Start
    /// to have run first.
    /// </summary>
    public  AdvManager AdvManager { get; set; }

    /// <summary>
    /// Tears down the finished stage and builds the next one. It frees each platform's memory and
    /// destroys the platform and its parent, empties both lists, then fetches a new definition that
    /// PrepareStage turns into platforms. The ball, camera, tilt and flags are reset as in
    /// RestartStage, the first platform is shown, and the splash fades out 0.1 s later.
    /// </summary>
    public void PrepareNextStage()
    {
        Resources.UnloadUnusedAssets();
        foreach (GameObject pl in mPlatforms)
        {
            pl.gameObject.GetComponent<PlatformController>().FreeMemory();
            Destroy(pl.gameObject.transform.parent.gameObject);
            Destroy(pl.gameObject);
            Destroy(pl);
        }
        // Both lists are emptied so no destroyed objects stay in mPlatforms and the old
        // definition's entries are gone before the new stage is built.
        mPlatforms.Clear();
        mStageDefinition.platforms.Clear();

        GenerateStage();

        // Reset before PrepareStage, which reads mPlatforms[mLevelInStage] to place the fireflies.
        mLevelInStage = 0;
        mCrystalsInStage = 0;
		PrepareStage();

        // Gravity is switched back on so the ball falls onto the new first platform.
        ball.GetComponent<BallController>().ResetForNextStage();
        ball.GetComponent<Rigidbody>().useGravity = true;
        // The transform and the Rigidbody positions are both set so the physics body also starts
        // at the spawn point.
        ball.transform.position = new Vector3(0, mSphereSize * 2, 0);
        ball.GetComponent<Rigidbody>().position = new Vector3(0, mSphereSize * 2, 0);

        Camera.main.transform.position = ball.transform.position + mCameraFollowOffset;

        mRotationX = 0f;
        mRotationY = 0f;

        mBallOnPlatform = false;
        mBallOutPlatformTimer = 0;

        mClicked = false;


        mWin = false;
        mLose = false;

        mLevelInStage = 0;
        mCurrentWorldY = 0;

        // The raycast camera copies the main camera only after the main camera has been placed on
        // the ball.
        FollowTheBall(true);
        RaycastCamera.transform.position = Camera.main.transform.position;
        RaycastCamera.transform.rotation = Camera.main.transform.rotation;

        ShowLevel(1, 1);

        // The splash faded in by NextStageClicked is faded out 0.1 s after the new stage is built.
        LeanTween.delayedCall(0.1f, PrepareNextStageStep2);

        Dictionary<string, object> evDict = new Dictionary<string, object>();
        // Reports the level as CurrentLevel + 1, together with the space-separated list of
        // platform ids.
        evDict["level"] = Profile.GetInstance().data.CurrentLevel + 1;
        evDict["platforms"] = GetPlatformsList();
        AppMetrica.Instance.ReportEvent("Start stage", evDict);

        AdvManager.ReportMetricaProfile(); //Profile Attributes
    }

    public void PrepareNextStageStep2()
    {
        levelUiController.SplashDialog.FadeOut();
    }

    

    /// <summary>
    /// Replaces mStageDefinition with the next or saved stage from the profile; PrepareStage builds
    /// platforms from whatever this leaves.
    /// </summary>
    public void GenerateStage()
    {
        mStageDefinition = Profile.GetInstance().GetNextOrSavedStage();
    }

    

    // Use this for initialization
    void Start()
    {
        // Level music starts at volume 0 only when music is on, so leaving the menu can fade it
        // in.
        if (Profile.GetInstance().data.Music)
        {
            PlayRandomMusic();
            MusicLevelBg.volume = 0;
        }
        // Fetched here, before InitSDK and before the reporting calls at the end of Start.
        AdvManager = GetComponent<AdvManager>();
        AdvManager.InitSDK();
        levelUiController.Init(this);
        Camera.main.depthTextureMode = DepthTextureMode.Depth;
        Application.targetFrameRate = 60;
        Camera.main.enabled = true;
        // The raycast camera never renders; it is only moved to match the main camera.
        RaycastCamera.enabled = false;
        mBallOnPlatform = false;
        mBallOutPlatformTimer = 0f;

        mClicked = false;
        mWin = false;
        mLose = false;
        mStarted = false;

        mPrevVelocity = new Vector3(0, 0,0);

        mFailedInRow = 0;
        mRestartsInRow = 0;

        mLevelInStage = 0;
        mCurrentWorldY = 0;

        mNoMoveTimer = 0;

        mTutorialOnScreen = false;

        // The ball is hidden and skinned here; PreStartLevel activates it again while building the
        // first stage.
        ball.SetActive(false);
        ball.GetComponent<BallController>().ApplySkin(Profile.GetInstance().data.CurrentBallSkin);
        PreStartLevel();
        // Freezes the ball as kinematic and disables the skins and pause buttons until play
        // starts.
        SetStarted(false);

        mPrevVelocity = Vector3.zero;
        // mSphereSize is known by now because PreStartLevel has read it.
        ball.transform.position = new Vector3(0, mSphereSize * 2, 0);
        ball.GetComponent<Rigidbody>().position = new Vector3(0, mSphereSize * 2, 0);

        levelUiController.ShowSplashDialog(this, string.Empty, true);
        levelUiController.SplashDialog.FadeInOut();

        levelUiController.ShowMenu(this);

        // The privacy dialog opens over the menu whenever the profile has not recorded acceptance.
        if (!Profile.GetInstance().data.PolicyAccepted)
        {
            levelUiController.ShowPrivacyDialog(this);
        }

        // With no track picked at start, the next PlayRandomMusic call avoids track 1; a picked
        // track is kept, so it is not picked again next.
        if (mCurrentLevelMusic == 0)
            mCurrentLevelMusic = 1;

        Dictionary<string, object> evDict = new Dictionary<string, object>();
        evDict["level"] = Profile.GetInstance().data.CurrentLevel + 1;
        evDict["platforms"] = GetPlatformsList();
        AppMetrica.Instance.ReportEvent("Start stage", evDict);
        AdvManager.ReportMetricaProfile();
    }

    

    /// <summary>
    /// Activates the ball, aligns both cameras and sets the ball's maximum spin for the current
    /// level. It then hands this controller to the BallController, builds the stage and shows its
    /// first platform. The collider radius is read after PrepareStage and before ShowLevel.
    /// </summary>
    public void PreStartLevel()
    {
        ball.SetActive(true);
        FollowTheBall(true);
        RaycastCamera.transform.position = Camera.main.transform.position;
        RaycastCamera.transform.rotation = Camera.main.transform.rotation;
        ball.GetComponent<Rigidbody>().maxAngularVelocity = GetAngularVelocityForLevel();
        ball.GetComponent<BallController>().Init(this);
        PrepareStage();

        mSphereSize = ball.GetComponent<SphereCollider>().radius;

        ShowLevel(1, 1);
    }

    public void StartStage()
    {
    }

    /// <summary>
    /// Gravity is -25 up to level 10 and grows 1/30 stronger per level after that, capped at -35.
    /// For example, CurrentLevel 40 gives -25 - 30/30 = -26, and the cap is reached at level 310.
    /// The division is in floats, so level 11 already gives about -25.03.
    /// </summary>
    public float GetGravityForLevel()
    {
        float res = -25f;
        if(Profile.GetInstance().data.CurrentLevel > 10)
        {
            res -= (Profile.GetInstance().data.CurrentLevel - 10) / 30f;
            if (res < -35)
                res = -35;
        }
        return res;
    }

    public void UpdateGravity()
    {
    }

    /// <summary>
    /// Maximum angular velocity is 15 up to level 10, plus 1/50 per level after that, capped at 17.
    /// For example, level 60 gives 15 + 50/50 = 16, and the cap is reached at level 110.
    /// </summary>
    public float GetAngularVelocityForLevel()
    {
        float res = 15f;
        if (Profile.GetInstance().data.CurrentLevel > 10)
        {
            res += (Profile.GetInstance().data.CurrentLevel - 10) / 50f;
            if (res > 17)
                res = 17;
        }
        return res;
    }

    /// <summary>
    /// Applies the level's gravity, may switch the colour scheme, and fetches the stage definition.
    /// It colours the background, lights and UI, then instantiates one inactive platform per
    /// definition entry. The definition needs at least one platform, since the current index is
    /// read right after the loop.
    /// </summary>
    public void PrepareStage()
	{
        Physics.gravity = new Vector3(0, GetGravityForLevel(), 0);

        // A new random scheme is picked once the level is more than 2 past the level where the
        // scheme last changed. With the last change at level 4, level 7 gives 3 > 2 and switches,
        // while level 6 does not.
        if (Profile.GetInstance().data.CurrentLevel - Profile.GetInstance().data.PreviosColorSchemeStage > 2)
        {
            Profile.GetInstance().data.CurrentColorScheme = ColorSchemesManager.GetInstance().GetRandomColorSchemeIndex(Profile.GetInstance().data.CurrentColorScheme);
            Profile.GetInstance().data.PreviosColorSchemeStage = Profile.GetInstance().data.CurrentLevel;
        }

        GenerateStage();

        ColorSchemeDefinition colorScheme = ColorSchemesManager.GetInstance().GetColorSceheme(Profile.GetInstance().data.CurrentColorScheme);

        CALRIRO.GradientBackground bg = Camera.main.GetComponent<CALRIRO.GradientBackground>();
        bg.InvertDirection = true;
        bg.Gradient = colorScheme.BgGradient;
        bg.SetDirty();

        BallLight.GetComponent<Light>().color = colorScheme.PointLight;
        MainLight.GetComponent<Light>().color = colorScheme.MainLight;
        levelUiController.UpdateTopColors(colorScheme.UIColor);

        if (mPlatforms != null)
            mPlatforms.Clear();
        // A new list is made on each call; the platforms of an earlier stage are not destroyed
        // here, which PrepareNextStage does before it rebuilds.
        mPlatforms = new List<GameObject>();
        for (int i = 0; i < mStageDefinition.platforms.Count; ++i)
        {
			// Each platform gets its own empty parent under this controller's parent. ShowLevel,
			// RotateBy and the grow-in tween act on that parent, so the prefab's own local
			// transform is left alone.
			GameObject go = new GameObject();
			go.transform.parent = transform.parent;
			go.name = "Platform parent " + i;

            LevelDefinition Ldef = LevelsManager.GetInstance().GetLevelDefinition(mStageDefinition.platforms[i].PlatformId);

			// The prefab path comes from the level definition for the entry's platform id.
			GameObject platform = Instantiate(Resources.Load(Ldef.GetFilePath()) ) as GameObject;
            platform.transform.parent = go.transform;
            platform.GetComponent<PlatformController>().PreparePlatform(mStageDefinition.platforms[i].PlatformAngle, Ldef.FileName, Ldef.Id, colorScheme);
            // The last platform gets both final-hole particle sets and every other platform gets
            // the per-platform set; all platforms get ball particles.
            if (i == mStageDefinition.platforms.Count - 1)
            {
                platform.GetComponent<PlatformController>().PrepareFinalParticles();
                platform.GetComponent<PlatformController>().PrepareFinalParticles2();
            }
            else
                platform.GetComponent<PlatformController>().PreparePlatformParticles();

            platform.GetComponent<PlatformController>().PrepareBallParticles();

            // Platforms stay inactive until ShowLevel activates the current one.
            platform.SetActive(false);
            mPlatforms.Add(platform);
        }

        fireflyParticles.transform.position = mPlatforms[mLevelInStage].GetComponent<PlatformController>().StartTrigger.transform.position;

        // The burst is delayed 0.1 s after the fireflies are moved.
        LeanTween.delayedCall(0.1f, () => { fireflyParticles.GetComponent<ParticleSystem>().Emit(30); });

    }

    /// <summary>
    /// Activates and places the platform at mLevelInStage and resets the ball's angular drag, its
    /// spikes and the snail UI. It also resets the tilt and camera target, updates the level
    /// counter and, on early levels, reports the platform shown.
    /// </summary>
    public void ShowLevel(int _level, int _difficulty)
    {
        ball.GetComponent<Rigidbody>().angularDrag = mAngDrag;
        ball.GetComponent<BallController>().HideSpikes();

        levelUiController.SnailCurrent.gameObject.SetActive(true);
        levelUiController.SnailParticles2.SetActive(false);


        Vector3 ballPos = ball.transform.position;
        // The first platform sits at world y 0. Each later one goes 15 units below the ball, right
        // under its x and z, so the ball falls onto it; a ball at y -12 gives a platform at y -27.
        if (mLevelInStage == 0)
        {
            mCurrentWorldY = 0;
        }
        else
        {
            mCurrentWorldY = ballPos.y - 15;
        }

        mPlatforms[mLevelInStage].SetActive(true);

        // The parent's tilt from dragging the previous platform is cleared before placing it.
        mPlatforms[mLevelInStage].transform.parent.localRotation = Quaternion.Euler(Vector3.zero);
        mPlatforms[mLevelInStage].transform.parent.position = new Vector3(ballPos.x, mCurrentWorldY, ballPos.z);

        mPlatforms[mLevelInStage].GetComponent<PlatformController>().PrepareBonuses();

		// Only the first platform snaps the camera to the 45 degree pitch; later platforms leave
		// the camera turned as it is.
		mOriginalRotation = Quaternion.Euler(45f, 0f, 0f); 
        mTargetRotation = mOriginalRotation;
        if (mLevelInStage == 0)
            Camera.main.transform.rotation = mOriginalRotation;
		mRotationX = 0f;
		mRotationY = 0f;

        LevelDefinition ld = LevelsManager.GetInstance().GetLevelDefinition(mPlatforms[mLevelInStage].GetComponent<PlatformController>().LevelId);

        // The description shown in the UI is the level id, difficulty and colour scheme index
        // joined by " - ".
        string platformDescription = ld.Id + " - " + ld.Difficulty + " - " + Profile.GetInstance().data.CurrentColorScheme;
        levelUiController.UpdateLevel(mLevelInStage, mPlatforms.Count, platformDescription, false);

        // Later platforms grow from 0.01 to full size over 1.5 s, so GetCurrentPlatformScale
        // returns values below 1 during that time.
        if (mLevelInStage > 0)
        {
            mPlatforms[mLevelInStage].transform.parent.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            LeanTween.scale(mPlatforms[mLevelInStage].transform.parent.gameObject, new Vector3(1f, 1f, 1f), 1.5f).setEaseOutSine();
        }

        // Platform analytics cover only CurrentLevel 0 to 4.
        if (Profile.GetInstance().data.CurrentLevel < 5)
        {
            Dictionary<string, object> evDict = new Dictionary<string, object>();
            evDict["platform"] = mPlatforms[mLevelInStage].GetComponent<PlatformController>().LevelId;
            evDict["order"] = mLevelInStage;
            AppMetrica.Instance.ReportEvent("Show platform", evDict);
        }

    }

    /// <summary>
    /// Reports grow-in progress: 0.01 right after a later platform is shown, rising to 1 when the
    /// 1.5 s tween ends.
    /// </summary>
    public float GetCurrentPlatformScale()
    {
        // The parent's x scale is returned because the grow-in tween scales all axes equally.
        return mPlatforms[mLevelInStage].transform.parent.localScale.x;
    }

	/// <summary>
	/// Replays the stage with the same platforms. Each platform is reset, the first is shown again
	/// at the origin, and the ball, camera, tilt and flags go back to their start values.
	/// </summary>
	public void RestartStage()
	{
        mRestartsInRow++;
        // An interstitial ad appears on every third consecutive restart (3rd, 6th, ...), unless
        // no-ads was bought, and only from the second launch on.
        if ((mRestartsInRow) % 3 == 0 && !Profile.GetInstance().data.NoAdBought && Profile.GetInstance().data.Launches >= 2)
            AdvManager.ShowInterlevelAd();

        // Counts by the definition, which has the same length as mPlatforms because PrepareStage
        // built the list from it.
        for (int i = 0; i < mStageDefinition.platforms.Count; ++i)
            mPlatforms[i].GetComponent<PlatformController>().ResetForReplayStage();

        // The world and local positions of the first platform and its parent are all zeroed, so
        // the spawn point at (0, 2r, 0) lies above it.
        mPlatforms[0].SetActive(true);
        mPlatforms[0].transform.position = new Vector3(0, 0, 0);
        mPlatforms[0].transform.parent.position = new Vector3(0, 0, 0);
        mPlatforms[0].transform.localPosition = new Vector3(0, 0, 0);
        mPlatforms[0].transform.parent.localPosition = new Vector3(0, 0, 0);

        // The trail is cleared and disabled so no streak is drawn from where the ball fell;
        // LevelStartedTrigger turns it back on.
        ball.gameObject.GetComponent<TrailRenderer>().Clear();
        ball.gameObject.GetComponent<TrailRenderer>().enabled = false;
        ball.GetComponent<BallController>().ResetForNextStage();

        ball.transform.position = new Vector3(0, mSphereSize * 2, 0);
        ball.GetComponent<Rigidbody>().position = new Vector3(0, mSphereSize * 2, 0);

        Camera.main.transform.position = ball.transform.position + mCameraFollowOffset; 

        mRotationX = 0f;
        mRotationY = 0f;

        mBallOnPlatform = false;
        mBallOutPlatformTimer = 0f;

        mClicked = false;


        mWin = false;
        mLose = false;

        // Set to 0 before ShowLevel so the first platform is placed at world y 0.
        mLevelInStage = 0;
        mCurrentWorldY = 0;

        FollowTheBall(true);
        RaycastCamera.transform.position = Camera.main.transform.position;
        RaycastCamera.transform.rotation = Camera.main.transform.rotation;

        ShowLevel(1, 1);
    }

    /// <summary>
    /// Resumes after a fail on the same platform. It clears the flags, re-enables play and adds a
    /// snail through the UI. The ball is placed 1 unit above the platform with its trail cleared,
    /// and is treated as already on the platform.
    /// </summary>
    public void ContinueStage()
    {
        mLose = false;
        mWin = false;
        mStarted = true;
        mRotationX = 0f;
        mRotationY = 0f;
        levelUiController.AddSnail();

        // With the snail counter at Profile.SnailMax or more, the ball gets angular drag 15, which
        // slows its spin. Otherwise it gets the normal 0.01 and the snail visuals are reset.
        if (Profile.GetInstance().data.SnailBonusCounter >= Profile.SnailMax)
        {
            ball.GetComponent<Rigidbody>().angularDrag = 15f;
        }
        else
        {
            ball.GetComponent<Rigidbody>().angularDrag = mAngDrag;
            ball.GetComponent<BallController>().HideSpikes();
            levelUiController.SnailParticles2.SetActive(false);
            levelUiController.SnailCurrent.gameObject.SetActive(true);
        }

        ball.GetComponent<BallController>().WakeUp();

        // The two opposite 0.01 moves leave the platform where it was; its tilt is zeroed right
        // after.
        mPlatforms[mLevelInStage].transform.Translate(new Vector3(-0.01f, 0f, 0f));
        mPlatforms[mLevelInStage].transform.Translate(new Vector3(0.01f, 0f, 0f));

		mPlatforms[mLevelInStage].transform.parent.localRotation = Quaternion.Euler(Vector3.zero);
        Vector3 pos = mPlatforms[mLevelInStage].transform.position;
        // The mSphereSize term is multiplied by 0, so the ball goes exactly 1 unit above the
        // platform's position.
        pos.y += 1f + 0f * mSphereSize;

        ball.transform.position = pos;
        ball.GetComponent<Rigidbody>().position = pos;

        ball.GetComponent<BallController>().ResetForNextPlatform();

        ball.gameObject.GetComponent<TrailRenderer>().Clear();
        ball.gameObject.GetComponent<TrailRenderer>().enabled = false;
        // Set directly so drag input works at once without a new start trigger.
        mBallOnPlatform = true;
        mBallOutPlatformTimer = 0f;

        FollowTheBall(true);
    }

    public void PlayNewBallSound()
    {
        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(SoundContinue);
        }
    }

    public void PlayNewBallSound2()
    {
        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(SoundNewBall2);
        }
    }

    

    /// <summary>
    /// Returns -1 once the index is past the definition, for example after the last platform is
    /// finished, when mLevelInStage equals the count.
    /// </summary>
    public int GetCurrentPlatformId()
    {
        if (mStageDefinition.platforms.Count > mLevelInStage)
            return  mStageDefinition.platforms[mLevelInStage].PlatformId;
        return -1;
    }

    /// <summary>
    /// Starts the move to the next stage. It resets the restart count, may show an ad and fades in
    /// a "Stage N" splash. Half a second later PrepareNextStage rebuilds everything, and its own
    /// delayed step fades the splash out.
    /// </summary>
    public void NextStageClicked()
    {
        mRestartsInRow = 0;

        // The ad shows only without a no-ads purchase, from the third launch on, and when
        // CurrentLevel is even, so levels 4 and 6 qualify but 5 does not.
        if (!Profile.GetInstance().data.NoAdBought && Profile.GetInstance().data.Launches >= 3 && Profile.GetInstance().data.CurrentLevel % 2 == 0)
            AdvManager.ShowInterlevelAd();
        
        levelUiController.ShowSplashDialog(this, "Stage " + (Profile.GetInstance().data.CurrentLevel + 1), false);
        levelUiController.SplashDialog.FadeIn();

        //Firefly emit
        if (mLevelInStage < mPlatforms.Count)
        {
            fireflyParticles.transform.position = mPlatforms[mLevelInStage].GetComponent<PlatformController>().StartTrigger.transform.position;
            LeanTween.delayedCall(0.1f, () => { fireflyParticles.GetComponent<ParticleSystem>().Emit(30); });
        }

        LeanTween.delayedCall(0.5f, PrepareNextStage);
    }

    /// <summary>
    /// Ends the stage as a win at most once, thanks to the flag guard. It marks the stage complete
    /// in the profile, resets the analytics loss streak and plays the last platform's final
    /// particles. It then opens the completion dialog and reports to AppMetrica and Facebook.
    /// </summary>
    public void StageWinHandler()
	{
        if (mWin || mLose)
            return;

		// By now mLevelInStage equals the platform count, so the index passed is the last
		// platform's.
		levelUiController.UpdateLevel(mLevelInStage - 1, mPlatforms.Count, string.Empty, true);
        Profile.GetInstance().StageCompleted(0);

        Profile.GetInstance().AnalLosesInRow = 0;

		mPlatforms[mPlatforms.Count - 1].GetComponent<PlatformController>().PlayFinalParticles();
        mPlatforms[mPlatforms.Count - 1].GetComponent<PlatformController>().PlayFinalParticles2();

        mWin = true;
        levelUiController.ShowStageCompleteDialog(this);
        Dictionary<string, object> evDict = new Dictionary<string, object>();
        // Both reports use CurrentLevel minus 1, read after StageCompleted has run.
        evDict["level"] = Profile.GetInstance().data.CurrentLevel - 1;
        AppMetrica.Instance.ReportEvent("Stage completed", evDict);

        var fbParameters = new Dictionary<string, object>();
        fbParameters["fb_level"] = (Profile.GetInstance().data.CurrentLevel - 1);
        FB.LogAppEvent("fb_mobile_level_achieved", parameters: fbParameters);
    }
	
    /// <summary>
    /// The guard makes the bottom collision and Update's check for a fall below -200 count as a
    /// single loss per attempt.
    /// </summary>
    public void StageLoseHandler()
    {
        if (mWin || mLose)
            return;
        
        Profile.GetInstance().StageFailed();
        // Loss streak and session loss counters kept in the profile for analytics.
        Profile.GetInstance().AnalLosesInRow++;
        Profile.GetInstance().AnalLosesInSession++;

        mBallOnPlatform = false;
        mBallOutPlatformTimer = 0f;
        mLose = true;
        levelUiController.ShowStageFailedDialog(this);
        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(SoundBallFalling);
        }

        mFailedInRow++;
        if (Profile.GetInstance().data.CurrentLevel < 5)
        {
            // The range check keeps the report from indexing past the list when the index has
            // moved beyond the last platform.
            if (mLevelInStage >= 0 && mLevelInStage < mPlatforms.Count)
            {
                Dictionary<string, object> evDict = new Dictionary<string, object>();
                evDict["platform"] = mPlatforms[mLevelInStage].GetComponent<PlatformController>().LevelId;
                evDict["order"] = mLevelInStage;
                AppMetrica.Instance.ReportEvent("Platform failed", evDict);
            }
            
        }
    }

    /// <summary>
    /// Runs from LevelFinishedTrigger after the index has been incremented, so mLevelInStage - 1 is
    /// the platform just finished. That platform's collider is turned off and its particles played,
    /// and the fail counters and snail effect are reset.
    /// </summary>
    public void PlatformCompleteHandler()
    {
        mPlatforms[mLevelInStage - 1].GetComponent<PlatformController>().DisablePlatformCollider();
        mPlatforms[mLevelInStage - 1].GetComponent<PlatformController>().PlayPlatformParticles();
        Profile.GetInstance().PlatformCompleted();
        mFailedInRow = 0;
        Profile.GetInstance().AnalWinInSession++;

        Profile.GetInstance().data.CurrentPlatformFails = 0;

        ball.GetComponent<Rigidbody>().angularDrag = mAngDrag;
        ball.GetComponent<BallController>().HideSpikes();
        levelUiController.SnailCurrent.gameObject.SetActive(true);

        if (Profile.GetInstance().data.CurrentLevel < 5)
        {
            if (mLevelInStage > 0 && mLevelInStage <= mPlatforms.Count)
            {
                Dictionary<string, object> evDict = new Dictionary<string, object>();
                evDict["platform"] = mPlatforms[mLevelInStage - 1].GetComponent<PlatformController>().LevelId;
                evDict["order"] = mLevelInStage - 1;
                AppMetrica.Instance.ReportEvent("Platform completed", evDict);
            }
                
        }
    }

    /// <summary>
    /// CheckForNewBall receives the crystal count before this pickup: with 9 crystals, the profile
    /// stores 10 and 9 is passed.
    /// </summary>
    public void BonusCollectedTrigger()
	{
        mCrystalsInStage ++;
        Profile.GetInstance().data.Crystals ++;

        levelUiController.UpdateGems(true);
        BallSkinsManager.GetInstance().CheckForNewBall(Profile.GetInstance().data.Crystals - 1);

        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(SoundCrystal);
        }
    }

    /// <summary>
    /// Pauses play through SetStarted(false) before the reward dialog opens, and stores the profile
    /// timestamp as the reward start time.
    /// </summary>
    public void RewardBoxCollectedTrigger()
    {
        SetStarted(false);
        Profile.GetInstance().data.RewardStartTime = Profile.GetTimestamp();
        levelUiController.ShowRewardDialog(this);
        levelUiController.UpdateRewardIcon();
    }

    public int GetCrystalsInStage()
    {
        return mCrystalsInStage;
    }

    /// <summary>
    /// Moves on from a finished platform by incrementing the index first. With 3 platforms,
    /// finishing index 1 gives 2 and shows platform 2; finishing index 2 gives 3, equal to the
    /// count, and the stage is won.
    /// </summary>
    public void LevelFinishedTrigger()
	{
        mBallOnPlatform = false;
        mBallOutPlatformTimer = 0f;
		mLevelInStage ++;

        if (Profile.GetInstance().data.Sound)
        {
            LeanAudio.play(SoundHoleCompleted);
        }

        if (mLevelInStage < mPlatforms.Count)
        {
            PlatformCompleteHandler();
            // Cleared again after the handler so the ball counts as off-platform while it falls to
            // the next one.
            mBallOnPlatform = false;
            mBallOutPlatformTimer = 0f;
            ball.GetComponent<BallController>().ResetForNextPlatform();
            mPlatforms[mLevelInStage - 1].GetComponent<PlatformController>().DisablePlatformCollider();
            ShowLevel(1, 1);

            // The fireflies move to the new platform's start trigger.
            fireflyParticles.transform.position = mPlatforms[mLevelInStage].GetComponent<PlatformController>().StartTrigger.transform.position;
            LeanTween.delayedCall(0.1f, () => { fireflyParticles.GetComponent<ParticleSystem>().Emit(30); });
        }
        else
        {
            ball.GetComponent<BallController>().ResetForNextStage();
            StageWinHandler();
            if (Profile.GetInstance().data.Sound)
            {
                LeanAudio.play(SoundStageCompleted);
            }
        }
    }

    /// <summary>
    /// Moves the next platform's parent under the ball's current x and z, at the height ShowLevel
    /// chose, so it stays beneath the falling ball. Requires mLevelInStage to be at least 1.
    /// </summary>
    public void ShadowTrigger()
    {
        mPlatforms[mLevelInStage - 1].GetComponent<PlatformController>().DisablePlatformCollider();
        
        ball.GetComponent<BallController>().ResetForNextPlatform();
        Vector3 ballPos = ball.transform.position;
        if (mLevelInStage < mPlatforms.Count)
            mPlatforms[mLevelInStage].transform.parent.position = new Vector3(ballPos.x, mCurrentWorldY, ballPos.z);
    }

    public void SetFogPlaneTo3000()
    {
    }

    /// <summary>
    /// Pauses or resumes the ball. False saves its velocity, makes it kinematic and disables the
    /// skins and pause buttons; true gives the saved velocity back and unfreezes it. The first
    /// resume after Start gives back zero, because Start clears the saved value.
    /// </summary>
    public void SetStarted(bool _b)
    {
        mStarted = _b;
        if (_b == false)
        {
            mPrevVelocity = ball.GetComponent<Rigidbody>().velocity;
            ball.GetComponent<Rigidbody>().isKinematic = true;
            levelUiController.BallSkinsButton.interactable = false;
            levelUiController.PauseButton.interactable = false;
        }
        if (_b == true)
        {
            ball.GetComponent<Rigidbody>().velocity = mPrevVelocity;
            ball.GetComponent<Rigidbody>().isKinematic = false;
            levelUiController.BallSkinsButton.interactable = true;
            levelUiController.PauseButton.interactable = true;
        }
    }

    /// <summary>
    /// Integer Random.Range excludes its upper bound, so rand is 1, 2 or 3 with equal chance,
    /// giving 0, 182 or 312 seconds.
    /// </summary>
    public float GetRandomMusicTime()
    {
        int rand = UnityEngine.Random.Range(1, 4);
        if (rand == 1)
        {
            return 0;
        }
        else if (rand == 2)
        {
            return 3 * 60 + 2f;
        }
        else if (rand == 3)
        {
            return 5 * 60 + 12f;
        }

        return 0;
    }

    /// <summary>
    /// Picks a track number from 1 to 3 that differs from the current one (current 2 leaves 1 or
    /// 3), then loads "Sfx/LevelBg_N" from Resources. If the load returns null, the current track
    /// keeps playing and mCurrentLevelMusic is left unchanged.
    /// </summary>
    public void PlayRandomMusic()
    {
        int rand = UnityEngine.Random.Range(1, 4);
        while (rand == mCurrentLevelMusic)
        {
            rand = UnityEngine.Random.Range(1, 4);
        }

        AudioClip music = null;
        if(rand == 1)
        {
            music = Resources.Load("Sfx/LevelBg_" + rand) as AudioClip;
        }
        else if (rand == 2)
        {
            music = Resources.Load("Sfx/LevelBg_" + rand) as AudioClip;
        }
        else if (rand == 3)
        {
            music = Resources.Load("Sfx/LevelBg_" + rand) as AudioClip;
        }
        if (music != null)
        {
            MusicLevelBg.Stop();
            // The previous clip is stopped and unloaded before the new one is assigned and played.
            if (MusicLevelBg.clip != null)
                Resources.UnloadAsset(MusicLevelBg.clip);
            mCurrentLevelMusic = rand;
            MusicLevelBg.clip = music;
            MusicLevelBg.Play();
        }

    }

    

    /// <summary>
    /// When music is on, fades menu music from 0 to 1 and any playing level music down to 0, each
    /// over 1 s; the level track keeps playing at volume 0.
    /// </summary>
    public void MenuShowed()
    {

        if (Profile.GetInstance().data.Music)
        {
            if (!MusicMenuBg.isPlaying)
            {
                MusicMenuBg.Play();
                MusicMenuBg.volume = 0;
            }
            LeanTween.value(0f, 1f, 1f).setEaseOutSine().setOnUpdate((float _val) =>
            {
                MusicMenuBg.volume = _val;
            });
            if (MusicLevelBg.isPlaying)
            {


                float prevVal = MusicLevelBg.volume;
                LeanTween.value(prevVal, 0f, 1f).setEaseOutSine().setOnUpdate((float _val) =>
                {
                    MusicLevelBg.volume = _val;
                });
            }
        }
    }

    /// <summary>
    /// Fades menu music out over 1 s and stops it at the end, whether or not music is on. If music
    /// is on, it fades level music in, first starting a new track if none is playing. On the first
    /// call ever, it shows the tutorial text and records that it was shown.
    /// </summary>
    public void MenuHided()
    {
        float prevVal = MusicMenuBg.volume;
        LeanTween.value(prevVal, 0f, 1f).setEaseOutSine().setOnUpdate((float _val) =>
        {
            MusicMenuBg.volume = _val;
        }).setOnComplete(()=>
        {
            MusicMenuBg.Stop();
        });

        if (Profile.GetInstance().data.Music)
        {
            if (!MusicLevelBg.isPlaying)
            {
                PlayRandomMusic();
                MusicLevelBg.volume = 0;
            }
            LeanTween.value(0f, 1f, 1f).setEaseOutSine().setOnUpdate((float _val) =>
            {
                MusicLevelBg.volume = _val;
            });
        }

        if (!Profile.GetInstance().data.TutorialShowed)
        {
            ShowTutorialString();
            Profile.GetInstance().data.TutorialShowed = true;
        }
        

    }

    /// <summary>
    /// Stops both sources immediately; EnableMusic brings back only the menu music, with a 1 s
    /// fade-in.
    /// </summary>
    public void DisableMusic()
    {
        if (MusicLevelBg.isPlaying)
            MusicLevelBg.Stop();
        if (MusicMenuBg.isPlaying)
            MusicMenuBg.Stop();
    }
    public void EnableMusic()
    {
        if (!MusicMenuBg.isPlaying)
        {
            MusicMenuBg.Play();
            MusicMenuBg.volume = 0;
        }
        LeanTween.value(0f, 1f, 1f).setEaseOutSine().setOnUpdate((float _val) =>
        {
            MusicMenuBg.volume = _val;
        });
    }

    /// <summary>
    /// Handles the ball landing on the current platform. It hides the previous platform, wakes and
    /// blinks the ball, plays the ball particles, shakes the platform and re-enables the trail. The
    /// landing sound plays only while play is started.
    /// </summary>
    public void LevelStartedTrigger()
    {
        Debug.Log("Level started");
        mBallOnPlatform = true;
        mBallOutPlatformTimer = 0f;

        int prevPlatformIndex = mLevelInStage - 1;
        if (prevPlatformIndex >= 0)
        {
            mPlatforms[prevPlatformIndex].SetActive(false);
        }

        ball.GetComponent<BallController>().WakeUp();

        // Opposite 0.01 moves that leave the platform in place.
        mPlatforms[mLevelInStage].transform.Translate(new Vector3(-0.01f, 0f, 0f));
        mPlatforms[mLevelInStage].transform.Translate(new Vector3(0.01f, 0f, 0f));
        ball.GetComponent<BallController>().Blink();
        //Stage started
        if (mLevelInStage >= 0)
        {
            mPlatforms[mLevelInStage].GetComponent<PlatformController>().PlayBallParticles();
        }

        ShakeCurrentPlatform();
        if (Profile.GetInstance().data.Sound && mStarted)
        {
            LeanAudio.play(SoundBallOnPlatform);
        }
        ball.gameObject.GetComponent<TrailRenderer>().enabled = true;
    }

    public void BottomCollisionTrigger()
	{
        if (mWin || mLose)
            return;

        StageLoseHandler();
	}

    /// <summary>
    /// Sets the text's alpha to 0 at once and then fades it to 1 over 0.5 s. The flag stops the
    /// fade from restarting every frame once the 10 s idle limit has passed.
    /// </summary>
    void ShowTutorialString()
    {
        if (mTutorialOnScreen)
            return;
        mTutorialOnScreen = true;
        levelUiController.TutorialString.gameObject.SetActive(true);
        LeanTween.alphaText(levelUiController.TutorialString.transform as RectTransform, 0f, 0f).setOnCompleteOnStart(true);
        LeanTween.alphaText(levelUiController.TutorialString.transform as RectTransform, 1f, 0.5f).setEaseOutSine();
    }

    /// <summary>
    /// Clears the flag at once while the text fades out over 0.5 s and is deactivated at the end.
    /// Resetting mNoMoveTimer restarts the 10 s idle count.
    /// </summary>
    void HideTutorialString()
    {
        if (!mTutorialOnScreen)
            return;
        LeanTween.alphaText(levelUiController.TutorialString.transform as RectTransform, 0f, 0.5f).setEaseOutSine().setOnComplete(()=> 
        {
            levelUiController.TutorialString.gameObject.SetActive(false);
        });
        mTutorialOnScreen = false;
        mNoMoveTimer = 0;
    }

    

    /// <summary>
    /// Each frame it switches the level track 0.5 s before its end and handles the debug keys.
    /// Unless the stage is won or lost, it then runs drag input, the idle and off-platform timers
    /// and the fall check, and moves the camera, ball light, fog plane and fireflies with the ball.
    /// </summary>
    void Update()
    {
        // A 120 s clip is switched once its play time reaches 119.5 s.
        if (MusicLevelBg != null && MusicLevelBg.clip != null && MusicLevelBg.time >= MusicLevelBg.clip.length - 0.5f)
        {
            PlayRandomMusic();
            Debug.Log("Play random music");
        }

        // F9 saves a screenshot and F8 forces a win with 20 crystals. F7 finishes the current
        // platform, moves the next one under the ball and skips the rest of the frame; F6 plays
        // the snail effect.
        if (Input.GetKeyDown(KeyCode.F9))
            MakeScreenshot();
        else if (Input.GetKeyDown(KeyCode.F8))
        {
            mCrystalsInStage = 20;
            StageWinHandler();
        }
        else if(Input.GetKeyDown(KeyCode.F7))
        {
            LevelFinishedTrigger();
            ShadowTrigger();
            return;
        }
        else if (Input.GetKeyDown(KeyCode.F6))
        {
            FlySnailParticles();
            return;
        }
            
        if (mWin || mLose)
            return;

        if (mStarted)
        {
            // A held button starts a drag on the first frame the ball is on a platform. A release
            // ends the drag only while the ball is on a platform, so a release while falling is
            // handled on a later frame.
            if (Input.GetMouseButton(0) && !mClicked)
            {
                if (mBallOnPlatform)
                {
                    mClicked = true;
                    OnMouseDown(Input.mousePosition);
                }
            }
            else
                if (!Input.GetMouseButton(0) && mClicked)
            {
                if (mBallOnPlatform)
                {
                    mClicked = false;
                    OnMouseUp(Input.mousePosition);
                }
            }

            // Tilt follows the mouse only while dragging with the ball on a platform.
            if (mClicked && mBallOnPlatform)
            {
                OnMouseMove(Input.mousePosition);
            }

            // Idle time is counted only while the ball rests on a platform without a drag.
            if(!mClicked && mBallOnPlatform)
            {
                mNoMoveTimer += Time.deltaTime;
                if (mNoMoveTimer >= 10f)
                    ShowTutorialString();
            }

            // Watchdog: if no start trigger has fired within 10 s of leaving a platform, the ball
            // is treated as on a platform again so input is not locked.
            if(!mBallOnPlatform)
            {
                mBallOutPlatformTimer += Time.deltaTime;
                if(mBallOutPlatformTimer > 10f)
                {
                    mBallOnPlatform = true;
                    mBallOutPlatformTimer = 0f;
                    Debug.Log("!!!!!!!!!!!!!!!!Watchdog ball");
                }
            }

            // A ball below y -200 counts as lost.
            if (ball.transform.position.y < -200)
            {
                StageLoseHandler();
            }
        }

        // Reached only when the stage is neither won nor lost, because of the early return above.
        FollowTheBall(true);

        BallLight.transform.position = ball.transform.position;

        UpdateFogPlane();

        if (mBallOnPlatform)
        {
            fireflyParticles.transform.position = ball.transform.position;
        }

    }

    void OnMouseDown(Vector3 _pos)
    {
        mPrevMousePosition = _pos;

        mNoMoveTimer = 0f;

        HideTutorialString();

    }

    void OnMouseUp(Vector3 _pos)
    {

    }

    /// <summary>
    /// Casts a ray from a viewport point through the main camera onto the plane of constant z
    /// through the ball (normal Vector3.back), and returns the hit point. For example, (0.5, 0.5)
    /// gives the point under the screen centre at the ball's depth.
    /// </summary>
    Vector3 GetWorldPosAtViewportPoint(float vx, float vy)
    {
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(vx, vy, 0));
        Plane p = new Plane(Vector3.back, ball.transform.position);
        float dist = 0;
        p.Raycast(ray, out dist);
        return ray.GetPoint(dist);
    }

    /// <summary>
    /// Keeps the bottom plane 5 units below the current platform's finish trigger, turned like the
    /// platform; it does nothing until platforms exist.
    /// </summary>
    void UpdateFogPlane()
    {
        if (mPlatforms != null && mPlatforms.Count > 0)
        {
            if (mBallOnPlatform)
            {
                BottomPlane.transform.position = mPlatforms[mLevelInStage].GetComponent<PlatformController>().FinishTrigger.transform.position - new Vector3(0, 5f, 0);
                
            }
            else
            {
                BottomPlane.transform.position = mPlatforms[mLevelInStage].GetComponent<PlatformController>().FinishTrigger.transform.position - new Vector3(0, 5f, 0);
            }

            BottomPlane.transform.rotation = mPlatforms[mLevelInStage].transform.rotation;
        }
    }

    /// <summary>
    /// Keeps the ball at screen centre, 7 units from the camera, without changing the camera's
    /// rotation. A plane through the ball facing the camera is hit by the centre ray, and the
    /// camera shifts by the offset between the hit point and the ball. It is then placed 7 units
    /// from the ball along the new ball-to-camera direction.
    /// </summary>
    void FollowTheBall(bool _force)
    {
        if (mWin || mLose)
            return;

       Vector3 normal = Camera.main.transform.position - ball.transform.position;
       Plane p = new Plane(normal, ball.transform.position);
       Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
       float dist = 0;
       if(p.Raycast(ray, out dist))
        {
            Vector3 cp = Camera.main.transform.position;
            Vector3 ip = ray.GetPoint(dist);

            Vector3 delta = ip - ball.transform.position;

            // Translate without a Space argument moves along the camera's local axes.
            Camera.main.transform.Translate(-delta);

            float r = 7; //Camera distance;
            Vector3 goal = Camera.main.transform.position - ball.transform.position;
            Vector3 target = ball.transform.position + r * goal.normalized;
            Camera.main.transform.position = cp;
            Camera.main.transform.position = target;
        }
        else
        {
            // When the centre ray does not hit the plane, the camera is placed at the ball plus
            // (1, 1, 1).
            Camera.main.transform.position = ball.transform.position + new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Normal angular drag for the ball; ContinueStage uses 15 instead when the snail counter is
    /// full.
    /// </summary>
    float mAngDrag = 0.01f;

    /// <summary>
    /// The mouse movement in pixels since the last frame becomes platform tilt, and the camera is
    /// re-centred at once.
    /// </summary>
    void OnMouseMove(Vector3 _pos)
    {
        Vector3 deltaPos = _pos - mPrevMousePosition;
        RotateBy(deltaPos.x, deltaPos.y, 0);
        FollowTheBall(true);
        mPrevMousePosition = _pos;
    }

    /// <summary>
    /// Turns pixel movement into degrees at 0.05 per pixel, subtracting for x and adding for y, and
    /// clamps the totals to ±35. The platform parent then turns around the ball by only the part
    /// that survived clamping. For example, mRotationX 33 with a -60 px x move gives 36, clamped to
    /// 35, so the platform turns 2 degrees about world forward.
    /// </summary>
    void RotateBy(float _x, float _y, float _z)
    {
        mRotationSensitivity = 0.05f;

		float prevX = mRotationX;
		float prevY = mRotationY;

		mRotationX -= _x * mRotationSensitivity;
		mRotationY += _y * mRotationSensitivity;

		mRotationX = ClampAngle(mRotationX, -35, 35);
		mRotationY = ClampAngle(mRotationY, -35, 35);

		Quaternion yQuaternion = Quaternion.AngleAxis(mRotationY, Vector3.right);
		Quaternion zQuaternion = Quaternion.AngleAxis(mRotationX, Vector3.forward);
		Quaternion overallRotation = Quaternion.AngleAxis(mRotationX, Vector3.up);

        float dx = mRotationX - prevX;
        float dy = mRotationY - prevY;

        // Turning about the ball's position keeps the ball's contact point fixed while the
        // platform tilts.
        mPlatforms[mLevelInStage].transform.parent.RotateAround(ball.transform.position, Vector3.forward, dx);
        mPlatforms[mLevelInStage].transform.parent.RotateAround(ball.transform.position, Vector3.right, dy);

        ball.GetComponent<BallController>().WakeUp();
        UpdateGravity();
    }

	/// <summary>
	/// Wraps by at most one turn and then clamps: 370 becomes 10, and with limits ±35, 50 becomes
	/// 35.
	/// </summary>
	float ClampAngle(float angle, float min, float max)
	{
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}

    /// <summary>
    /// The child named "Platform" dips 0.1 down in 0.08 s and comes back in 0.08 s; nothing happens
    /// when there is no such child.
    /// </summary>
    public void ShakeCurrentPlatform()
    {
        Transform pl = mPlatforms[mLevelInStage].transform.Find("Platform");
        if (pl != null)
        {
            LTSeq seq = LeanTween.sequence(true);
            seq.append(LeanTween.moveLocalY(pl.gameObject, -0.1f, 0.08f).setEaseOutSine());
            seq.append(LeanTween.moveLocalY(pl.gameObject, 0f, 0.08f).setEaseInSine());
        }
    }

    /// <summary>
    /// Renders the main camera once into a screen-sized render texture with a 32-bit depth buffer.
    /// It copies the pixels into an RGB24 texture and writes them as PNG to the persistent data
    /// path.
    /// </summary>
    public void MakeScreenshot()
    {
        Camera cam = Camera.main;
        int width = Screen.width;
        int height = Screen.height;
        RenderTexture currentRT = new RenderTexture(width, height, 32, RenderTextureFormat.ARGB32);
        cam.targetTexture = currentRT;
        cam.Render();
        var oldRT = RenderTexture.active;
        RenderTexture.active = cam.targetTexture;
        var texture = new Texture2D(cam.targetTexture.width, cam.targetTexture.height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);
        // The previously active render texture is restored once the pixels are read.
        RenderTexture.active = oldRT;
        texture.Apply();
        byte[] bytes = texture.EncodeToPNG();
        Destroy(texture);
        // The file name holds the screen width, height and profile timestamp, for example
        // screen_1080_1920_<timestamp>.png.
        File.WriteAllBytes(Application.persistentDataPath + "/" + "screen_" + width + "_" + height + "_" + Profile.GetTimestamp() + ".png", bytes);
        // Clearing the target texture lets the camera draw to the screen again before the render
        // texture is destroyed.
        cam.targetTexture = null;
        RenderTexture.active = null;
        Destroy(currentRT);
    }

    /// <summary>
    /// Plays the snail effect: particles start at the snail slider's world position and fly to the
    /// ball in 1 s.
    /// </summary>
    public void FlySnailParticles()
    {
        bool realProcess = true;
        if (realProcess)
        {

            SnailParticles.SetActive(true);
            SnailParticles.GetComponent<ParticleSystem>().Play();

            // The particles move from the slider's world position.
            Vector3 aimPoint = levelUiController.SnailSlider.transform.position;
            SnailParticles.transform.position = aimPoint;

            // Timings overlap: spikes appear at 0.5 s and the particle object is deactivated at
            // 0.75 s, before the 1 s move ends and stops emission.
            LeanTween.move(SnailParticles, ball.transform.position, 1f).setEaseOutSine().setOnComplete(() => {
                SnailParticles.GetComponent<ParticleSystem>().Stop();
            });
            LeanTween.delayedCall(0.75f, () =>
            {
                SnailParticles.SetActive(false);
            });

            levelUiController.SnailCurrent.gameObject.SetActive(false);
            LeanTween.delayedCall(0.5f, () =>
            {
                ball.GetComponent<BallController>().ShowSpikes();
                levelUiController.SnailParticles2.SetActive(true);
            });
        }
        else
        {
            Profile.GetInstance().data.SnailBonusCounter = Profile.SnailMax;
            levelUiController.UpdateSnailPanel();
        }
    }

    /// <summary>
    /// Joins the platform ids, each followed by a space, so ids 12 and 7 give "12 7 " and an empty
    /// list gives an empty string.
    /// </summary>
    public string GetPlatformsList()
    {
        string res = string.Empty;
        foreach (GameObject pl in mPlatforms)
        {
            res += pl.gameObject.GetComponent<PlatformController>().LevelId.ToString() + " ";
        }
        return res;
    }

    /// <summary>
    /// Maps the position of one RectTransform into the anchored-position space of another. The
    /// source's world position goes to screen space with a null camera, as for a screen-space
    /// overlay canvas, and is offset by the source's pivot term. That point becomes a local point
    /// in the target, the target's pivot term is subtracted, and the result is added to the
    /// target's anchoredPosition.
    /// </summary>
    public static Vector2 SwitchToRectTransform(RectTransform from, RectTransform to)
    {
        Vector2 localPoint;
        Vector2 fromPivotDerivedOffset = new Vector2(from.rect.width * from.pivot.x + from.rect.xMin, from.rect.height * from.pivot.y + from.rect.yMin);
        Vector2 screenP = RectTransformUtility.WorldToScreenPoint(null, from.transform.position);
        screenP += fromPivotDerivedOffset;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(to, screenP, null, out localPoint);
        Vector2 pivotDerivedOffset = new Vector2(to.rect.width * to.pivot.x + to.rect.xMin, to.rect.height * to.pivot.y + to.rect.yMin);
        return to.anchoredPosition + localPoint - pivotDerivedOffset;
    }
}
