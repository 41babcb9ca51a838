using UnityEngine;

/// <summary>
/// Shows elapsed time while active and "---" otherwise.
/// </summary>
public class TextTimer : MonoBehaviour
{
  public TextMesh _textMesh;
  public float liveTime;
  public bool isActive;

  // Start is called before the first frame update
  void Start()
  {
    StopTimer();
  }

  // Update is called once per frame
  void Update()
  {
    if (isActive) {
      liveTime += Time.deltaTime;
      _textMesh.text = MathExtra.TimeInHoursMinutesAndSeconds(liveTime);
    }
  }

  public void StopTimer() {
    isActive = false;
    _textMesh.text = "---";
  }

  public void StartTimer() {
    isActive = true;
    // Restarting always counts from zero.
    liveTime = 0f;
    _textMesh.text = "---";
  }
}
