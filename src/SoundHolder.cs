/*
 * Fades one sound's volume down to zero over time. SoundManager fills in _audioSource; FadeOut
 * records the starting volume, and Update then lowers it a step each frame.
 */
using UnityEngine;

/// <summary>
/// One playing sound and its fade.
/// </summary>
public class SoundHolder : MonoBehaviour
{
    public AudioSource _audioSource;
    public AudioFadeCommand fadeCommand;
    public bool isFading = false;

    /// <summary>
    /// Lowers the volume to nothing over the time given.
    /// </summary>
    public void FadeOut(float duration)
    {
        // A new command is made each time, so a second FadeOut starts again from the current
        // volume.
        fadeCommand = new AudioFadeCommand();
        fadeCommand.startVolume = _audioSource.volume;
        fadeCommand.endVolume = 0;
        fadeCommand.duration = duration;
        isFading = true;
    }

    void Update()
    {
        if (!isFading)
        {
            return;
        }
        fadeCommand.liveTime += Time.deltaTime;
        // A zero duration gives progress 1 at once. With a start volume of 0.8 and a duration of
        // 2, after 0.5 s the progress is 0.25 and the volume is 0.6.
        float progress = fadeCommand.duration > 0 ? Mathf.Clamp01(fadeCommand.liveTime / fadeCommand.duration) : 1;
        _audioSource.volume = Mathf.Lerp(fadeCommand.startVolume, fadeCommand.endVolume, progress);
        if (progress >= 1)
        {
            isFading = false;
            if (fadeCommand.destroyOnComplete)
            {
                Destroy(gameObject);
            }
        }
    }
}
