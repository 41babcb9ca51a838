/*
 * Draws the vote countdown as a bar whose width follows VoteHandler's remaining-time fraction.
 */
using UnityEngine;

public class VoteCountdownTimer : MonoBehaviour
{
    public float timerWidth = 3;
    public Transform bodyHolder;

    void Start()
    {
        
    }

    void Update()
    {
        if(VoteHandler.instance.shouldCountDown)
        {
            // The x position keeps the right edge of a unit body centred on its pivot at
            // timerWidth / 2. For example, timerWidth 3 at half time gives scale 1.5 and x 0.75.
            bodyHolder.localScale = new Vector3(timerWidth * (VoteHandler.instance.countdownTimer / VoteHandler.instance.countdownDuration), bodyHolder.localScale.y, bodyHolder.localScale.z);
            bodyHolder.localPosition = new Vector3(-bodyHolder.localScale.x * 0.5f + timerWidth * 0.5f, bodyHolder.localPosition.y, bodyHolder.localPosition.z);
        }
    }
}
