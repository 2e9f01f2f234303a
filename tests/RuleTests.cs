// The rules the jobs rest on: stage generation, the data readers, skins, level physics and colour
// schemes, the reward timer, the continue countdown, the save and the purchase.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// Checks the game's rules by booting the shared Boot harness, changing fields of Boot.Data,
/// calling into Profile, the managers, LevelController and the level UI, or replaying scripted
/// input through Boot.Run, and then asserting on the resulting state and the captured printed text.
/// Stage generation reads CurrentLevel and LevelsStat from Boot.Data, so the Generate helpers
/// always rewrite both before calling Profile.GenerateStage. The data-reader test alone skips
/// Boot.Start: it points EngineHost.ResourcesPath at temporary files and restores and reinitialises
/// all three managers in its finally block. Platform difficulty and rotation expectations come from
/// the loaded level table through Def.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Reads Boot.Level on every access, so after a fresh Boot.Start it returns the new level's UI
    /// controller rather than an old one.
    /// </summary>
    static LevelUIController Ui
    {
        get { return Boot.Level.levelUiController; }
    }

    /// <summary>
    /// Keeps the stage's platform order, so a comparison with a fixed array also checks the order
    /// in which platforms were placed.
    /// </summary>
    static List<int> Ids(StageDefinition stage)
    {
        return stage.platforms.Select(p => p.PlatformId).ToList();
    }

    static LevelDefinition Def(int id)
    {
        return LevelsManager.GetInstance().GetLevelDefinition(id);
    }

    // Generates the stage after CurrentLevel with no platform used before.
    static StageDefinition Generate(int currentLevel)
    {
        Boot.Data.CurrentLevel = currentLevel;
        // An empty LevelsStat leaves only level-based rules to filter the pool; generation then
        // records its own picks here, which test 69 counts.
        Boot.Data.LevelsStat.Clear();
        return Profile.GetInstance().GenerateStage();
    }

    // Generates with every platform last used at lastUse, except the free ones, used just before.
    static StageDefinition GenerateWith(int currentLevel, int lastUse, params int[] free)
    {
        Boot.Data.CurrentLevel = currentLevel;
        Boot.Data.LevelsStat.Clear();
        // Every known platform gets a stat, so no platform counts as unused. The recency window
        // alone decides which platforms can be picked.
        foreach (int id in LevelsManager.GetInstance().GetAllLevels().Keys)
        {
            LevelsStatistic stat = new LevelsStatistic();
            stat.Id = id;
            // Example: GenerateWith(11, 2, ...) marks the free ids at 1 and all others at 2. Level
            // 12's ten-level window excludes use at 2 and later, so only the free ids stay
            // eligible.
            stat.LastUseLevel = free.Contains(id) ? lastUse - 1 : lastUse;
            Boot.Data.LevelsStat.Add(stat);
        }
        return Profile.GetInstance().GenerateStage();
    }

    [Fact]
    public void FirstSixStagesAreFixedAfterTheEarlyMix()
    {
        Boot.Start();
        // Expected ids per stage in placement order, for CurrentLevel 0 to 5. Ids keeps that
        // order, so a reordering fails the test.
        int[][] fixedIds =
        {
            new[] { 1, 4, 51, 45 }, new[] { 52, 87, 113, 13 }, new[] { 60, 10, 8, 112 },
            new[] { 104, 7, 2, 111 }, new[] { 64, 5, 114, 75 }, new[] { 106, 84, 82, 91 }
        };
        // Expected text of the printed "Difficulty dispersion" line. It is checked only for the
        // first three levels.
        string[] mix = { "4 0 0 0 0", "3 1 0 0 0", "3 1 0 0 0" };
        for (int level = 0; level < 6; level++)
        {
            StageDefinition stage = null;
            string printed = Boot.Capture(() => stage = Generate(level));
            Assert.Equal(fixedIds[level], Ids(stage));
            Assert.Equal(level, stage.LevelNumber);
            Assert.All(stage.platforms, p => Assert.InRange(p.PlatformAngle, -20, 19));
            // Exactly four stats carry this level: LevelsStat was cleared first, so each entry
            // comes from the stage just generated.
            Assert.Equal(4, Boot.Data.LevelsStat.Count(s => s.LastUseLevel == level));
            if (level < 3)
            {
                Assert.Contains("Difficulty dispersion " + mix[level], printed);
            }
        }
    }

    [Fact]
    public void DifficultyMixFollowsTheLevel()
    {
        Boot.Start();
        bool hardSeen = false;
        // Generation is random, so twenty rounds sample it. hardSeen makes sure difficulties 4 and
        // 5 really appear, so the at-most-one checks do not pass vacuously.
        for (int i = 0; i < 20; i++)
        {
            // Level 9: two or three of difficulty 1, one of 2, the rest 3.
            List<int> mid = Generate(8).platforms.Select(p => Def(p.PlatformId).Difficulty).ToList();
            int ones = mid.Count(d => d == 1);
            Assert.Equal(4, mid.Count);
            Assert.InRange(ones, 2, 3);
            Assert.Equal(1, mid.Count(d => d == 2));
            // The stage holds four platforms: some ones, exactly one 2 and the rest 3s. Two ones
            // leaves one 3; three ones leaves none.
            Assert.Equal(3 - ones, mid.Count(d => d == 3));

            // Level 10 on: at most one of 4 and one of 5, ordered from easiest to hardest.
            List<int> high = Generate(9).platforms.Select(p => Def(p.PlatformId).Difficulty).ToList();
            Assert.Equal(4, high.Count);
            Assert.InRange(high.Count(d => d == 4), 0, 1);
            Assert.InRange(high.Count(d => d == 5), 0, 1);
            // Comparing with the sorted copy requires difficulties to be non-decreasing in
            // placement order.
            Assert.Equal(high.OrderBy(d => d), high);
            hardSeen |= high.Any(d => d >= 4);
        }
        Assert.True(hardSeen);
    }

    // The stage came from the difficulty mix (not the fallback), out of the free platforms only.
    static void AssertMixedFrom(int currentLevel, int lastUse, int[] free)
    {
        StageDefinition stage = null;
        string printed = Boot.Capture(() => stage = GenerateWith(currentLevel, lastUse, free));
        // "conditions failed" in the printed output marks the fallback path. Its absence shows the
        // mix was met from the free set.
        Assert.DoesNotContain("conditions failed", printed);
        Assert.Equal(4, stage.platforms.Count);
        // Every chosen id must be one of the free ids. Ids that were used recently would fall
        // outside the set.
        Assert.Subset(new HashSet<int>(free), new HashSet<int>(Ids(stage)));
    }

    [Fact]
    public void RecentTooEarlyAndSameGroupPlatformsAreLeftOut()
    {
        Boot.Start();
        // Enough of each difficulty for any mix, none grouped, none too early.
        int[] spread = { 3, 16, 34, 12, 39, 18, 46 };
        for (int i = 0; i < 10; i++)
        {
            // Below level 20 a platform used within 10 levels is left out (level 12: used at 2 on).
            AssertMixedFrom(11, 2, spread);
            // From level 20 the window is 6 levels (level 20: used at 14 on).
            AssertMixedFrom(19, 14, spread);
            // 55 and 56 share group 4: a stage takes one of them.
            List<int> grouped = Ids(GenerateWith(11, 2, 3, 55, 56, 18, 46));
            // Either one of the grouped pair or neither may appear, but never both.
            Assert.False(grouped.Contains(55) && grouped.Contains(56));
        }
        // At level 20 platform 19 (min level 25) is too early, 68 (min level 15) is not.
        Assert.Equal(new[] { 3, 12, 16 }, Ids(GenerateWith(19, 14, 3, 12, 16, 19)).OrderBy(id => id));
        Assert.Equal(new[] { 3, 12, 16, 68 }, Ids(GenerateWith(19, 14, 3, 12, 16, 68)).OrderBy(id => id));
    }

    [Fact]
    public void AngleFollowsRotationType()
    {
        Boot.Start();
        bool wideSeen = false;
        // 1: free (type 0), 28: upside down (1), 61: any (2), 4: small (3).
        for (int i = 0; i < 30; i++)
        {
            // CurrentLevel 13 is level 14, still below 15, so the free platform stays narrow. The
            // free ids were last used at 3, outside the ten-level window.
            foreach (PlatformDefinition p in GenerateWith(13, 4, 1, 28, 61, 4).platforms)
            {
                int a = p.PlatformAngle;
                switch (Def(p.PlatformId).RotationType)
                {
                    case 0:
                    // Type 3 shares the narrow range of type 0 at this level.
                    case 3:
                        Assert.InRange(a, -45, 44);
                        break;
                    case 1:
                        Assert.InRange(a, 135, 224);
                        break;
                    default:
                        Assert.InRange(a, -179, 178);
                        break;
                }
            }
            // From level 15 a free platform turns further but keeps clear of plus and minus 90.
            StageDefinition late = GenerateWith(14, 5, 1, 28, 61, 4);
            int free = late.platforms.Single(p => p.PlatformId == 1).PlatformAngle;
            // The allowed bands leave out -110 to -71 and 70 to 109, which keeps about twenty
            // degrees clear on each side of plus and minus 90.
            Assert.True(free >= -179 && free <= -111 || free >= -70 && free <= 69 || free >= 110 && free <= 178, "angle " + free);
            // Without this flag, a run that only produced narrow angles would still pass the band
            // check.
            wideSeen |= free < -45 || free > 44;
            // The small-rotation type keeps the narrow range even after level 15.
            Assert.InRange(late.platforms.Single(p => p.PlatformId == 4).PlatformAngle, -45, 44);
        }
        Assert.True(wideSeen);
    }

    [Fact]
    public void SavedStageIsReusedOnlyForItsLevel()
    {
        Boot.Start();
        Profile profile = Profile.GetInstance();
        Boot.Data.CurrentLevel = 12;
        // The first call generates the stage and stores it; 178 then gets the same instance back
        // while the level is unchanged.
        StageDefinition stage = profile.GetNextOrSavedStage();
        Assert.Equal(12, stage.LevelNumber);
        Assert.Equal(4, stage.platforms.Count);
        Assert.Same(stage, profile.GetNextOrSavedStage());
        // The save file holds the stored stage as JSON, so the stage survives a restart.
        Assert.Contains("\"LevelNumber\":12", File.ReadAllText(Path.Combine(Boot.DataPath, "main.dat")));

        Boot.Data.CurrentLevel = 13;
        // A changed CurrentLevel no longer matches the saved stage, so a new stage is generated.
        Assert.Equal(13, profile.GetNextOrSavedStage().LevelNumber);
        Boot.Data.StageDef.platforms.Clear();
        // An emptied saved platform list is also regenerated, even though the level still matches.
        Assert.Equal(4, profile.GetNextOrSavedStage().platforms.Count);
    }

    [Fact]
    public void DataReadersSkipBadLinesAndFallBackToSkinOne()
    {
        // Kept so the finally block can point the managers back at the normal resources.
        string old = EngineHost.ResourcesPath;
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-res-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Data"));
        // Rows: header, a full row with empty settings, a blank line, a row with three fields and
        // a row with seven fields. Test 224 shows that only the eight-field rows are loaded.
        File.WriteAllText(Path.Combine(dir, "Data", "Levels.txt"),
            "id;file;difficulty;rotation;first;group;settings;min_level\r\n" +
            "1;Platform_1;1;0;1;0;;0\r\n" +
            "\r\n" +
            "2;Platform_2;3\r\n" +
            "3;Platform_3;1;0;0;0;\r\n" +
            "5;Platform_5;4;2;0;7;{\"1\":{\"act\":\"move\"}};8\r\n");
        // The three-field row and the blank line are dropped, which leaves schemes 0 and 1. Index
        // 2 then throws.
        File.WriteAllText(Path.Combine(dir, "Data", "ColorSchemesFinal.txt"),
            "gradient;platform;main_light;point_light;ui;inverse;dynamic\n" +
            "000000-0 FFFFFF-100;FF0000;FFFFFF;FFFFFF;FFFFFF;0;00FF00\n" +
            "FF0000;00FF00;0000FF\n" +
            "\n" +
            "FFFFFF-0 000000-100;0000FF;FFFFFF;FFFFFF;000000;1;FF0000\n");
        // The blank line, the "end" line and the negative-price row 90 are all missing from the
        // loaded skins, as test 237 shows.
        File.WriteAllText(Path.Combine(dir, "Data", "BallSkins.txt"),
            "id;name;name_normal;metallic;smoothness;price\n" +
            "1;Ball_White;Ball_White_normal;0;0.5;0\n" +
            "\n" +
            "end\n" +
            "2;Ball_Red;Ball_Red_normal;0.25;0.6;10\n" +
            "90;Ball_Unreleased;Ball_Unreleased_normal;0;0.5;-2\n");
        try
        {
            EngineHost.Reset();
            EngineHost.ResourcesPath = dir;
            LevelsManager levels = LevelsManager.GetInstance();
            ColorSchemesManager schemes = ColorSchemesManager.GetInstance();
            BallSkinsManager skins = BallSkinsManager.GetInstance();
            levels.InitializeManager();
            schemes.InitializeManager();
            skins.InitializeManager();

            Assert.Equal(new[] { 1, 5 }, levels.GetAllLevels().Keys.OrderBy(id => id));
            Assert.True(levels.GetLevelDefinition(1).UseForFirstLevels);
            LevelDefinition five = levels.GetLevelDefinition(5);
            Assert.False(five.UseForFirstLevels);
            Assert.Equal(new object[] { "Platform_5", 4, 2, 7, "{\"1\":{\"act\":\"move\"}}", 8 },
                new object[] { five.FileName, five.Difficulty, five.RotationType, five.Group, five.SettingsJson, five.MinLevel });

            Assert.Equal(new Color(1f, 0f, 0f, 1f), schemes.GetColorSceheme(0).PlatformColor);
            Assert.Equal(new Color(0f, 0f, 1f, 1f), schemes.GetColorSceheme(1).PlatformColor);
            Assert.True(schemes.GetColorSceheme(1).InverseBg);
            // The gradient key suffixes 0 and 100 turn into key times 0 and 1.
            Assert.Equal(new[] { 0f, 1f }, schemes.GetColorSceheme(1).BgGradient.colorKeys.Select(k => k.time));
            Assert.Throws<ArgumentOutOfRangeException>(() => schemes.GetColorSceheme(2));

            Assert.Equal(new[] { 1, 2 }, skins.GetAllSkins().Keys.OrderBy(id => id));
            Assert.Equal(0.25f, skins.GetBallSkin(2).Metallic);
            Assert.Equal(10, skins.GetBallSkin(2).Price);
            Assert.Equal(1, skins.GetBallSkin(90).Id);
            // Unknown ids, including the dropped 90, fall back to skin 1.
            Assert.Equal(1, skins.GetBallSkin(42).Id);
        }
        finally
        {
            // Restores the path, resets and reloads all three managers from the normal files
            // before deleting the folder, so later tests see the usual data.
            EngineHost.ResourcesPath = old;
            EngineHost.Reset();
            LevelsManager.GetInstance().InitializeManager();
            ColorSchemesManager.GetInstance().InitializeManager();
            BallSkinsManager.GetInstance().InitializeManager();
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void SkinAvailabilityByPriceAndNextPreviousLists()
    {
        Boot.Start();
        BallSkinsManager skins = BallSkinsManager.GetInstance();
        SaveData d = Boot.Data;
        d.Crystals = 10;
        // 1 free, 2 costs 10, 3 costs 25, 8 premium, 86 the reward.
        Assert.True(skins.IsBallAvailable(1));
        // Skin 2 costs exactly 10 and 10 crystals unlock it, so the price limit is inclusive; at 9
        // crystals (test 269) it locks again.
        Assert.True(skins.IsBallAvailable(2));
        Assert.False(skins.IsBallAvailable(3));
        Assert.False(skins.IsBallAvailable(8));
        Assert.False(skins.IsBallAvailable(86));
        d.Crystals = 9;
        d.NoAdBought = true;
        Assert.False(skins.IsBallAvailable(2));
        // NoAdBought unlocks the premium skin only; the reward skin still needs RewardReceived.
        Assert.True(skins.IsBallAvailable(8));
        Assert.False(skins.IsBallAvailable(86));
        d.NoAdBought = false;
        d.RewardReceived = true;
        Assert.False(skins.IsBallAvailable(8));
        Assert.True(skins.IsBallAvailable(86));

        // Skins priced above 10, in ascending price order.
        Assert.Equal(new[] { 25, 50, 100, 200, 350 }, skins.GetNextBallSkin(10).Select(s => s.Price));
        // Skins priced at 10 or below, including the two free ones. Ids are sorted on both sides
        // because their order is not fixed.
        Assert.Equal(new[] { 0, 0, 10 }, skins.GetPrevBallSkin(10).Select(s => s.Price));
        Assert.Equal(new[] { 1, 48, 2 }.OrderBy(id => id), skins.GetPrevBallSkin(10).Select(s => s.Id).OrderBy(id => id));
    }

    [Fact]
    public void GravityAndSpinLimitByLevel()
    {
        Boot.Start();
        LevelController level = Boot.Level;
        // Current level, gravity, spin limit.
        float[,] table =
        {
            { 0, -25f, 15f }, { 10, -25f, 15f }, { 40, -26f, 15.6f }, { 110, -28.3333f, 17f },
            { 135, -29.1667f, 17f }, { 310, -35f, 17f }, { 340, -35f, 17f }
        };
        for (int i = 0; i < table.GetLength(0); i++)
        {
            Boot.Data.CurrentLevel = (int)table[i, 0];
            Assert.Equal(table[i, 1], level.GetGravityForLevel(), 3);
            Assert.Equal(table[i, 2], level.GetAngularVelocityForLevel(), 3);
        }
        Boot.Data.CurrentLevel = 40;
        // PrepareNextStage writes the level's gravity into Physics.gravity, not only the value the
        // getter returns.
        level.PrepareNextStage();
        Assert.Equal(-26f, Physics.gravity.y, 3);
    }

    [Fact]
    public void ColourSchemeIsKeptForThreeLevels()
    {
        Boot.Start();
        SaveData d = Boot.Data;
        // Every third level takes a new scheme, never the one it replaces.
        for (int level = 1; level <= 60; level++)
        {
            int before = d.CurrentColorScheme;
            d.CurrentLevel = level;
            Boot.Level.PrepareNextStage();
            if (level % 3 == 0)
            {
                Assert.NotEqual(before, d.CurrentColorScheme);
            }
            else
            {
                Assert.Equal(before, d.CurrentColorScheme);
            }
            Assert.Equal(level - level % 3, d.PreviosColorSchemeStage);
        }
        ColorSchemeDefinition scheme = ColorSchemesManager.GetInstance().GetColorSceheme(d.CurrentColorScheme);
        // The camera background gets the same gradient object as the current scheme, not a copy.
        Assert.Same(scheme.BgGradient, Camera.main.GetComponent<CALRIRO.GradientBackground>().Gradient);
    }

    [Fact]
    public void RewardTimerCountsDownThenOffersTheClaim()
    {
        Boot.Start();
        Boot.Run("click AcceptButton");
        // This leaves 3725 seconds, that is 1h 2m 5s. Each label allows one second less because
        // the clock can tick before it is read.
        Boot.Data.RewardStartTime = Profile.GetTimestamp() - Profile.RewardTime + 3725;
        // Refreshes the icon for the new start time so that the click reaches it.
        Ui.UpdateRewardIcon();
        Boot.Run("click RewardIcon", "wait 0.1");
        Assert.True(Ui.RewardDialog.gameObject.activeSelf);
        Assert.Contains(Ui.RewardDialog.TimerLabel.text, new[] { "1h 2m 5s", "1h 2m 4s" });
        Assert.Contains(Ui.RewardTimerLabel.text, new[] { "1:02:05", "1:02:04" });
        Assert.False(Ui.RewardParticles.activeSelf);

        // Five seconds past the reward time, the next UI update after the wait clears the dialog
        // timer and shows CLAIM.
        Boot.Data.RewardStartTime = Profile.GetTimestamp() - Profile.RewardTime - 5;
        Boot.Run("wait 0.1");
        Assert.Equal(string.Empty, Ui.RewardDialog.TimerLabel.text);
        Assert.Equal("CLAIM", Ui.RewardTimerLabel.text);
        Assert.True(Ui.RewardParticles.activeSelf);
    }

    [Fact]
    public void RewardIsClaimedOnlyWhenStartedElapsedAndUnclaimed()
    {
        Boot.Start();
        Boot.Run("click AcceptButton");
        SaveData d = Boot.Data;
        int elapsed = Profile.GetTimestamp() - Profile.RewardTime - 5;
        // Not started, not elapsed, already received: each opens the dialog and grants nothing (the
        // icon is hidden in two of these, so its handler is called).
        int[] starts = { 0, Profile.GetTimestamp() - 60, elapsed };
        for (int i = 0; i < starts.Length; i++)
        {
            d.RewardStartTime = starts[i];
            d.RewardReceived = i == 2;
            Ui.RewardButtonClicked();
            Assert.True(Ui.RewardDialog.gameObject.activeSelf);
            // The flag is unchanged in every case, so nothing was granted.
            Assert.Equal(i == 2, d.RewardReceived);
            Boot.Run("click CloseButton");
            Assert.False(Ui.RewardDialog.gameObject.activeSelf);
        }
        // Skin 86 is the reward skin, so it is not yet current after the refused attempts.
        Assert.NotEqual(86, d.CurrentBallSkin);

        d.RewardReceived = false;
        Ui.UpdateRewardIcon();
        string printed = Boot.Run("click RewardIcon");
        Assert.True(d.RewardReceived);
        Assert.Contains("Reward collected", printed);
        Assert.False(Ui.RewardDialog.gameObject.activeSelf);
        // The skin switch and the skin dialog come only after the wait, not at the moment of the
        // claim.
        Boot.Run("wait 2");
        Assert.Equal(86, d.CurrentBallSkin);
        Assert.True(Ui.BallSkinDialog.gameObject.activeSelf);
    }

    [Fact]
    public void ContinueCountsDownTenSecondsThenRestartOnly()
    {
        Boot.Start();
        // Starting and then touching the bottom plane fails the stage. While the missing "Show
        // restarrt button" line shows that the countdown path was taken.
        string printed = Boot.Run("click AcceptButton", "click StartButton", "touch StartTrigger", "touch BottomPlane", "wait 0.1");
        StageFailedDialog failed = Ui.StageFailedScreen;
        Assert.True(failed.gameObject.activeSelf);
        Assert.DoesNotContain("Show restarrt button", printed);
        Assert.Equal("10", failed.ContinueTimerText.text);
        Assert.False(failed.restartButton.interactable);

        // About a second in, the restart button comes in.
        Boot.Run("wait 1.5");
        Assert.Equal("9", failed.ContinueTimerText.text);
        Assert.True(failed.restartButton.interactable);
        Assert.Equal(1f, failed.restartButton.transform.localScale.x, 2);
        Assert.True(failed.ContinueButton.gameObject.activeSelf);

        // After eleven seconds in all, the timer shows 0, continue is hidden and restart stays
        // available.
        Boot.Run("wait 9.5");
        Assert.Equal("0", failed.ContinueTimerText.text);
        Assert.False(failed.ContinueButton.gameObject.activeSelf);
        Assert.True(failed.restartButton.interactable);

        // With no rewarded video loaded there is no countdown: restart at once.
        Boot.Run("click RestartButton", "wait 1");
        // Zero rewarded videos loaded takes the path that prints the restart message and skips the
        // countdown.
        Boot.Level.AdvManager.RewardedLoaded = 0;
        printed = Boot.Run("touch StartTrigger", "touch BottomPlane", "wait 0.1");
        Assert.True(failed.gameObject.activeSelf);
        Assert.Contains("Show restarrt button", printed);
        Assert.False(failed.ContinueButton.gameObject.activeSelf);
        Assert.True(failed.restartButton.interactable);
    }

    [Fact]
    public void SaveWrittenOnFocusLossIsReadOnNextStart()
    {
        Boot.Start();
        SaveData d = Boot.Data;
        d.CurrentLevel = 60;
        Boot.Level.PrepareNextStage();
        string platforms = Boot.Level.GetPlatformsList();
        d.Crystals = 77;
        d.CurrentBallSkin = 2;
        // Losing focus writes the save into Boot.DataPath, which the next start reads back.
        Boot.Run("focus off");

        // The restart reads the same data path. The stage after CurrentLevel 60 is 61, and it
        // reuses the platform list shown before.
        string printed = Boot.Start(Boot.DataPath);
        Assert.Equal(60, Boot.Data.CurrentLevel);
        Assert.Equal(77, Boot.Data.Crystals);
        Assert.Equal(2, Boot.Data.CurrentBallSkin);
        Assert.Contains("Start stage, {level: 61, platforms: " + platforms, printed);
        Assert.Equal("Stage 61", Ui.labelGlobalLevel.text);
        // Level 60 spin: 15 + 50 × 0.02 = 16. Gravity: -25 - 50/30.
        Assert.Equal(16f, Boot.Level.ball.GetComponent<Rigidbody>().maxAngularVelocity, 3);
        Assert.Equal(-25f - 50f / 30f, Physics.gravity.y, 3);
    }

    [Fact]
    public void PurchaseWithAReceiptIsRefusedAndLeavesAdsOn()
    {
        Boot.Start();
        Boot.Run("click AcceptButton", "click RemoveAdButton");
        PurchaseDialog dialog = Ui.PurchaseDialog;
        string printed;
        try
        {
            // The flag is reset in finally so that later tests see the store's usual answer even
            // if this run throws.
            StoreStandIn.AnswersPaid = true;
            printed = Boot.Run("click AcceptButton", "wait 0.1");
        }
        finally
        {
            StoreStandIn.AnswersPaid = false;
        }
        Assert.Contains("Invalid receipt, not unlocking content", printed);
        // The refused receipt unlocks nothing: ads stay on, no new skins are flagged, and the
        // dialog stays open with its button enabled.
        Assert.False(Boot.Data.NoAdBought);
        Assert.False(Boot.Data.HasNewBallSkins);
        Assert.True(dialog.AcceptButton.interactable);
        Assert.True(dialog.gameObject.activeSelf);
    }
}
