/*
 * Drives the player ball: it reacts to named trigger colliders by calling into the LevelController
 * given to Init, and it handles the ball's look (skin textures, emission blink, spikes). Finish,
 * shadow and bottom hits are gated by latches so each reports once per run. Entering StartTrigger
 * clears the finish and shadow latches and stops the ball. ResetForNextPlatform or
 * ResetForNextStage must clear the start flag before the next StartTrigger counts. Init must be
 * called before any trigger fires, since every handler uses the level controller.
 */
using UnityEngine;

public class BallController : MonoBehaviour
{
    public GameObject SplashPartickles;
    public GameObject BallModel;
    public GameObject SpikesModel;

    Rigidbody mRigidBody;
    MeshRenderer mMeshRenderer;
    LevelController mLevelController;
    Color mDefaultColor;
    /// <summary>
    /// Set on the first StartTrigger entry and cleared only by the two Reset methods, so touching
    /// StartTrigger again on the same platform does nothing.
    /// </summary>
    bool mWasStartTriggered;
    /// <summary>
    /// Latch so finish and bottom hits report once. Only a new StartTrigger re-arms it.
    /// </summary>
    bool mTriggerFired;
    /// <summary>
    /// The shadow hit's own latch: it comes after the finish hit, so the shared one would block it.
    /// </summary>
    bool mShadowFired;

    // Use this for initialization
    void Start()
    {
        // Caches components; the emission colour saved here is what Blink fades back to.
        mRigidBody = GetComponent<Rigidbody>();
        mMeshRenderer = BallModel.GetComponent<MeshRenderer>();
        mDefaultColor = mMeshRenderer.material.GetColor("_EmissionColor");
        mWasStartTriggered = false;
        mTriggerFired = false;
        // Hides the spikes with a short scale-down tween that then deactivates them.
        HideSpikes();
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Only a sleeping body is woken; an awake one is left alone.
    /// </summary>
    public void WakeUp()
    {
        if (mRigidBody.IsSleeping())
        {
            mRigidBody.WakeUp();
        }
    }

    public void MoveBallSound()
    {
    }

    /// <summary>
    /// Two 0.15 s tweens: one fades to the fixed blink colour, and the other, starting at 0.2 s,
    /// fades back to the default, leaving a 0.05 s hold. The first starts from the current
    /// emission, so a blink during another blink begins from the mid-tween colour.
    /// </summary>
    public void Blink()
    {
        Color blinkColor = new Color(0.7764706f, 0.34509805f, 0.101960786f);
        Color currentEmissionColor = mMeshRenderer.material.GetColor("_EmissionColor");
        LeanTween.value(gameObject, currentEmissionColor, blinkColor, 0.15f).setOnUpdate((val) =>
        {
            mMeshRenderer.material.SetColor("_EmissionColor", val);
        });
        LeanTween.value(gameObject, blinkColor, mDefaultColor, 0.15f).setOnUpdate((val) =>
        {
            mMeshRenderer.material.SetColor("_EmissionColor", val);
        }).setDelay(0.2f);
    }

    public void SetTargetColor(Color _color)
    {
    }

    public void Init(LevelController _levelController)
    {
        mLevelController = _levelController;
    }

    /// <summary>
    /// The finish check is its own if, so it runs regardless of the chain below; the other names
    /// form one else-if chain.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.name == "FinishTrigger" && !mTriggerFired)
        {
            mTriggerFired = true;
            mLevelController.LevelFinishedTrigger();
        }

        // If the shadow latch is already set, an entry into ShadowTrigger falls through to the
        // else-if chain, where no branch matches that name.
        if (other.name == "ShadowTrigger" && !mShadowFired)
        {
            mShadowFired = true;
            mLevelController.ShadowTrigger();
        }
        else if (other.name == "StartTrigger")
        {
            // Re-arms both latches, reports the platform start, zeroes linear and angular velocity
            // and hides the splash particles one second later.
            if (!mWasStartTriggered)
            {
                mTriggerFired = false;
                mShadowFired = false;
                mLevelController.LevelStartedTrigger();
                mRigidBody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
                mRigidBody.angularVelocity = Vector3.zero;
                LeanTween.delayedCall(1.0f, DisableSplashParticles);
                mWasStartTriggered = true;
            }
        }

        else if (other.name == "BottomPlane" && !mTriggerFired)
        {
            mTriggerFired = true;
            mLevelController.BottomCollisionTrigger();
        } else if (other.name == "Bonus")
        {
            GemController gem = other.gameObject.GetComponent<GemController>();
            // Gems and reward boxes count only if not yet collected and while the current platform
            // scale is above 0.5; at scale 0.4, for example, the ball passes through without
            // collecting.
            if (gem && !gem.IsCollected() && mLevelController.GetCurrentPlatformScale() > 0.5)
            {
                mLevelController.BonusCollectedTrigger();
                gem.CollectIt();
            }
        } else if (other.name == "RewardBox")
        {
            RewardBoxController rewardBox = other.gameObject.GetComponent<RewardBoxController>();
            if (rewardBox && !rewardBox.IsCollected() && mLevelController.GetCurrentPlatformScale() > 0.5)
            {
                mLevelController.RewardBoxCollectedTrigger();
                rewardBox.CollectIt();
            }
        }
    }

    /// <summary>
    /// Unlike ResetForNextStage, this leaves angular velocity unchanged.
    /// </summary>
    public void ResetForNextPlatform()
    {
        mWasStartTriggered = false;
        mRigidBody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
    }

    public void ResetForNextStage()
    {
        mWasStartTriggered = false;
        mRigidBody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
        mRigidBody.angularVelocity = Vector3.zero;
    }

    public Vector3 GetSpeed()
    {
        return mRigidBody.velocity;
    }

    public void DisableSplashParticles()
    {
        SplashPartickles.SetActive(false);
    }

    /// <summary>
    /// Loads textures from Resources under "Sphere/" by skin name. With no normal map found, the
    /// bump map is cleared so the previous skin's map does not remain. The renderer's material
    /// property gives this renderer its own material instance.
    /// </summary>
    public void ApplySkin(int _id)
    {
        var skin = BallSkinsManager.GetInstance().GetBallSkin(_id);
        Material material = mMeshRenderer.material;
        var texture = Resources.Load<Texture>("Sphere/" + skin.Name);
        material.SetTexture("_MainTex", texture);
        var textureNormal = Resources.Load<Texture>("Sphere/" + skin.NameNormal);
        if (textureNormal != null)
        {
            material.SetTexture("_BumpMap", textureNormal);
        } else
        {
            material.SetTexture("_BumpMap", null);
        }
        material.SetFloat("_Metallic", skin.Metallic);
        material.SetFloat("_Glossiness", skin.Smoothness);
        mMeshRenderer.material = material;
    }

    public void HideSpikes()
    {
        LeanTween.scale(SpikesModel.gameObject, new Vector3(0.7f, 0.7f, 0.7f), 0.2f).setEaseInSine().setOnComplete(() =>
        {
            SpikesModel.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Resets to 0.7, the scale HideSpikes ends at, then springs up to 0.98 over 0.4 s.
    /// </summary>
    public void ShowSpikes()
    {
        SpikesModel.gameObject.SetActive(true);
        SpikesModel.gameObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
        LeanTween.scale(SpikesModel.gameObject, new Vector3(0.98f, 0.98f, 0.98f), 0.4f).setEaseSpring();
    }
}
