/*
 * Loads level definitions from the semicolon-separated text resource Data/Levels into a dictionary
 * keyed by id, then answers lookup and random-pick queries over it. One lazily created instance is
 * shared through GetInstance. InitializeManager must run before any query, since mLevels is only
 * created there. The random pickers collect the eligible ids and pick one uniformly with
 * UnityEngine.Random, returning null when none qualify.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelDefinition
{
	public int Id { get; set; }
	public string FileName { get; set; }
	public int Difficulty { get; set; }
	public int RotationType { get; set; }
	public int Group { get; set; }
	public string SettingsJson { get; set; }
	public bool UseForFirstLevels { get; set; }
	public bool DisableForFirstLevels { get; set; }
	public int MinLevel { get; set; }

	public string GetFilePath()
	{
		// Example: a FileName of "a" gives "Levels/a".
		return "Levels/" + FileName;
	}
}

public class LevelsManager
{
	static LevelsManager instance = null;
	Dictionary<int, LevelDefinition> mLevels;

	LevelsManager()
	{
	}

	public static LevelsManager GetInstance()
	{
		if (instance == null)
		{
			instance = new LevelsManager();
		}
		return instance;
	}

	public void InitializeManager()
	{
		ReadLevelsFile();
	}

	void ReadLevelsFile()
	{
		// A repeated load replaces the whole dictionary.
		mLevels = new Dictionary<int, LevelDefinition>();
		TextAsset txt = Resources.Load<TextAsset>("Data/Levels");
		// Row 0 is skipped as a header. Trim later removes a trailing '\r' left by Windows line
		// endings.
		string[] lines = txt.text.Split('\n');
		for (int i = 1; i < lines.Length; i++)
		{
			LevelDefinition level = new LevelDefinition();
			// Blank or very short lines and rows with fewer than 8 fields are skipped, but a
			// non-numeric number field makes int.Parse throw and ends the load.
			if (lines[i].Length < 10)
			{
				continue;
			}
			// Columns are id;file;difficulty;rotation;first-levels flag;group;settings;min level.
			// A first-levels flag of 1 marks a level for the first stages' easy picks.
			string[] values = lines[i].Trim().Split(';');
			if (values.Length < 8)
			{
				continue;
			}
			int id = int.Parse(values[0]);
			string fileName = values[1];
			int difficulty = int.Parse(values[2]);
			int rotationType = int.Parse(values[3]);
			int useForFirstLevels = int.Parse(values[4]);
			int group = int.Parse(values[5]);
			string settingsJson = values[6];
			int minLevel = int.Parse(values[7]);

			level.Id = id;
			level.FileName = fileName;
			level.Difficulty = difficulty;
			level.RotationType = rotationType;
			level.UseForFirstLevels = useForFirstLevels == 1;
			level.Group = group;
			level.SettingsJson = settingsJson;
			level.MinLevel = minLevel;
			// When ids repeat, the later row replaces the earlier one.
			mLevels[id] = level;
		}
		Debug.Log("Levels loaded: " + mLevels.Count);
	}

	/// <summary>
	/// Returns null when nothing matches. Both exclude lists must be non-null. With
	/// _justMarkedForFirst set, only levels whose UseForFirstLevels is true qualify.
	/// </summary>
	public LevelDefinition GetRandomLevelDefinitionForDifficulty(int _difficulty, List<int> _exclude1, List<int> _exclude2, bool _justMarkedForFirst)
	{
		List<int> list = new List<int>();
		foreach (var item in mLevels)
		{
			if (_justMarkedForFirst && !item.Value.UseForFirstLevels) continue;

			if (item.Value.Difficulty == _difficulty && !_exclude1.Contains(item.Key) && !_exclude2.Contains(item.Key))
			{
				list.Add(item.Key);
			}
		}
		if (list.Count > 0)
		{
			int rand = UnityEngine.Random.Range(0, list.Count);
			int selectedId = list[rand];
			return mLevels[selectedId];
		}
		return null;
	}

	public LevelDefinition GetRandomLevelDefinition(List<int> _exclude1, List<int> _exclude2, bool _noDifficult)
	{
		List<int> list = new List<int>();
		foreach (var item in mLevels)
		{
			if (!_exclude1.Contains(item.Key) && !_exclude2.Contains(item.Key))
			{
				// Difficulties 4 and 5 count as difficult, and only _noDifficult drops them. Every
				// other difficulty is always eligible.
				if(item.Value.Difficulty == 4 || item.Value.Difficulty == 5)
				{
					if(!_noDifficult)
					{
						list.Add(item.Key);
					}
				}
				else
				{
					list.Add(item.Key);
				}
			}
		}
		if (list.Count > 0)
		{
			int rand = UnityEngine.Random.Range(0, list.Count);
			int selectedId = list[rand];
			return mLevels[selectedId];
		}
		return null;
	}

	public LevelDefinition GetLevelDefinition(int _id)
	{
		if (mLevels.ContainsKey(_id))
		{
			return mLevels[_id];
		}
		return null;
	}

	public List<int> GetLevelIdsWithSameGroupAsForLevel(int _levelId)
	{
		List<int> list = new List<int>();
		if (mLevels.ContainsKey(_levelId))
		{
			int group = mLevels[_levelId].Group;
			// Group 0 means ungrouped and yields an empty list, as does an unknown id. The result
			// never contains _levelId itself.
			if (group == 0) return list;

			foreach (var item in mLevels)
			{
				if (item.Key == _levelId) continue;

				if (item.Value.Group == group)
				{
					list.Add(item.Key);
				}
			}
		}
		return list;
	}

	public Dictionary<int, LevelDefinition> GetAllLevels()
	{
		// Returns the manager's own dictionary, so any change made through it affects every later
		// query.
		return mLevels;
	}
}
