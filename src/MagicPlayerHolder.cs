/*
 * A networked player whose synced firedEvents list carries event strings between machines. The
 * commands change the list on the server, and the static fields let other scripts find the local
 * player and every known player.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MagicPlayerHolder : NetworkBehaviour
{
    public static MagicPlayerHolder localMagicPlayer;
    public static List<MagicPlayerHolder> allPlayers = new List<MagicPlayerHolder>();

    public override void OnStartClient()
    {
        if (isLocalPlayer) 
        {
            localMagicPlayer = this;
        }
        if (!allPlayers.Contains(this))
        {
            allPlayers.Add(this);
        }
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
    }

    public readonly SyncList<string> firedEvents = new SyncList<string>();

    public int maxEventCount = 16;

   [Command]
   public void CmdFireMessage(string text)
    {
        firedEvents.Add(text); 
    }

    [Command]
    public void CmdRemoveMessageAtIndex(int index)
    {
        // Out-of-range indices are silently ignored.
        if (index >= 0 && index < firedEvents.Count)
        {
            firedEvents.RemoveAt(index);
        }
    }
}
