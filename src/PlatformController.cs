/*
 * Builds and drives one level platform from a prefab instance. PreparePlatform must run first: it
 * reads the level's optional JSON settings, rotates the platform and locates its named children.
 * It then turns "BonusPoint", "BoxPoint" and "Dynamic" children into bonus positions, reward boxes
 * and endlessly tweened obstacles, and applies per-level materials. Dynamic obstacles are kept in
 * a list so the collider toggles reach them too. Particle effects are created lazily by the
 * Prepare methods and stay inactive until the matching Play method runs.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class PlatformController : MonoBehaviour
{
	// ------------------------------------------------------------
	// PROPERTIES
	// ------------------------------------------------------------
	public GameObject Platform { get; set; }
	public GameObject StartTrigger { get; set; }
	public GameObject FinishTrigger { get; set; }
	public GameObject ShadowPlane { get; set; }
	public GameObject ShadowTrigger { get; set; }
	public string LevelName { get; set; }
	public int LevelId { get; set; }


	// ------------------------------------------------------------
	// LOCAL
	// ------------------------------------------------------------
	private List<GameObject> mDynamicObjects = new List<GameObject>();
	/// <summary>
	/// BonusPoint marker positions, lowered by 0.2 units, collected during PreparePlatform.
	/// </summary>
	private List<Vector3> mBonusPoints = new List<Vector3>();
	/// <summary>
	/// Stays null until PrepareBonuses runs; once it is non-null, later calls return early.
	/// </summary>
	private List<GameObject> mBonusGems;
	/// <summary>
	/// Shared by the FinalParticles and PlatformParticles prepare and play pairs, so whichever
	/// prepare runs first creates it.
	/// </summary>
	private GameObject mFinalParticles;
	private GameObject mFinalParticles2;
	private GameObject mBallParticles;
	private ColorSchemeDefinition mColorScheme;
	/// <summary>
	/// Yaw passed to PreparePlatform; ResetForReplayStage restores it as the whole local rotation.
	/// </summary>
	private float mDefaultAngle;

	private Texture mTextureAO;
	private Texture mTextureShadow;
	
	/// <summary>
	/// Parsed level settings, keyed by dynamic object id; left null when the level's settings text
	/// is empty.
	/// </summary>
	private JsonData mSettings;


	// ------------------------------------------------------------
	// MONOBEHAVIOR METHODS
	// ------------------------------------------------------------
	void Start()
	{
	}
	
	void Update()
	{
	}

	public void PreparePlatform(float _angle, string _levelName, int _levelId, ColorSchemeDefinition _csd)
	{
		// Settings are parsed before the child scan below, because InitDynamicObject reads
		// mSettings to choose each Dynamic child's animation.
		LevelDefinition ld = LevelsManager.GetInstance().GetLevelDefinition(_levelId);
		if (ld.SettingsJson.Length > 0)
		{
			mSettings = JsonMapper.ToObject(ld.SettingsJson);
		}

		mDefaultAngle = _angle;
		LevelName = _levelName;
		LevelId = _levelId;
		mColorScheme = _csd;

		// old * rot applies the yaw about the platform's own up axis, on top of the rotation the
		// prefab already has.
		Quaternion rot = Quaternion.AngleAxis(mDefaultAngle, Vector3.up);
		Quaternion old = transform.rotation;
		transform.rotation = old * rot;

		// Each of these children must exist; Find returns null otherwise, and reading .gameObject
		// then throws.
		Platform = transform.Find("Platform").gameObject;
		FinishTrigger = transform.Find("FinishTrigger").gameObject;
		StartTrigger = transform.Find("StartTrigger").gameObject;
		ShadowPlane = transform.Find("ShadowPlane").gameObject;
		ShadowTrigger = transform.Find("ShadowTrigger").gameObject;
		StartTrigger.GetComponent<MeshRenderer>().enabled = false;
		StartTrigger.transform.localPosition = new Vector3(0, 0.5f, 0);

		// platform collider
		PhysicMaterial mat = Resources.Load("Materials/PlatformPhysMaterial") as PhysicMaterial;
		Platform.GetComponent<MeshCollider>().material = mat;
		Platform.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		ShadowPlane.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

		// scan children and build platform
		foreach (Transform t in this.transform)
		{
			if (t.gameObject.name.IndexOf("BonusPoint") >= 0)
			{
				t.gameObject.GetComponent<MeshRenderer>().enabled = false;
				AddBonusPoint(t.gameObject.transform.position - new Vector3(0, 0.2f, 0));
				continue;
			}
			if (t.gameObject.name.IndexOf("Pillar") >= 0)
			{
				continue;
			}
			if (t.gameObject.name.IndexOf("BoxPoint") >= 0)
			{
				t.gameObject.GetComponent<MeshRenderer>().enabled = false;
				AddBoxPoint(t.gameObject.transform.position - new Vector3(0, 0.2f, 0));
				continue;
			}
			if (t.gameObject.name.IndexOf("Dynamic") >= 0)
			{
				// The id is read from character 8 onward, e.g. "Dynamic_12" gives "12", which is
				// the key looked up in the settings. int.Parse throws if that remainder is not a
				// number.
				string id = t.gameObject.name.Substring(8);
				int idInt = int.Parse(id);
				InitDynamicObject(t.gameObject, id);
				t.gameObject.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
			}
		}

		// The position is set before parenting, so the collider keeps world position (0, -0.1, 0)
		// whatever the platform's transform is.
		GameObject starter = (GameObject)Instantiate(Resources.Load("Prefabs/StartCollider"));
		starter.name = "StartCollider";
		starter.transform.position = new Vector3(0, -0.1f, 0);
		starter.transform.parent = this.transform;

		// Needs LevelName and mColorScheme, which are set above.
		ApplyMaterials();
	}

	/// <summary>
	/// Copies of the shared materials are made so per-level colours and textures don't alter the
	/// asset itself. Textures are loaded from Resources by the names "Levels/&lt;LevelName&gt;_ao"
	/// and "Levels/&lt;LevelName&gt;_shadow".
	/// </summary>
	public void ApplyMaterials()
	{
		// platform
		Material platformMat = Resources.Load("Materials/PlatformMaterial") as Material;
		Material mp = new Material(platformMat);
		mp.color = mColorScheme.PlatformColor;

		mTextureAO = Resources.Load<Texture>("Levels/" + LevelName + "_ao");
		// The occlusion texture also serves as the main texture, so the baked shading is tinted by
		// the scheme's platform colour.
		mp.SetTexture("_OcclusionMap", mTextureAO);
		mp.SetTexture("_MainTex", mTextureAO);
		Platform.GetComponent<MeshRenderer>().material = mp;

		// shadow
		Material shadowMat = Resources.Load("Materials/ShadowMaterial") as Material;
		Material ms = new Material(shadowMat);

		mTextureShadow = Resources.Load<Texture>("Levels/" + LevelName + "_shadow");
		ms.SetTexture("_MainTex", mTextureShadow);
		// Alpha 110 of 255 makes the shadow about 43 percent opaque.
		ms.color = new Color32(255, 255, 255, 110);
		ShadowPlane.GetComponent<MeshRenderer>().material = ms;
	}

	/// <summary>
	/// Gives a dynamic child its own tinted material and the platform physics material. If the
	/// settings hold an entry under its id, it also gets a looping tween. The object is registered
	/// even without an entry, so the collider toggles still reach it.
	/// </summary>
	public void InitDynamicObject(GameObject _go, string _id)
	{
		// material
		string path = "Levels/" + LevelName + "_dynamic_" + _id + "_ao";
		Texture tex = Resources.Load<Texture>(path);
		Material platformMat = Resources.Load("Materials/PlatformMaterial") as Material;
		Material mp = new Material(platformMat);
		mp.color = mColorScheme.DynamicColor;
		mp.SetTexture("_MainTex", tex);
		mp.SetTexture("_OcclusionMap", tex);
		_go.GetComponent<MeshRenderer>().material = mp;

		// collider
		PhysicMaterial mat = Resources.Load("Materials/PlatformPhysMaterial") as PhysicMaterial;
		_go.GetComponent<MeshCollider>().material = mat;

		// movement/rotation
		if (mSettings != null && mSettings.ContainsKey(_id))
		{
			string type = mSettings[_id]["act"].ToString();
			if (type == "move")
			{
				string axis = mSettings[_id]["axis"].ToString();
				float val = float.Parse(mSettings[_id]["val"].ToString());
				float time = float.Parse(mSettings[_id]["time"].ToString());

				float delay = 0.0f;
				if (mSettings[_id].ContainsKey("delay"))
				{
					delay = float.Parse(mSettings[_id]["delay"].ToString());
				}

				float pause = 0.0f;
				if (mSettings[_id].ContainsKey("pause"))
				{
					pause = float.Parse(mSettings[_id]["pause"].ToString());
				}

				InitDynamicMove(_go, axis, val, time, pause, delay);
			}

			if(type == "rotateLoop") {
				string axis = mSettings[_id]["axis"].ToString();
				float time = float.Parse(mSettings[_id]["time"].ToString());

				float delay = 0.0f;
				if (mSettings[_id].ContainsKey("delay"))
				{
					delay = float.Parse(mSettings[_id]["delay"].ToString());
				}

				InitDynamicRotation(_go, axis, time, delay);
			}

			if (type == "rotate")
			{
				string axis = mSettings[_id]["axis"].ToString();
				float angle = float.Parse(mSettings[_id]["val"].ToString());
				float time = float.Parse(mSettings[_id]["time"].ToString());

				float delay = 0.0f;
				if (mSettings[_id].ContainsKey("delay"))
				{
					delay = float.Parse(mSettings[_id]["delay"].ToString());
				}

				float pause = 0.0f;
				if (mSettings[_id].ContainsKey("pause"))
				{
					pause = float.Parse(mSettings[_id]["pause"].ToString());
				}

				InitDynamicRotation(_go, axis, angle, time, pause, delay);
			}
		}

		mDynamicObjects.Add(_go);
	}

	/// <summary>
	/// Runs an endless out, hold, back cycle along one local axis. delayedCall fires at start
	/// (setOnCompleteOnStart) and then every (time + pause) * 2 seconds, each time starting a fresh
	/// sequence. With time 1 and pause 0.5, the sequence lasts 2.5 s in a 3 s period, leaving 0.5 s
	/// at rest. _delay only postpones the first cycle, and any other axis string adds no tween.
	/// </summary>
	public void InitDynamicMove(GameObject _go, string _axis, float _val, float _time, float _pause, float _delay)
	{
		// Captured once so every cycle returns to the original spot instead of drifting.
		Vector3 startPos = _go.transform.localPosition;
		if (_axis == "x")
		{
			LeanTween.delayedCall(_go, (_time + _pause) * 2, ()=>{
				LeanTween.sequence(true).append(LeanTween.moveLocalX(_go, startPos.x - _val, _time).setEaseOutSine())
										.append(LeanTween.moveLocalX(_go, startPos.x - _val, _pause).setEaseOutSine())
										.append(LeanTween.moveLocalX(_go, startPos.x, _time).setEaseOutSine());
			}).setRepeat(-1).setDelay(_delay).setOnCompleteOnStart(true);
		} else if (_axis == "y")
		{
			LeanTween.delayedCall(_go, (_time + _pause) * 2, ()=>{
				LeanTween.sequence(true).append(LeanTween.moveLocalZ(_go, startPos.z + _val, _time).setEaseOutSine())
										.append(LeanTween.moveLocalZ(_go, startPos.z + _val, _pause).setEaseOutSine())
										.append(LeanTween.moveLocalZ(_go, startPos.z, _time).setEaseOutSine());
			}).setRepeat(-1).setDelay(_delay).setOnCompleteOnStart(true);
		} else if (_axis == "z")
		{
			LeanTween.delayedCall(_go, (_time + _pause) * 2, ()=>{
				LeanTween.sequence(true).append(LeanTween.moveLocalY(_go, startPos.y + _val, _time).setEaseOutSine())
										.append(LeanTween.moveLocalY(_go, startPos.y + _val, _pause).setEaseOutSine())
										.append(LeanTween.moveLocalY(_go, startPos.y, _time).setEaseOutSine());
			}).setRepeat(-1).setDelay(_delay).setOnCompleteOnStart(true);
		}
	}

	/// <summary>
	/// Spins 360 degrees around a local axis every |_time| seconds, forever. A negative _time
	/// reverses the spin, e.g. -4 gives -360 degrees per 4 s.
	/// </summary>
	public void InitDynamicRotation(GameObject _go, string _axis, float _time, float _delay)
	{
		float direction = 1.0f;
		if (_time < 0.0f)
		{
			direction = -1.0f;
			_time = _time * -1.0f;
		}

		if (_axis == "x")
		{
			LeanTween.rotateAroundLocal(_go, Vector3.left, 360.0f * direction, _time).setRepeat(-1).setDelay(_delay);
		} else if (_axis == "y")
		{
			LeanTween.rotateAroundLocal(_go, Vector3.up, 360.0f * direction, _time).setRepeat(-1).setDelay(_delay);
		} else if (_axis == "z")
		{
			LeanTween.rotateAroundLocal(_go, Vector3.forward, 360.0f * direction, _time).setRepeat(-1).setDelay(_delay);
		}
	}

	/// <summary>
	/// Turns by _to degrees over _time, holds with a zero-angle tween for _pause, then turns back
	/// by -_to, so each cycle ends at the start angle. With time 1 and pause 1, the 3 s sequence
	/// runs in a 4 s period.
	/// </summary>
	public void InitDynamicRotation(GameObject _go, string _axis, float _to, float _time, float _pause, float _delay)
	{
		Vector3 startRot = _go.transform.localEulerAngles;
		if (_axis == "x")
		{
			LeanTween.delayedCall(_go, (_time + _pause) * 2, ()=>{
				LeanTween.sequence(true).append(LeanTween.rotateAroundLocal(_go, Vector3.left, _to, _time).setEaseOutSine())
										.append(LeanTween.rotateAroundLocal(_go, Vector3.left, 0, _pause).setEaseOutSine())
										.append(LeanTween.rotateAroundLocal(_go, Vector3.left, -_to, _time).setEaseOutSine());
			}).setRepeat(-1).setOnCompleteOnStart(true).setDelay(_delay);
		} else if (_axis == "y")
		{
			LeanTween.delayedCall(_go, (_time + _pause) * 2, ()=>{
				LeanTween.sequence(true).append(LeanTween.rotateAroundLocal(_go, Vector3.up, _to, _time).setEaseOutSine())
										.append(LeanTween.rotateAroundLocal(_go, Vector3.up, 0, _pause).setEaseOutSine())
										.append(LeanTween.rotateAroundLocal(_go, Vector3.up, -_to, _time).setEaseOutSine());
			}).setRepeat(-1).setOnCompleteOnStart(true).setDelay(_delay);
		} else if (_axis == "z")
		{
			LeanTween.delayedCall(_go, (_time + _pause) * 2, ()=>{
				LeanTween.sequence(true).append(LeanTween.rotateAroundLocal(_go, Vector3.forward, _to, _time).setEaseOutSine())
										.append(LeanTween.rotateAroundLocal(_go, Vector3.forward, 0, _pause).setEaseOutSine())
										.append(LeanTween.rotateAroundLocal(_go, Vector3.forward, -_to, _time).setEaseOutSine());
			}).setRepeat(-1).setOnCompleteOnStart(true).setDelay(_delay);
		}
	}

	private void ParseOptionsJson()
	{
	}

	/// <summary>
	/// A box appears only while no reward timer has started. Its collider is convex and a trigger,
	/// so the ball passes through and raises trigger events instead of colliding.
	/// </summary>
	private void AddBoxPoint(Vector3 pos)
	{
		if (Profile.GetInstance().data.RewardStartTime == 0)
		{
			GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/Box"));
			go.name = "RewardBox";
			MeshCollider col = go.gameObject.AddComponent<MeshCollider>();
			col.convex = true;
			col.isTrigger = true;
			go.transform.position = pos;
			go.transform.parent = this.transform;
		}
	}

	private void AddBonusPoint(Vector3 pos)
	{
		mBonusPoints.Add(pos);
	}

	/// <summary>
	/// Also restores shadow casting on dynamic objects, the reverse of DisablePlatformCollider.
	/// </summary>
	public void EnablePlatformCollider()
	{
		Platform.GetComponent<MeshCollider>().enabled = true;
		foreach (GameObject go in mDynamicObjects)
		{
			go.GetComponent<MeshCollider>().enabled = true;
			go.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		}
	}

	public void DisablePlatformCollider()
	{
		Platform.GetComponent<MeshCollider>().enabled = false;
		foreach (GameObject go in mDynamicObjects)
		{
			go.GetComponent<MeshCollider>().enabled = false;
			go.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
	}

	/// <summary>
	/// Runs once per controller: after the first call mBonusGems is non-null and later calls return
	/// at once. Each gem gets a convex trigger collider 0.2 below its BonusPoint marker.
	/// </summary>
	public void PrepareBonuses()
	{
		if (mBonusGems == null)
		{
			mBonusGems = new List<GameObject>();
		}
		else
		{
			return;
		}

		foreach (Transform t in this.transform)
		{
			if (t.gameObject.name.IndexOf("BonusPoint") >= 0)
			{
				GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/Gem"));
				go.name = "Bonus";

				MeshCollider col = go.gameObject.AddComponent<MeshCollider>();
				col.convex = true;
				col.isTrigger = true;

				go.transform.position = t.gameObject.transform.position - new Vector3(0, 0.2f, 0);
				go.transform.parent = this.transform;
			}
		}
	}

	/// <summary>
	/// Does nothing if the effect exists or the FinalParticles child is absent; in the latter case
	/// PlayFinalParticles does nothing.
	/// </summary>
	public void PrepareFinalParticles()
	{
		if (mFinalParticles == null)
		{
			Transform particles = transform.Find("FinalParticles");
			if(particles != null)
			{
				mFinalParticles = (GameObject)Instantiate(Resources.Load("Effects/FinalResurection"));
				mFinalParticles.transform.position = particles.position + new Vector3(0, 0.5f, 0);
				mFinalParticles.transform.parent = this.transform;
				mFinalParticles.SetActive(false);
			}
		}
	}

	public void PlayFinalParticles()
	{
		if(mFinalParticles)
		{
			mFinalParticles.SetActive(true);
			mFinalParticles.GetComponent<ParticleSystem>().Play();
		}
	}

	public void PrepareFinalParticles2()
	{
		if (mFinalParticles2 == null)
		{
			Transform particles = transform.Find("FinalParticles");
			if (particles != null)
			{
				// Placed 0.6 above the marker, slightly higher than the other final effect at 0.5.
				mFinalParticles2 = (GameObject)Instantiate(Resources.Load("Effects/Firework"));
				mFinalParticles2.transform.position = particles.position + new Vector3(0, 0.6f, 0);
				mFinalParticles2.transform.parent = this.transform;
				mFinalParticles2.SetActive(false);
			}
		}
	}

	public void PlayFinalParticles2()
	{
		if (mFinalParticles2)
		{
			mFinalParticles2.SetActive(true);
			mFinalParticles2.GetComponent<ParticleSystem>().Play();
		}
	}

	/// <summary>
	/// Fills the same field as PrepareFinalParticles, so only the first of the two creates
	/// anything.
	/// </summary>
	public void PreparePlatformParticles()
	{
		if (mFinalParticles == null)
		{
			Transform particles = transform.Find("FinalParticles");
			if (particles != null)
			{
				mFinalParticles = (GameObject)Instantiate(Resources.Load("Effects/FinalResurection"));
				mFinalParticles.transform.position = particles.position + new Vector3(0, 0.5f, 0);
				mFinalParticles.transform.parent = this.transform;
				mFinalParticles.SetActive(false);
			}
		}
	}

	public void PlayPlatformParticles()
	{
		if (mFinalParticles)
		{
			mFinalParticles.SetActive(true);
			mFinalParticles.GetComponent<ParticleSystem>().Play();
		}
	}

	public void PrepareBallParticles()
	{
		if (mBallParticles == null)
		{
			// Created 0.5 below the start trigger and left inactive; PlayBallParticles repositions
			// it each time.
			mBallParticles = (GameObject)Instantiate(Resources.Load("Effects/WaterSplash"));
			mBallParticles.transform.position = StartTrigger.transform.position - new Vector3(0, 0.5f, 0);
			mBallParticles.transform.parent = this.transform;
			mBallParticles.SetActive(false);
		}
	}

	public void PlayBallParticles()
	{
		if (mBallParticles)
		{
			mBallParticles.SetActive(true);
			// Moved to 0.25 below the current start trigger and given its local rotation, so the
			// splash follows the trigger if it has moved.
			mBallParticles.transform.position = StartTrigger.transform.position - new Vector3(0, 0.25f, 0);
			mBallParticles.transform.localEulerAngles = StartTrigger.transform.localEulerAngles;
			mBallParticles.GetComponent<ParticleSystem>().Play();
		}
	}

	/// <summary>
	/// Returns the platform to its prepared pose for a replay. It stops the final effect,
	/// deactivates this object, sets the rotation back to pure mDefaultAngle yaw, zeroes the
	/// parent's rotation and re-enables colliders. A parent transform is required.
	/// </summary>
	public void ResetForReplayStage()
	{
		if (mFinalParticles != null)
		{
			mFinalParticles.GetComponent<ParticleSystem>().Stop();
			mFinalParticles.SetActive(false);
		}
		gameObject.SetActive(false);
		this.transform.localEulerAngles = new Vector3(0, mDefaultAngle, 0);
		transform.parent.localEulerAngles = new Vector3(0, 0, 0);

		EnablePlatformCollider();
	}

	public void FreeMemory()
	{
	}

}
