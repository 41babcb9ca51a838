/*
 * Plain serializable record of volume fade settings, with no behaviour of its own.
 */
using UnityEngine;

[System.Serializable]
public class AudioFadeCommand 
{
	public float startVolume;
	public float endVolume;
	public float liveTime;
	public float duration = 1f;
	public bool destroyOnComplete;
}
