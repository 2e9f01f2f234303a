// Stand-in for the tweening library's LeanAudio: plays a clip through an AudioSource of the engine
// stand-in, on a small object kept across scenes, and prints the clip's name.
using System.Collections.Generic;
using UnityEngine;

public static class LeanAudio
{
    private static GameObject mHolder;
    private static readonly List<AudioSource> mSources = new List<AudioSource>();

    public static AudioSource play(AudioClip clip)
    {
        if (mHolder == null)
        {
            mHolder = new GameObject("LeanAudio");
            Object.DontDestroyOnLoad(mHolder);
            mSources.Clear();
        }
        AudioSource source = mSources.Find(s => !s.isPlaying);
        if (source == null)
        {
            source = mHolder.AddComponent<AudioSource>();
            mSources.Add(source);
        }
        source.clip = clip;
        source.Play();
        Debug.Log("LeanAudio.play: " + clip.name);
        return source;
    }
}
