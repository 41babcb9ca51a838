/*
 * Serializable pair of an effect name and the message written when it is selected.
 */
using UnityEngine;

[System.Serializable]
public class TogglableEffectListing
{
    public string effectName;
    public string messageOnSelect;
}
