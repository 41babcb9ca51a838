/*
 * Holds the users voting for one rule; the score is the number of entries.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VoteListing
{
    public string ruleId = "";
    public List<string> userIds = new List<string>();

    /// <summary>
    /// Removes only the first occurrence, and a user who is not in the list is ignored.
    /// </summary>
    public void RemoveUser(string userId)
    {
        if(userIds.Contains(userId))
        {
            int index = userIds.IndexOf(userId);
            userIds.RemoveAt(index);
        }
    }

    public int GetScore()
    {
        return userIds.Count;
    }
}
