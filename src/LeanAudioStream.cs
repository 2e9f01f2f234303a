/*
 * Streams a prepared float sample array into an AudioClip. Its two methods match Unity's PCM read
 * and set-position callbacks, and position is the read cursor they share.
 */
using UnityEngine;

public class LeanAudioStream
{
    public int position = 0;
    public AudioClip audioClip;
    public float[] audioArr;

    public LeanAudioStream(float[] audioArr)
    {
        this.audioArr = audioArr;
    }

    public void OnAudioRead(float[] data)
    {
        for (int i = 0; i < data.Length; i++)
        {
            // Copies the next data.Length samples from audioArr and advances the cursor by the
            // same amount.
            data[i] = audioArr[position];
            position++;
        }
    }

    // When the AudioClip is repositioned this function will be called
    public void OnAudioSetPosition(int newPosition)
    {
        position = newPosition;
    }
}
