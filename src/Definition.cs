/*
 * Plain serializable data types for level layout and saved player progress. A stage holds its
 * level number and a list of platform id and angle pairs. SaveData gathers counters, flags,
 * purchases and settings into one object, and its constructor supplies the first-run defaults.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;


[System.Serializable]
public class PlatformDefinition
{
	public int PlatformId;
	public int PlatformAngle;
}


[System.Serializable]
public class StageDefinition
{
	public int LevelNumber;
	/// <summary>
	/// Initialized inline so a new stage starts with an empty list rather than null.
	/// </summary>
	public List<PlatformDefinition> platforms = new List<PlatformDefinition>();
}


[System.Serializable]
public class LevelsStatistic
{
	public int Id;
	public int LastUseLevel;
	public int LastUseTime;
	public int UsesNumber;
}


[System.Serializable]
public class SaveData
{
	public int CurrentLevel;
	public int Crystals;
	public List<LevelsStatistic> LevelsStat;
	public List<int> AvailableBallSkins;
	public bool NoAdBought;
	public int LevelsInRow;
	public int LevelsInRowRecord;
	public int VideosShown;
	public int InterstitialsShown;
	public int Launches;
	public int FirstLaunch;
	public int CurrentPlatformFails;
	public int SnailBonusCounter;

	public bool Sound;
	public bool Music;
	public bool PolicyAccepted;

	public bool HasNewBallSkins;
	public bool TutorialShowed;
	public bool AskedForReview;

	public int CurrentBallSkin;
	public int CurrentColorScheme;
	public int PreviosColorSchemeStage;

	public StageDefinition StageDef;

	public bool TestEnableApplyNewBall;
	public bool TestEnableContinueTickets;
	public bool TestEnableRestartButtonPause;

	public int RewardStartTime;
	public bool RewardReceived;
	public bool RewardPermissionReceived;

	/// <summary>
	/// Defaults for a fresh profile: level 0, 5 crystals, sound and music on, default ball skin 48,
	/// and empty statistic and skin lists instead of null.
	/// </summary>
	public SaveData()
	{
		CurrentLevel = 0;
		Crystals = 5;
		LevelsStat = new List<LevelsStatistic>();
		AvailableBallSkins = new List<int>();
		NoAdBought = false;
		LevelsInRow = 0;
		LevelsInRowRecord = 0;
		VideosShown = 0;
		InterstitialsShown = 0;
		CurrentColorScheme = 0;
		CurrentBallSkin = 48;
		PreviosColorSchemeStage = 0;
		PolicyAccepted = false;
		Launches = 0;
		FirstLaunch = 0;
		CurrentPlatformFails = 0;
		SnailBonusCounter = 0;

		HasNewBallSkins = false;
		TutorialShowed = false;
		AskedForReview = false;

		Sound = true;
		Music = true;
		PolicyAccepted = false;

		TestEnableApplyNewBall = false;
		TestEnableContinueTickets = false;
		TestEnableRestartButtonPause = false;

		// AddBoxPoint in PlatformController spawns a reward box only while this stays 0.
		RewardStartTime = 0;
		RewardReceived = false;
		RewardPermissionReceived = false;

		Debug.Log("Data constructor");
	}
}
