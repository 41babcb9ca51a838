using UnityEngine;

public class ScaleHolder : AGABehaviour
{
	// Start is called before the first frame update
	
	void Start()
    {
		
    }

    // Update is called once per frame
    void Update()
    {
		// The scale follows the aspect ratio, so a 1920x1080 screen gives about 1.78 on every
		// axis.
		float scale = (float)Screen.width / Screen.height;
		GetTransform().localScale = Vector3.one * scale;
    }
}
