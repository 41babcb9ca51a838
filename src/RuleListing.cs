/*
 * Serializable rule entry, looked up by identifier, with the text shown and the message sent on
 * activation.
 */
using UnityEngine;

[System.Serializable]
public class RuleListing
{
    public string identifier;
    public string description;
    public string messageOnActivated;
    public Sprite sprite;
}
