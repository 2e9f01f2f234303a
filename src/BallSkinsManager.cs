/*
 * Loads ball skin definitions once from a semicolon-separated text resource into a lazily created
 * singleton keyed by id, then answers questions about them against the player's profile.
 * InitializeManager must run before any lookup, because mSkins is only created there. Prices
 * double as unlock rules: -100 needs the no-ads purchase, -1 needs a received reward, -2 drops the
 * row at load, and any other value is a crystal cost. The Next and Prev queries split the
 * crystal-priced skins around a gem count, each sorted by ascending price.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallSkinDefinition
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string NameNormal { get; set; }
    public float Metallic { get; set; }
    public float Smoothness { get; set; }
    public int Price { get; set; }

    public Sprite GetSprite()
    {
        // Uses the same path rule as the scroll item preview and returns null when no sprite
        // exists.
        Sprite sphSprite = Resources.Load<Sprite>("Sphere/" + Name + "_prev");
        return sphSprite;
    }
}

public class BallSkinsManager
{
    static BallSkinsManager instance = null;

    /// <summary>
    /// Filled by ReadSkinsFile; if the file repeats an id, the last row wins.
    /// </summary>
    private Dictionary<int, BallSkinDefinition> mSkins;

    private BallSkinsManager() { }

    public static BallSkinsManager GetInstance()
    {
        if (instance == null)
        {
            instance = new BallSkinsManager();
        }

        return instance;
    }

    public void InitializeManager()
    {
        this.ReadSkinsFile();
    }

    private void ReadSkinsFile()
    {
        mSkins = new Dictionary<int, BallSkinDefinition>();
        TextAsset txtAssets = Resources.Load<TextAsset>("Data/BallSkins");
        string txt = txtAssets.text;

        string[] lines = txt.Split('\n');
        // Starts at 1 to skip the header line. Columns are id;name;normal
        // name;metallic;smoothness;price.
        for (int i = 1; i < lines.Length; i++)
        {
            BallSkinDefinition skinDef = new BallSkinDefinition();
            // Skips blank or near-empty lines, including the empty entry left after a closing
            // newline.
            if (lines[i].Length < 2)
                continue;
            var tokens = lines[i].Trim().Split(';');
            if (tokens.Length < 2)
                continue;
            int id = int.Parse(tokens[0]);
            string name = tokens[1];
            string normalName = tokens[2];
            // Parsing uses the current culture and throws on malformed numbers.
            int price = int.Parse(tokens[5]);
            float metallic = float.Parse(tokens[3]);
            float smooth = float.Parse(tokens[4]);
            skinDef.Id = id;
            skinDef.Price = price;
            skinDef.Name = name;
            skinDef.NameNormal = normalName;
            skinDef.Metallic = metallic;
            skinDef.Smoothness = smooth;
            // Rows priced -2 are parsed but never stored, so lookups can't find them.
            if (price == -2)
                continue;
            mSkins[id] = skinDef;
        }

        Debug.Log("Skins loaded: " + mSkins.Count);
    }

    public BallSkinDefinition GetBallSkin(int _id)
    {
        // Unknown ids return skin 1 instead of failing.
        if (mSkins.ContainsKey(_id) == true)
        {
            return mSkins[_id];
        }
        else
        {
            return mSkins[1];
        }
    }

    public Dictionary<int, BallSkinDefinition> GetAllSkins()
    {
        return mSkins;
    }

    public bool IsBallAvailable(int _id)
    {
        var skinDef = GetBallSkin(_id);
        // Premium and reward skins never compare crystals, and a free skin priced 0 is always
        // available.
        if (skinDef.Price == -100)
        {
            if (Profile.GetInstance().data.NoAdBought == true)
                return true;
        }
        else if (skinDef.Price == -1)
        {
            if (Profile.GetInstance().data.RewardReceived == true)
                return true;
        }
        else
        {
            int crystals = Profile.GetInstance().data.Crystals;
            if (crystals >= skinDef.Price)
                return true;
        }
        return false;
    }

    public void CheckForNewBall(float _prevGems)
    {
        int gems = Profile.GetInstance().data.Crystals;
        foreach(var ball in mSkins)
        {
            // Flags the profile when the crystal count crosses some skin's price, for example
            // moving from 40 to 60 with a skin priced 50. It stops at the first match, and
            // negative prices can't match while the previous count is zero or more.
            if (_prevGems < ball.Value.Price && gems >= ball.Value.Price)
            {
                Profile.GetInstance().data.HasNewBallSkins = true;
                return;
            }
        }
    }

    public List<BallSkinDefinition> GetNextBallSkin(float _gems)
    {
        List<BallSkinDefinition> ballsList = new List<BallSkinDefinition>();
        foreach(var ball in mSkins)
        {
            // The comparison is strictly greater. With 30 gems, a skin priced 30 goes to
            // GetPrevBallSkin, while skins priced 50 and 100 land here.
            if (ball.Value.Price >= 0 && ball.Value.Price > _gems)
            {
                ballsList.Add(ball.Value);
            }
        }

        // List.Sort is not stable, so skins with equal prices come back in no fixed order.
        ballsList.Sort((BallSkinDefinition _first, BallSkinDefinition _second) =>
        {
            if (_first.Price > _second.Price)
                return 1;
            if (_first.Price < _second.Price)
                return -1;
            return 0;
        });

        return ballsList;
    }

    public List<BallSkinDefinition> GetPrevBallSkin(float _gems)
    {
        List<BallSkinDefinition> ballsList = new List<BallSkinDefinition>();
        foreach (var ball in mSkins)
        {
            if (ball.Value.Price >= 0 && ball.Value.Price <= _gems)
            {
                ballsList.Add(ball.Value);
            }
        }

        ballsList.Sort((BallSkinDefinition _first, BallSkinDefinition _second) =>
        {
            if (_first.Price > _second.Price)
                return 1;
            if (_first.Price < _second.Price)
                return -1;
            return 0;
        });

        return ballsList;
    }

    public Sprite GetHiddenBallSprite()
    {
        // Loads a fixed preview resource used for a skin that has not yet been revealed.
        Sprite sphSprite = Resources.Load<Sprite>("Sphere/40_prev");
        return sphSprite;
    }
}
