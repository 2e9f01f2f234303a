/*
 * Spins a collectible gem continuously. On first collection it plays the gem's particle effect,
 * shrinks the gem to nothing and destroys it, adjusting the particles' scale as it shrinks.
 */
using UnityEngine;

public class GemController : MonoBehaviour
{
    public GameObject GemParticles;

    Vector3 mStartPos;

    bool mIsCollected;

    void Start()
    {
        mStartPos = transform.localPosition;
        MakeJump();
        // Makes a full turn every 4 seconds, looping.
        LeanTween.rotateAround(gameObject, Vector3.up, 360.0f, 4.0f).setLoopClamp();
        mIsCollected = false;
    }

    public void MakeJump()
    {
    }

    void Update()
    {

    }

    public void CollectIt()
    {
        // The flag turns repeat collections into no-ops.
        if (mIsCollected == false)
        { 
            mIsCollected = true;
            GemParticles.SetActive(true);
            GemParticles.GetComponent<ParticleSystem>().Play();
            // Stops the spin tween before the shrink tween starts.
            LeanTween.cancel(gameObject);
            LeanTween.scale(gameObject, new Vector3(0f, 0f, 0f), 0.5f).setEaseOutSine().setOnUpdate((float _val) =>
            {
                UpdateScale();
            });
            Destroy(gameObject, 1f);
        }
    }

    void UpdateScale()
    {
        float par = transform.localScale.x;
        if (par > 0.0f)
        {
            // Sets the particle scale to the inverse of the gem's scale, so a gem at 0.5 gives
            // particles at 2. The step is skipped at 0 to avoid dividing by zero.
            Vector3 newScl = new Vector3(1.0f / par, 1.0f / par, 1.0f / par);
            GemParticles.transform.localScale = newScl;
        }
    }

    public bool IsCollected()
    {
        return mIsCollected;
    }
}
