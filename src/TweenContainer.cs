using UnityEngine;

/// <summary>
/// Starts the named TweenAnimation on this object.
/// </summary>
public class TweenContainer : MonoBehaviour
{
    public void ActivateTween(string tweenName, bool destroyOnComplete)
    {
        foreach (TweenAnimation tween in GetComponents<TweenAnimation>())
        {
            if (tween.tweenName == tweenName)
            {
                tween.destroyOnComplete = destroyOnComplete;
                tween.Activate();
            }
        }
    }
}
