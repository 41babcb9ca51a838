/*
 * Each frame it shows the sum of all boss times, the best-run total and the difference with the
 * record, all read through StateTracker.instance. The difference is red when behind and green
 * otherwise.
 */
using UnityEngine;

public class GlobalTimeHolder : MonoBehaviour
{
	public TextMesh timeMesh;
	public TextMesh bestMesh;
	public TextMesh differenceHolder;
	
	// Start is called before the first frame update
	void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
		int totalFrames = StateTracker.instance.GetTotalElapsedFrames();
		int bestFrames = StateTracker.instance.GetBestElapsedFrames();
		DrawTimeToMesh(totalFrames, timeMesh, "", true);
		DrawTimeToMesh(bestFrames, bestMesh, "BEST ", false);
		
		differenceHolder.text = StateTracker.instance.GetDifferenceWithRecord();
		differenceHolder.color = StateTracker.instance.GetFramesBehind() > 0 ? Color.red : Color.green;
    }
	
	/// <summary>
	/// Formats a frame count as hours, minutes, seconds and hundredths. When allowZero is false, a
	/// zero count prints a dashed placeholder instead, which is how the best line shows that no
	/// best run is stored.
	/// </summary>
	private void DrawTimeToMesh(int frames, TextMesh mesh, string prefix, bool allowZero)
	{
		if (!allowZero && frames == 0)
		{
			mesh.text = prefix + "-:--:--.--";
		}
		else
		{
			float timeInSeconds = frames / 60f;
			int decimal_int = Mathf.FloorToInt(Mathf.Repeat(timeInSeconds, 1) * 100);
			
			mesh.text = prefix + MathExtra.TimeInHoursMinutesAndSeconds(Mathf.Floor(timeInSeconds)) + "." + decimal_int.ToString().PadLeft(2, '0');
		}
	}
	
}
