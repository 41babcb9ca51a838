/*
 * Serializable data pairing a word with game indexes and an isBig4Sonic flag.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RingInterpretationListing
{
    public bool isBig4Sonic;
    public string ringEquivalentWord = "";
    public List<int> gameIndexes = new List<int>();
}
