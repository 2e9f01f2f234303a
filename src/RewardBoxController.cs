/*
 * Drives a collectible reward box. On start it spins around the vertical axis without end.
 * CollectIt works only once: it plays the gem particles, stops the spin, shrinks the box to
 * nothing in half a second and destroys it after one second. While it shrinks, UpdateScale sets
 * the particle object's local scale to the inverse of the box's scale.
 */
using UnityEngine;

public class RewardBoxController : MonoBehaviour {

    public GameObject GemParticles;

    private Vector3 mStartPos;
    private bool mIsCollected;

	// Use this for initialization
	void Start ()
    {
        mStartPos = transform.localPosition;

        MakeJump();
        // Turns a full circle every 4 seconds and repeats forever, until CollectIt cancels it.
        LeanTween.rotateAround(gameObject, Vector3.up, 360f, 4).setLoopClamp();

        mIsCollected = false;
	}
	
    public void MakeJump()
    {
    }

	// Update is called once per frame
	void Update () {
		
	}

    public void CollectIt()
    {
        // The flag makes repeated calls do nothing, so the particles and the shrink start only
        // once.
        if(!mIsCollected)
        {
            mIsCollected = true;

            GemParticles.SetActive(true);
            GemParticles.GetComponent<ParticleSystem>().Play();

            // Stops the spin so it does not run against the shrink.
            LeanTween.cancel(gameObject);
            LeanTween.scale(gameObject, new Vector3(0f, 0f, 0f), 0.5f).setEaseOutSine().setOnUpdate((float _val) => { UpdateScale(); });
            Destroy(gameObject, 1);
        }
    }

    private void UpdateScale()
    {
        // At box scale 0.5 the particles get scale 2, which offsets the shrink if they are a child
        // of the box. The check skips a zero scale, which would divide by zero.
        float parentScale = transform.localScale.x;
        if(parentScale > 0)
        {
            Vector3 newScale = new Vector3(1 / parentScale, 1 / parentScale, 1 / parentScale);
            GemParticles.transform.localScale = newScale;
        }
    }

    public bool IsCollected()
    {
        return mIsCollected;
    }
}
