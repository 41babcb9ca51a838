using UnityEngine;

public class DismissAfterTime : AGABehaviour
{
    public float duration = 10.0f;
    public bool activated = false;

    public float liveTime = 0.0f;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        liveTime += Time.deltaTime;
        // Fires the dismiss tween only once; activated stays true so later frames never restart
        // it.
        if (liveTime > duration && !activated)
        {
            activated = true;
            ActivateTween("dismiss", true);
        }
    }
}
