/*
 * Keeps the player's saved game state and builds each stage's set of four platforms. All
 * persistent state lives in one SaveData object that is written to and read from "main.dat" in the
 * app's persistent data folder as JSON. Start loads that file, copies the test flags into public
 * fields and registers the first instance as the shared one; any later instance saves and destroys
 * itself. GenerateStage chooses how many platforms of each difficulty to use, excludes recently
 * used or locked ones, and records every chosen id through UpdateLevelStat. It also schedules and
 * cancels the two reminder notifications for the timed welcome reward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Profile : MonoBehaviour
{
    /// <summary>
    /// Save does nothing while this is false, so the file is not overwritten with default data
    /// before Load has run.
    /// </summary>
    private bool mLoaded;
    private static Profile instance;

    /// <summary>
    /// Holds all state that is saved; both Load and Save work on this one object.
    /// </summary>
    public SaveData data = new SaveData();

    public bool TestEnableApplyNewBall;
    public bool TestEnableContinueTickets;
    public bool TestEnableRestartButtonPause;

    public int AnalLosesInRow;
    public int AnalLosesInSession;
    public int AnalWinInSession;
    /// <summary>
    /// Shared across all instances because it is static.
    /// </summary>
    public static int SnailMax = 3;

    private Profile()
    {
        Debug.Log("Profile constructor");
        mLoaded = false;
        AnalLosesInRow = 0;
        AnalLosesInSession = 0;
        AnalWinInSession = 0;
    }

    /// <summary>
    /// Only ids 1 and 3 have any effect; other ids are ignored. This changes the saved flags, not
    /// the public fields, and CheckForTests copies them across.
    /// </summary>
    public void EnableTest(int _id)
    {
        if (_id == 1)
        {
            data.TestEnableApplyNewBall = true;
        }
        else if (_id == 3)
        {
            data.TestEnableRestartButtonPause = true;
        }
    }

    public void DisableTest(int _id)
    {
        if (_id == 1)
        {
            data.TestEnableApplyNewBall = false;
        }
        else if (_id == 3)
        {
            data.TestEnableRestartButtonPause = false;
        }
    }

    /// <summary>
    /// Copies each saved test flag into the public field of the same name.
    /// </summary>
    public void CheckForTests()
    {
        if(data.TestEnableApplyNewBall)
        {
            TestEnableApplyNewBall = true;
        }
        else {
            TestEnableApplyNewBall = false;
        }

        if (data.TestEnableContinueTickets)
        {
            TestEnableContinueTickets = true;
        }
        else
        {
            TestEnableContinueTickets = false;
        }
        
        if (data.TestEnableRestartButtonPause)
        {
            TestEnableRestartButtonPause = true;
        }
        else
        {
            TestEnableRestartButtonPause = false;
        }

        TestEnableApplyNewBall = true;
        TestEnableRestartButtonPause = true;
    }

    /// <summary>
    /// The order matters: Load fills data, CheckForTests reads the loaded flags, and mLoaded then
    /// allows Save.
    /// </summary>
    void Start()
    {
        TestEnableApplyNewBall = true;
        TestEnableContinueTickets = false;
        TestEnableRestartButtonPause = true;

        Load();

        CheckForTests();

        mLoaded = true;

        Debug.Log("+++++++++++++++++++++++++++++New profile");
        // The first Profile to start becomes the shared instance. A later one saves its
        // just-loaded data back to the same file and removes its GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Debug.Log("--------------------DESTROY profile");
            Save();
            Destroy(gameObject);
        }
    }

    public static Profile GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Finds the statistics record for a platform id by linear search and stamps it with the
    /// current level and time, then adds one to its use count. An id with no record gets a new
    /// record with a count of 1. GenerateStage reads LastUseLevel to keep recently shown platforms
    /// out.
    /// </summary>
    public void UpdateLevelStat(int _id)
    {
        LevelsStatistic levelStat = null;
        for(int i = 0; i < data.LevelsStat.Count; i++)
        {
            if(data.LevelsStat[i].Id == _id)
            {
                levelStat = data.LevelsStat[i];
                break;
            }
        }
        if(levelStat != null)
        {
            levelStat.LastUseLevel = data.CurrentLevel;
            levelStat.LastUseTime = GetTimestamp();
            levelStat.UsesNumber++;
        }
        else 
        {
            levelStat = new LevelsStatistic();
            levelStat.Id = _id;
            levelStat.LastUseLevel = data.CurrentLevel;
            levelStat.LastUseTime = GetTimestamp();
            levelStat.UsesNumber = 1;
            data.LevelsStat.Add(levelStat);
        }
    }

    /// <summary>
    /// Raising CurrentLevel makes the saved stage's LevelNumber stale, so the next
    /// GetNextOrSavedStage call builds a new stage.
    /// </summary>
    public void StageCompleted(int _crystals)
    {
        data.Crystals += _crystals;
        data.CurrentLevel++;
    }

    public void StageFailed()
    {
        data.LevelsInRow = 0;
    }

    /// <summary>
    /// Counts the current run of completed platforms and keeps the best run. For example, with a
    /// record of 5 and a run of 5, this completion makes both 6. StageFailed resets the run to 0
    /// but leaves the record.
    /// </summary>
    public void PlatformCompleted()
    {
        data.LevelsInRow++;
        if(data.LevelsInRow > data.LevelsInRowRecord)
        {
            data.LevelsInRowRecord = data.LevelsInRow;
        }
    }

    public void Save()
    {
        if(!mLoaded)
        {
            return;
        }
        string filePath = Application.persistentDataPath + "/main.dat";
        // Replaces the whole file with the current data.
        System.IO.File.WriteAllText(filePath, JsonUtility.ToJson(data));
    }

    /// <summary>
    /// Returns true if a save file was read. If there is none, the first launch time is set
    /// instead. FromJsonOverwrite only replaces the fields found in the JSON, so any field missing
    /// from an older file keeps its default value.
    /// </summary>
    public bool Load()
    {
        string filePath = Application.persistentDataPath + "/main.dat";
        if(File.Exists(filePath) == true)
        {
            JsonUtility.FromJsonOverwrite(File.ReadAllText(filePath), data);
            mLoaded = true;
            return true;
        }
        else 
        {
            data.FirstLaunch = GetTimestamp();
            mLoaded = true;
            return false;
        }
    }

    public StageDefinition GetNextOrSavedStage()
    {
        // A saved stage is reused only while it belongs to the current level and has platforms.
        // GenerateStage sets LevelNumber to CurrentLevel, so the same stage returns until
        // StageCompleted advances the level.
        if(data.StageDef != null && data.StageDef.LevelNumber == data.CurrentLevel && data.StageDef.platforms.Count > 0)
        {
            return data.StageDef;
        }

        // The new stage is saved at once so that a restart brings back the same platforms.
        data.StageDef = GenerateStage();
        this.Save();
        return data.StageDef;
    }

    /// <summary>
    /// Builds a four-platform stage for the next level. It first decides how many platforms each
    /// difficulty gets, then picks random platform ids that are not recent, not locked and not in
    /// the same group as an earlier pick. If that does not give four, it picks again without the
    /// difficulty limits. The first six levels use fixed platform lists instead. Every platform
    /// placed is recorded through UpdateLevelStat.
    /// </summary>
    public StageDefinition GenerateStage()
    {
        // One-based level number: with CurrentLevel 0 this is level 1.
        int level = data.CurrentLevel + 1;
        bool mustBeEasy = false;
        // Only levels 1 and 2 ask the manager for easy platforms.
        if(level < 3)
        {
            mustBeEasy = true;
        }
        // Index i holds how many platforms of difficulty i+1 to pick. The counts are meant to add
        // up to 4.
        int[] difficultyDispersion = new int[5];

        if(level == 1)
        {
            difficultyDispersion[0] = 4;
            difficultyDispersion[1] = 0;
            difficultyDispersion[2] = 0;
            difficultyDispersion[3] = 0;
            difficultyDispersion[4] = 0;
        }
        else if(level > 1 && level <= 3)
        {
            difficultyDispersion[0] = 3;
            difficultyDispersion[1] = 1;
            difficultyDispersion[2] = 0;
            difficultyDispersion[3] = 0;
            difficultyDispersion[4] = 0;
        }
        else if(level <= 9)
        {
            // The integer Range excludes its upper bound, so this is 2 or 3. That gives counts of
            // [2,1,1,0,0] or [3,1,0,0,0].
            difficultyDispersion[0] = UnityEngine.Random.Range(2, 4);            
            difficultyDispersion[1] = 1;
            difficultyDispersion[2] = 4 - difficultyDispersion[0] - difficultyDispersion[1];
            difficultyDispersion[3] = 0;
            difficultyDispersion[4] = 0;
        }
        else 
        {
            // Range(1, 100) returns 1 to 99, so 29 of the 99 values allow a chance of one
            // difficulty-5 platform.
            if(UnityEngine.Random.Range(1, 100) > 70)
            {
                difficultyDispersion[4] = UnityEngine.Random.Range(0, 2);
            }            
            difficultyDispersion[0] = UnityEngine.Random.Range(0, 2);
            // Each of these ranges can only return 1, so difficulties 2 to 4 start with one
            // platform each.
            difficultyDispersion[1] = UnityEngine.Random.Range(1, 2); 
            difficultyDispersion[2] = UnityEngine.Random.Range(1, 2); 
            difficultyDispersion[3] = UnityEngine.Random.Range(1, 2);

            // The starting total is 3 to 5. Random non-zero counts are lowered until it is 4; for
            // example, [1,1,1,1,1] loses one from a random bucket.
            int sum = difficultyDispersion.Sum();
            while(sum > 4)
            {
                int decIndex = UnityEngine.Random.Range(0, difficultyDispersion.Length);
                if(difficultyDispersion[decIndex] > 0)
                {
                    difficultyDispersion[decIndex]--;
                }
                
                sum = difficultyDispersion.Sum();
            }
            while(sum < 4)
            {
                // Range(0, 3) returns only 0 to 2, so padding never adds difficulty 4 or 5. For
                // example, [0,1,1,1,0] becomes [1,1,1,1,0], [0,2,1,1,0] or [0,1,2,1,0].
                int incIndex = UnityEngine.Random.Range(0, difficultyDispersion.Length - 2);
                difficultyDispersion[incIndex]++;
                sum = difficultyDispersion.Sum();
            }            
        }

        Debug.Log("Difficulty dispersion " + difficultyDispersion[0] + " " + difficultyDispersion[1] + " " + difficultyDispersion[2] + " " + difficultyDispersion[3] + " " + difficultyDispersion[4]);

        List<int> selectLevels = new List<int>();
        List<int> exceptLevels = new List<int>();

        foreach(LevelsStatistic stat in data.LevelsStat)
        {
            // Defines how recent a use keeps a platform out. Below level 20 the window is ten
            // levels, then six. At level 25, anything last used at CurrentLevel 19 or later is
            // excluded.
            int MimimumToShow = level - 6;
            if(level < 20)
            {
                MimimumToShow = level - 10;
            }

            if (stat.LastUseLevel >= MimimumToShow)
            {
                exceptLevels.Add(stat.Id);
            }
        }

        Dictionary<int, LevelDefinition> levelDefinitions = LevelsManager.GetInstance().GetAllLevels();
        foreach (KeyValuePair<int, LevelDefinition> entry in levelDefinitions)
        {
            // Platforms whose MinLevel is above the current zero-based level are not unlocked yet.
            if(entry.Value.MinLevel > data.CurrentLevel)
            {
                exceptLevels.Add(entry.Value.Id);
            }
        }

        for(int diffIndex = 0; diffIndex < difficultyDispersion.Length; diffIndex++)
        {
            int numberOfLevels = difficultyDispersion[diffIndex];
            for(int i = 0; i < numberOfLevels; i++)
            {
                // Difficulty is one-based, so bucket diffIndex asks for difficulty diffIndex+1. If
                // a pick fails, it adds nothing, which is how the total can fall short of 4.
                LevelDefinition levelDef = LevelsManager.GetInstance().GetRandomLevelDefinitionForDifficulty(diffIndex + 1, selectLevels, exceptLevels, mustBeEasy);

                if(levelDef != null)
                {
                    selectLevels.Add(levelDef.Id);

                    // Excluding the whole group keeps two platforms of the same group out of one
                    // stage.
                    List<int> idsWithSameGroup = LevelsManager.GetInstance().GetLevelIdsWithSameGroupAsForLevel(levelDef.Id);
                    foreach(int id in idsWithSameGroup)
                    {
                        exceptLevels.Add(id);
                    }
                }
            }
            
        }
        
        // Rebuilds the same exclusion list, because the first pass added group ids to it. It then
        // draws four platforms with no difficulty limits.
        if(selectLevels.Count != 4)
        {
            exceptLevels.Clear();
            foreach(LevelsStatistic stat in data.LevelsStat)
            {
                int MimimumToShow = level - 6;
                if(level < 20)
                {
                    MimimumToShow = level - 10;
                }
                if (stat.LastUseLevel >= MimimumToShow)
                {
                    exceptLevels.Add(stat.Id);
                }
            }
            
            levelDefinitions = LevelsManager.GetInstance().GetAllLevels();
            foreach (KeyValuePair<int, LevelDefinition> entry in levelDefinitions)
            {
                if (entry.Value.MinLevel > data.CurrentLevel)
                {
                    exceptLevels.Add(entry.Value.Id);
                }
            }

            Debug.Log("Level generation with conditions failed");
            selectLevels.Clear();
            // Set once a difficulty 4 or 5 platform has been drawn and passed on to later draws.
            bool isNearEasyRotBallExists = false;
            for(int i = 0; i < 4; i++)
            {
                LevelDefinition levelDef = LevelsManager.GetInstance().GetRandomLevelDefinition(selectLevels, exceptLevels, isNearEasyRotBallExists);
                if(levelDef != null)
                {
                    selectLevels.Add(levelDef.Id);
                    if(levelDef.Difficulty == 5 || levelDef.Difficulty == 4)
                    {
                        isNearEasyRotBallExists = true;
                    }

                    List<int> idsWithSameGroup = LevelsManager.GetInstance().GetLevelIdsWithSameGroupAsForLevel(levelDef.Id);
                    foreach(int id in idsWithSameGroup)
                    {
                        exceptLevels.Add(id);
                    }
                }
            }            
        }

        StageDefinition stage = new StageDefinition();
        // Stored as zero-based so that it equals CurrentLevel, which GetNextOrSavedStage checks.
        stage.LevelNumber = level - 1;//from 1 to 0-based

        //first stage
        if(level <= 6)
        {
            int[] firstLevels = new int[4];
            if(level == 1)
            {
                firstLevels = new int[]{1, 4, 51, 45};
            }
            else if(level == 2)
            {
                firstLevels = new int[]{52, 87, 113, 13};
            }
            else if(level == 3)
            {
                firstLevels = new int[]{60, 10, 8, 112};
            }
            else if(level == 4)
            {
                firstLevels = new int[]{104, 7, 2, 111};
            }
            else if(level == 5)
            {
                firstLevels = new int[]{64, 5, 114, 75};
            }
            else if(level == 6)
            {
                firstLevels = new int[]{106, 84, 82, 91};
            }
            
            stage.platforms.Clear();
            for(int i = 0; i < firstLevels.Length; i++)
            {
                LevelDefinition levelDef = LevelsManager.GetInstance().GetLevelDefinition(1);

                PlatformDefinition platformDef = new PlatformDefinition();
                platformDef.PlatformId = firstLevels[i];
                
                // The integer range gives a tilt from -20 to 19 degrees.
                platformDef.PlatformAngle = UnityEngine.Random.Range(-20, 20);

                stage.platforms.Add(platformDef);

                this.UpdateLevelStat(firstLevels[i]);
            }
        }
        else
        {
            // Orders the picks from easiest to hardest before they are placed. Each comparison
            // looks up both definitions.
            selectLevels.Sort(delegate(int a, int b)
            { 
                LevelDefinition levelA = LevelsManager.GetInstance().GetLevelDefinition(a);
                LevelDefinition levelB = LevelsManager.GetInstance().GetLevelDefinition(b);

                if (levelA.Difficulty > levelB.Difficulty)
                    return 1;
                if (levelA.Difficulty < levelB.Difficulty)
                    return -1;
                return 0;
            });
            
            for (int i = 0; i < selectLevels.Count; i++)
            {
                int levelId = selectLevels[i];
                LevelDefinition levelDef = LevelsManager.GetInstance().GetLevelDefinition(levelId);

                if(levelDef != null)
                {
                    PlatformDefinition platformDef = new PlatformDefinition();

                    //Rotation
                    if(levelDef.RotationType == 0)
                    {
                        platformDef.PlatformAngle = UnityEngine.Random.Range(-179, 179);
                        if(level < 15)
                        {
                            platformDef.PlatformAngle = UnityEngine.Random.Range(-45, 45);
                        }
                        else 
                        {
                            // Each quarter of the 0 to 1 roll picks one range. For example, a roll
                            // of 0.6 gives 0 to 69 degrees.
                            float rndProb = UnityEngine.Random.Range(0f, 1f);
                            if(rndProb < 0.25f)
                            {
                                platformDef.PlatformAngle = UnityEngine.Random.Range(-179, -110);
                            }
                            else if(rndProb < 0.5f)
                            {
                                platformDef.PlatformAngle = UnityEngine.Random.Range(-70, 0);
                            }
                            else if(rndProb < 0.75f)
                            {
                                platformDef.PlatformAngle = UnityEngine.Random.Range(0, 70);
                            }
                            else 
                            {
                                platformDef.PlatformAngle = UnityEngine.Random.Range(110, 179);
                            }
                        }
                    }
                    else if(levelDef.RotationType == 1)
                    {
                        platformDef.PlatformAngle = UnityEngine.Random.Range(135, 225);
                    }
                    else if(levelDef.RotationType == 2)
                    {
                        platformDef.PlatformAngle = UnityEngine.Random.Range(-179, 179);
                    }
                    else 
                    {
                        platformDef.PlatformAngle = UnityEngine.Random.Range(-45, 45);
                    }
                    
                    platformDef.PlatformId = levelId;
                    stage.platforms.Add(platformDef);

                    this.UpdateLevelStat(levelId);
                }
            }
        }

        return stage;
    }

    public bool IsBallSkinAvailable(int _id)
    {
        return data.AvailableBallSkins.Contains(_id);
    }

    /// <summary>
    /// Adding only when absent keeps the skin list free of duplicates.
    /// </summary>
    public void SetBallSkinAvailable(int _id)
    {
        if(!IsBallSkinAvailable(_id))
        {
            data.AvailableBallSkins.Add(_id);
        }
    }

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, cut to an int.
    /// </summary>
    public static int GetTimestamp()
    {
        DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        int secs = (int)(DateTime.UtcNow - dtDateTime).TotalSeconds;
        return secs;
    }


    /// <summary>
    /// The welcome reward takes this many seconds after RewardStartTime.
    /// </summary>
    public static int RewardTime = 86400;//24 hours
    /// <summary>
    /// Does nothing until the player has given permission in RewardDialog.
    /// </summary>
    public void ScheduleRewardNotification()
    {
        if(!data.RewardPermissionReceived)
        {
            return;
        }

        // Seconds left until the reward is ready.
        int remainTime = Profile.RewardTime - (Profile.GetTimestamp() - data.RewardStartTime);
        Debug.Log("Notification dif is " + remainTime);
        
        // Schedules only while the reward is pending, started, and has more than 600 seconds left.
        // For example, a start 1000 s ago leaves 85400 s, so the first alert fires in 85,500,000
        // ms and the second two days after that.
        if(!data.RewardReceived && data.RewardStartTime > 0 && remainTime < Profile.RewardTime && remainTime > 600)//more than 10 minutes remaining
        {
            long millis = (remainTime + 100) * 1000;
            LocalNotification.SendNotification(1, millis, "Tiltmasters", "Welcome gift is ready!", new Color32(0xff, 0xff, 0xff, 255), true, true, true, "", null, "default", new LocalNotification.Action[0]);
            
            millis = (remainTime + 100 + 172800) * 1000;//+2 days
            LocalNotification.SendNotification(2, millis, "Tiltmasters", "Welcome gift is ready!", new Color32(0xff, 0xff, 0xff, 255), true, true, true, "", null, "default", new LocalNotification.Action[0]);
        }
    }

    /// <summary>
    /// Clears notifications already shown and cancels ids 1 and 2, the ids that
    /// ScheduleRewardNotification uses.
    /// </summary>
    public void ResetAllNotifications()
    {
        LocalNotification.ClearNotifications();
        LocalNotification.CancelNotification(1);
        LocalNotification.CancelNotification(2);
    }
}
