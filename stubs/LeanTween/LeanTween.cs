// Stand-in for the LeanTween tweening library: the static entry points the game calls, run on the
// engine stand-in's frames (EngineHost.Frame) by Time.deltaTime and cleared on EngineHost.Resetting.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The library's LeanTweenType has many more members, including other eases and loop types such as
/// pingPong; this stub keeps only linear and four eases.
/// </summary>
public enum LeanTweenType
{
    linear,
    easeOutSine,
    easeInSine,
    easeInOutQuad,
    easeSpring
}

public static class LeanTween
{
    private static readonly List<LTDescr> mTweens = new List<LTDescr>();

    static LeanTween()
    {
        EngineHost.Frame += Update;
        EngineHost.Resetting += () => mTweens.Clear();
    }

    private static void Update()
    {
        float dt = Time.deltaTime;
        int count = mTweens.Count;
        for (int i = 0; i < count; i++)
        {
            if (!mTweens[i].mDone)
            {
                mTweens[i].Tick(dt);
            }
        }
        mTweens.RemoveAll(t => t.mDone);
    }

    private static LTDescr Add(GameObject target, float time, Action begin, Func<float, float> apply)
    {
        LTDescr d = new LTDescr(target, time, begin, apply);
        mTweens.Add(d);
        return d;
    }

    public static void cancel(GameObject go)
    {
        foreach (LTDescr d in mTweens)
        {
            if (d.mTarget != null && d.mTarget == go)
            {
                d.mDone = true;
            }
        }
    }

    /// <summary>
    /// initSequence is ignored here, and the returned LTSeq takes only tweens, whereas the
    /// library's sequence can also append delays and callbacks.
    /// </summary>
    public static LTSeq sequence(bool initSequence = true)
    {
        return new LTSeq();
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return delayedCall(null, delayTime, callback);
    }

    public static LTDescr delayedCall(GameObject go, float delayTime, Action callback)
    {
        LTDescr d = Add(go, delayTime, null, r => r);
        d.mIsCall = true;
        return d.setOnComplete(callback);
    }

    public static LTDescr value(float from, float to, float time)
    {
        return Add(null, time, null, r => from + (to - from) * r);
    }

    public static LTDescr value(GameObject go, Color from, Color to, float time)
    {
        LTDescr d = null;
        d = Add(go, time, null, r =>
        {
            d.UpdateColor(new Color(from.r + (to.r - from.r) * r, from.g + (to.g - from.g) * r,
                from.b + (to.b - from.b) * r, from.a + (to.a - from.a) * r));
            return r;
        });
        return d;
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time)
    {
        Transform t = go.transform;
        Vector3 from = Vector3.zero;
        return Add(go, time, () => from = t.localScale, r =>
        {
            t.localScale = from + (to - from) * r;
            return r;
        });
    }

    public static LTDescr scale(RectTransform rt, Vector3 to, float time)
    {
        return scale(rt.gameObject, to, time);
    }

    public static LTDescr move(GameObject go, Vector3 to, float time)
    {
        Transform t = go.transform;
        Vector3 from = Vector3.zero;
        return Add(go, time, () => from = t.position, r =>
        {
            t.position = from + (to - from) * r;
            return r;
        });
    }

    public static LTDescr move(RectTransform rt, Vector3 to, float time)
    {
        Vector2 from = Vector2.zero;
        Vector2 end = new Vector2(to.x, to.y);
        return Add(rt.gameObject, time, () => from = rt.anchoredPosition, r =>
        {
            rt.anchoredPosition = from + (end - from) * r;
            return r;
        });
    }

    public static LTDescr moveY(RectTransform rt, float to, float time)
    {
        float from = 0f;
        return Add(rt.gameObject, time, () => from = rt.anchoredPosition.y, r =>
        {
            Vector2 p = rt.anchoredPosition;
            p.y = from + (to - from) * r;
            rt.anchoredPosition = p;
            return r;
        });
    }

    public static LTDescr moveLocal(GameObject go, Vector3 to, float time)
    {
        Transform t = go.transform;
        Vector3 from = Vector3.zero;
        return Add(go, time, () => from = t.localPosition, r =>
        {
            t.localPosition = from + (to - from) * r;
            return r;
        });
    }

    public static LTDescr moveLocalX(GameObject go, float to, float time)
    {
        return MoveLocalAxis(go, 0, to, time);
    }

    public static LTDescr moveLocalY(GameObject go, float to, float time)
    {
        return MoveLocalAxis(go, 1, to, time);
    }

    public static LTDescr moveLocalZ(GameObject go, float to, float time)
    {
        return MoveLocalAxis(go, 2, to, time);
    }

    private static LTDescr MoveLocalAxis(GameObject go, int axis, float to, float time)
    {
        Transform t = go.transform;
        float from = 0f;
        return Add(go, time, () =>
        {
            Vector3 p = t.localPosition;
            from = axis == 0 ? p.x : axis == 1 ? p.y : p.z;
        }, r =>
        {
            Vector3 p = t.localPosition;
            float v = from + (to - from) * r;
            if (axis == 0)
            {
                p.x = v;
            }
            else if (axis == 1)
            {
                p.y = v;
            }
            else
            {
                p.z = v;
            }
            t.localPosition = p;
            return r;
        });
    }

    public static LTDescr rotateAround(GameObject go, Vector3 axis, float add, float time)
    {
        Transform t = go.transform;
        Quaternion from = Quaternion.identity;
        return Add(go, time, () => from = t.rotation, r =>
        {
            t.rotation = Quaternion.AngleAxis(add * r, axis) * from;
            return r;
        });
    }

    public static LTDescr rotateAroundLocal(GameObject go, Vector3 axis, float add, float time)
    {
        Transform t = go.transform;
        Quaternion from = Quaternion.identity;
        return Add(go, time, () => from = t.localRotation, r =>
        {
            t.localRotation = from * Quaternion.AngleAxis(add * r, axis);
            return r;
        });
    }

    public static LTDescr rotateAroundLocal(RectTransform rt, Vector3 axis, float add, float time)
    {
        return rotateAroundLocal(rt.gameObject, axis, add, time);
    }

    // alpha on a GameObject fades the Image and Text colours of the object and its children.
    public static LTDescr alpha(GameObject go, float to, float time)
    {
        return Alpha(go, to, time, true, true);
    }

    // alpha on a RectTransform fades the Image or Text of that object only.
    public static LTDescr alpha(RectTransform rt, float to, float time)
    {
        return Alpha(rt.gameObject, to, time, true, false);
    }

    public static LTDescr alphaText(RectTransform rt, float to, float time)
    {
        return Alpha(rt.gameObject, to, time, false, false);
    }

    private static LTDescr Alpha(GameObject go, float to, float time, bool images, bool children)
    {
        List<Image> imgs = new List<Image>();
        List<Text> texts = new List<Text>();
        List<float> froms = new List<float>();
        return Add(go, time, () =>
        {
            Collect(go.transform, images, children, imgs, texts);
            foreach (Image i in imgs)
            {
                froms.Add(i.color.a);
            }
            foreach (Text x in texts)
            {
                froms.Add(x.color.a);
            }
        }, r =>
        {
            int k = 0;
            foreach (Image i in imgs)
            {
                i.color = WithAlpha(i.color, froms[k] + (to - froms[k]) * r);
                k++;
            }
            foreach (Text x in texts)
            {
                x.color = WithAlpha(x.color, froms[k] + (to - froms[k]) * r);
                k++;
            }
            return r;
        });
    }

    private static void Collect(Transform t, bool images, bool children, List<Image> imgs, List<Text> texts)
    {
        Image img = images ? t.GetComponent<Image>() : null;
        if (img != null)
        {
            imgs.Add(img);
        }
        Text text = t.GetComponent<Text>();
        if (text != null)
        {
            texts.Add(text);
        }
        if (children)
        {
            foreach (Transform c in t)
            {
                Collect(c, images, true, imgs, texts);
            }
        }
    }

    private static Color WithAlpha(Color c, float a)
    {
        c.a = a;
        return c;
    }
}

// Stand-in for the library's sequence: each appended tween starts when the one before it ends.
public class LTSeq
{
    private float mTotal;

    public LTSeq append(LTDescr d)
    {
        d.mDelay += mTotal;
        mTotal = d.mDelay + d.mDuration;
        return this;
    }
}
