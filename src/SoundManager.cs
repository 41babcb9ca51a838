/*
 * Plays each clip on a new child object holding its own AudioSource. The SoundHolder it returns
 * lets the caller fade that sound later.
 */
using UnityEngine;

/// <summary>
/// Plays each sound on a SoundHolder of its own.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    void Awake()
    {
        instance = this;
    }

    public SoundHolder PlaySound(AudioClip clip, float volume, float pitch, bool randomisePitch, bool loop)
    {
        // A null clip still makes an object, named "Sound ".
        GameObject soundObject = new GameObject("Sound " + (clip != null ? clip.name : ""));
        soundObject.transform.parent = transform;
        SoundHolder holder = soundObject.AddComponent<SoundHolder>();
        holder._audioSource = soundObject.AddComponent<AudioSource>();
        holder._audioSource.clip = clip;
        holder._audioSource.volume = volume;
        // With pitch 1 and randomising on, the pitch falls between 0.9 and 1.1.
        holder._audioSource.pitch = randomisePitch ? pitch * Random.Range(0.9f, 1.1f) : pitch;
        holder._audioSource.loop = loop;
        holder._audioSource.Play();
        return holder;
    }
}
