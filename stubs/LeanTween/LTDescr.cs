// Stand-in for the tweening library's LTDescr: one running tween (or timed call) with its delay,
// ease, repeats and callbacks; LeanTween advances it each engine frame.
using System;
using UnityEngine;

/// <summary>
/// This stub keeps only part of the library's LTDescr: there is no ping-pong looping and no
/// unscaled time, since setLoopPingPong and setIgnoreTimeScale are absent and every tick uses the
/// scaled time LeanTween.Update passes.
/// </summary>
public class LTDescr
{
    internal GameObject mTarget;
    internal float mDelay;
    internal float mDuration;
    internal bool mIsCall;
    internal bool mDone;
    private readonly bool mHasTarget;
    private readonly Action mBegin;
    private readonly Func<float, float> mApply;
    private float mPassed;
    private int mLoops;
    private bool mStarted;
    private bool mCompleteOnStart;
    private LeanTweenType mEase = LeanTweenType.linear;
    private Action mOnComplete;
    private Action mOnStart;
    private Action<float> mOnUpdate;
    private Action<Color> mOnUpdateColor;

    internal LTDescr(GameObject target, float time, Action begin, Func<float, float> apply)
    {
        mTarget = target;
        mHasTarget = target != null;
        mDuration = time;
        mBegin = begin;
        mApply = apply;
    }

    internal void Tick(float dt)
    {
        if (mHasTarget && mTarget == null)
        {
            mDone = true;
            return;
        }
        if (!mStarted)
        {
            mPassed += dt;
            if (mPassed < mDelay)
            {
                return;
            }
            mPassed = Mathf.Min(mPassed - mDelay, dt);
            Begin();
        }
        else
        {
            mPassed += dt;
        }
        Step();
    }

    private void Begin()
    {
        mStarted = true;
        mOnStart?.Invoke();
        mBegin?.Invoke();
        if (mCompleteOnStart)
        {
            mOnComplete?.Invoke();
        }
    }

    private void Step()
    {
        while (!mDone)
        {
            if (mPassed < mDuration)
            {
                Apply(mPassed / mDuration);
                return;
            }
            Apply(1f);
            if (mLoops < 0 || mLoops > 1)
            {
                if (mLoops > 1)
                {
                    mLoops--;
                }
                if (mIsCall)
                {
                    mOnComplete?.Invoke();
                }
                if (mDuration <= 0f)
                {
                    return;
                }
                mPassed -= mDuration;
            }
            else
            {
                mDone = true;
                if (!mCompleteOnStart)
                {
                    mOnComplete?.Invoke();
                }
            }
        }
    }

    private void Apply(float ratio)
    {
        float v = mApply(Ease(ratio));
        mOnUpdate?.Invoke(v);
    }

    internal void UpdateColor(Color c)
    {
        mOnUpdateColor?.Invoke(c);
    }

    private float Ease(float t)
    {
        switch (mEase)
        {
            case LeanTweenType.easeOutSine:
                return Mathf.Sin(t * Mathf.PI * 0.5f);
            case LeanTweenType.easeInSine:
                return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
            case LeanTweenType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) * 0.5f;
            case LeanTweenType.easeSpring:
                return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
            default:
                return t;
        }
    }

    public LTDescr setEase(LeanTweenType ease)
    {
        mEase = ease;
        return this;
    }

    public LTDescr setEaseOutSine()
    {
        return setEase(LeanTweenType.easeOutSine);
    }

    public LTDescr setEaseInSine()
    {
        return setEase(LeanTweenType.easeInSine);
    }

    public LTDescr setEaseInOutQuad()
    {
        return setEase(LeanTweenType.easeInOutQuad);
    }

    public LTDescr setEaseSpring()
    {
        return setEase(LeanTweenType.easeSpring);
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        mOnUpdate = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Color> onUpdate)
    {
        mOnUpdateColor = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        mOnComplete = onComplete;
        return this;
    }

    public LTDescr setOnStart(Action onStart)
    {
        mOnStart = onStart;
        return this;
    }

    // With no length and no delay, the tween starts and ends at once (its end value is applied now).
    public LTDescr setOnCompleteOnStart(bool onCompleteOnStart)
    {
        mCompleteOnStart = onCompleteOnStart;
        if (onCompleteOnStart && !mStarted && !mIsCall && mDuration <= 0f && mDelay <= 0f)
        {
            Begin();
            Step();
        }
        return this;
    }

    public LTDescr setDelay(float delay)
    {
        mDelay = delay;
        return this;
    }

    public LTDescr setRepeat(int repeat)
    {
        mLoops = repeat;
        return this;
    }

    public LTDescr setLoopClamp()
    {
        if (mLoops == 0)
        {
            mLoops = -1;
        }
        return this;
    }
}
