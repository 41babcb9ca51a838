using UnityEngine;

/// <summary>
/// Base of the behaviours that place children and play tweens on their own object.
/// </summary>
public class AGABehaviour : MonoBehaviour
{
    public Transform GetTransform()
    {
        return transform;
    }

    /// <summary>
    /// With a null parent the copy becomes a child of this object.
    /// </summary>
    public Transform InstantiateChild(Transform prefab, Transform parent)
    {
        Transform child = Instantiate(prefab);
        child.parent = parent != null ? parent : transform;
        child.localPosition = prefab.localPosition;
        return child;
    }

    public void ActivateTween(string tweenName, bool destroyOnComplete)
    {
        TweenContainer container = GetComponent<TweenContainer>();
        if (container != null)
        {
            container.ActivateTween(tweenName, destroyOnComplete);
        }
    }
}
