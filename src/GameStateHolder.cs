/*
 * Draws one row of the run display for its assigned BossState every frame. It shows the elapsed
 * time as minutes, seconds and hundredths, plus a split text. Its colours depend on whether the
 * state has not started, is running, is focused or is complete. StateTracker assigns bossState and
 * the level name when it spawns the row, and it positions the rows itself; this class only reads
 * the state.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameStateHolder : AGABehaviour
{
    public List<Color> gameColours = new List<Color>();
	public TextMesh levelNameMesh;
	public TextMesh timeMesh;
	public Color activeColour;
	public Color inactiveColour;
	public Color completeColour;
	public Color focusedColour;
	public BossState bossState;
	public SpriteRenderer backingRenderer;
	public SpriteRenderer splitsBacking;
	public TextMesh splitsText;
	
	// Start is called before the first frame update
	void Start()
    {
		
    }

    // Update is called once per frame
    void Update()
    {
		if (bossState.elapsedFrames > 0)
		{
			// Frames are counted at 60 per second, so 3725 frames is about 62.083 seconds.
			float timeInSeconds = bossState.elapsedFrames / 60f;
			// This gives hundredths of the current second: 62.083 s repeats to 0.083, times 100
			// floors to 8, and it prints as 08.
			int decimal_int = Mathf.FloorToInt(Mathf.Repeat(timeInSeconds, 1) * 100);
			
			timeMesh.text = MathExtra.TimeInMinutesAndSeconds(Mathf.Floor(timeInSeconds)).PadLeft(5, '0') + "." + decimal_int.ToString().PadLeft(2, '0');
			splitsText.text = bossState.SplitDifference();
			
			if (bossState.isComplete)
			{
				levelNameMesh.color = completeColour;
				timeMesh.color = completeColour;
				backingRenderer.color = Color.white;
				splitsBacking.enabled = true;
				splitsText.color = bossState.SplitColour();
			}
			else if (bossState.isFocused)
			{
				levelNameMesh.color = focusedColour;
				timeMesh.color = focusedColour;
				backingRenderer.color = Color.yellow;
				splitsBacking.enabled = false;
				splitsText.color = Color.clear;
				
				// The split appears only once the live comparison is above -600 frames (ten
				// seconds at 60 per second) and a best run is stored for this state; it is red
				// when positive and green at zero or below.
				if (bossState.ComparisonToSplit() > -10*60 && bossState.framesInBestRun > 0)
				{
					splitsBacking.enabled = true;
					splitsText.color = bossState.ComparisonToSplit() > 0 ? Color.red : Color.green;
				}
			}
			else
			{
				levelNameMesh.color = activeColour;
				timeMesh.color = activeColour;
				// The modulo wraps gameId into the palette, so gameId 7 with 3 colours uses index
				// 1; the list needs at least one colour.
				backingRenderer.color = gameColours[bossState.gameId % gameColours.Count];
				splitsBacking.enabled = false;
				splitsText.color = Color.clear;
			}
		}
		else
		{
			// A state with no elapsed frames is drawn dimmed with a placeholder time and no split.
			timeMesh.text = "--:--.--";
			levelNameMesh.color = inactiveColour;
			timeMesh.color = inactiveColour;
			backingRenderer.color = new Color(1,1,1, 0.1f);
			splitsBacking.enabled = false;
			splitsText.color = Color.clear;
		}
    }
	
}
