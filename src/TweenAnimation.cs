/*
 * Moves and scales its object over time from the values it had when Activate was called. Update
 * moves the tween a step each frame and stops it, or destroys the object, at the end.
 */
using UnityEngine;

/// <summary>
/// Moves and scales its object from where it is to the end values over duration seconds.
/// </summary>
public class TweenAnimation : MonoBehaviour
{
    public string tweenName = "";
    public float duration = 0.5f;
    public Vector3 positionOffset = Vector3.zero;
    /// <summary>
    /// The default end scale is zero, so a tween left at the defaults shrinks its object away.
    /// </summary>
    public Vector3 endScale = Vector3.zero;
    public bool destroyOnComplete = false;

    bool isPlaying = false;
    float liveTime = 0.0f;
    Vector3 startPosition;
    Vector3 startScale;

    public void Activate()
    {
        isPlaying = true;
        // Calling Activate again restarts from the object's current position and scale.
        liveTime = 0.0f;
        startPosition = transform.localPosition;
        startScale = transform.localScale;
    }

    void Update()
    {
        if (!isPlaying)
        {
            return;
        }
        liveTime += Time.deltaTime;
        // For a 0.5 s tween with offset (0, 1, 0), after 0.25 s the object has moved up 0.5. A
        // zero duration jumps to the end on the first frame.
        float progress = duration > 0 ? Mathf.Clamp01(liveTime / duration) : 1;
        transform.localPosition = Vector3.Lerp(startPosition, startPosition + positionOffset, progress);
        transform.localScale = Vector3.Lerp(startScale, endScale, progress);
        if (progress >= 1)
        {
            isPlaying = false;
            if (destroyOnComplete)
            {
                Destroy(gameObject);
            }
        }
    }
}
