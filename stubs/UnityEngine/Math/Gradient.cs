// Stand-in for the engine's Gradient with its colour and alpha keys: keys kept sorted by time,
// Evaluate blends linearly between the keys around the given time.
using System;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        private GradientColorKey[] mColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] mAlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])mColorKeys.Clone(); }
            set { SetKeys(value, mAlphaKeys); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])mAlphaKeys.Clone(); }
            set { SetKeys(mColorKeys, value); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            mColorKeys = (GradientColorKey[])colorKeys.Clone();
            mAlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(mColorKeys, (p, q) => p.time.CompareTo(q.time));
            Array.Sort(mAlphaKeys, (p, q) => p.time.CompareTo(q.time));
        }

        public Color Evaluate(float time)
        {
            int n = mColorKeys.Length;
            Color c = n == 0 ? Color.white : mColorKeys[n - 1].color;
            for (int i = 0; i < n; i++)
            {
                if (time <= mColorKeys[i].time)
                {
                    c = i == 0 ? mColorKeys[0].color : Color.Lerp(mColorKeys[i - 1].color, mColorKeys[i].color, Mathf.InverseLerp(mColorKeys[i - 1].time, mColorKeys[i].time, time));
                    break;
                }
            }
            int m = mAlphaKeys.Length;
            c.a = m == 0 ? 1f : mAlphaKeys[m - 1].alpha;
            for (int i = 0; i < m; i++)
            {
                if (time <= mAlphaKeys[i].time)
                {
                    c.a = i == 0 ? mAlphaKeys[0].alpha : Mathf.Lerp(mAlphaKeys[i - 1].alpha, mAlphaKeys[i].alpha, Mathf.InverseLerp(mAlphaKeys[i - 1].time, mAlphaKeys[i].time, time));
                    break;
                }
            }
            return c;
        }
    }
}
