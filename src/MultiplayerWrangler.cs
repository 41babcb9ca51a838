/*
 * Each frame it scans every known player's synced firedEvents. For remote players, or for all of
 * them when debugging, it forwards each event not yet seen to FileWrangler.WriteToEmulator, so
 * events from another machine reach the local recv folder. Seen events are remembered per player
 * and capped at maxProcessedEvents, and firedEvents is trimmed to maxEventCount. OnGUI draws a
 * debug column per player.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerWrangler 		: MonoBehaviour
{

    public static MultiplayerWrangler instance;
    public List<MagicPlayerHolder> players = new List<MagicPlayerHolder>();
    /// <summary>
    /// Events already handled, per player, oldest first.
    /// </summary>
    public Dictionary<MagicPlayerHolder, List<string>> processedEvents = new Dictionary<MagicPlayerHolder, List<string>>();
    public int maxProcessedEvents = 128;
    public bool debug_detectLocalPlayer = false;

    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        List<MagicPlayerHolder> toRemove = new List<MagicPlayerHolder>();
        foreach (MagicPlayerHolder player in MagicPlayerHolder.allPlayers)
        {
            // Destroyed Unity objects compare equal to null. They are removed after the loop
            // because the list cannot change during foreach.
            if (player == null)
            {
                toRemove.Add(player);
            }
            else
            {
                
                // The local player's own events came from this machine's send folder, so only
                // other players' events are forwarded unless debug_detectLocalPlayer is set.
                if (player != MagicPlayerHolder.localMagicPlayer ||debug_detectLocalPlayer)
                {
                    foreach(string eventId in player.firedEvents)
                    {
                        instance.ProcessEvent(player, eventId);
                    }
                    
                }
                // Removes the oldest first. Because maxProcessedEvents is larger than
                // maxEventCount, an entry still in firedEvents stays remembered and is not written
                // again.
                while (player.firedEvents.Count > player.maxEventCount)
                {
                    player.firedEvents.RemoveAt(0);
                }
            }
        }
        foreach (MagicPlayerHolder player in toRemove)
        {
            MagicPlayerHolder.allPlayers.Remove(player);
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (MagicPlayerHolder.localMagicPlayer !=  null) 
            {
                // The test event has no "_", so receivers record it but write nothing to the recv
                // folder.
                MagicPlayerHolder.localMagicPlayer.CmdFireMessage("TEST-" + UnityEngine.Random.Range(1000, 9999)); 
            }
        }
    }

    public void ProcessEvent(MagicPlayerHolder player, string eventId)
    {
        if (!processedEvents.ContainsKey(player))
        {
            Debug.Log("Making processedEvents for player "+player.netId);
            processedEvents.Add(player, new List<string>());

        }
        List<string> playerEventList = processedEvents[player];
        if (!playerEventList.Contains(eventId))
        {
            Debug.Log("Proccess event "+eventId+ " from player " + player.netId);
            // Example: "12.amb_hit" splits into "12.amb" and "hit", and the name splits on "." to
            // "12", so WriteToEmulator writes recv/12.amb holding "hit!". Only the text between
            // the first and second "_" is passed on.
            string[] eventPair = eventId.Split(new string[] {"_"}, System.StringSplitOptions.None);
            if (eventPair.Length > 1)
            {
                string[] eventParts = eventPair[0].Split(new string[] {"."  }, System.StringSplitOptions.None);

                FileWrangler.instance.WriteToEmulator(eventParts[0], eventPair[1]);
            }

            // Recorded even when nothing was written, so an event without "_" is not checked again
            // on every frame.
            playerEventList.Add(eventId);
            while (playerEventList.Count > maxProcessedEvents)
            {
                playerEventList.RemoveAt(0);
            }
        }
    }

    void OnGUI()
    {

        GUI.Label(new Rect(0.0f, 0.0f, 100.0f, 20.0f), MagicPlayerHolder.allPlayers.Count.ToString());
        if (MagicPlayerHolder.localMagicPlayer != null)
        {
            GUI.Label(new Rect(0.0f, 20.0f, 100.0f, 20.0f), MagicPlayerHolder.localMagicPlayer.ToString());
        }

        if (MagicPlayerHolder.allPlayers.Count > 0)
        {
            // Players share the right half of the screen in equal columns.
            float padding = (Screen.width * 0.5f) / MagicPlayerHolder.allPlayers.Count;
            for (int i = 0; i < MagicPlayerHolder.allPlayers.Count; i++)
            {
                MagicPlayerHolder player = MagicPlayerHolder.allPlayers[i];
                if (player != null)
                {
                  
                    string output = "(" + player.netId + ") ";
                    
                    if (player.isLocalPlayer)
                    {
                        output += "You";
                    }
                    else
                    {
                        output += "Opponent";
                    }
                    output += "\n";

                    output += "Active: " + player.isActiveAndEnabled.ToString() + "\n";
                    // Lists events newest first, from the last index down to 0.
                    for (int k = Mathf.Max(0,player.firedEvents.Count-1); k >= 0; k--)
                    {
                        if (k < player.firedEvents.Count)
                        {
                            output += "\n" + k + ": " + player.firedEvents[k];
                        }
                    }
                    GUI.Label(new Rect((Screen.width * 0.5f) + padding * i, 0.0f, padding, Screen.height * 0.8f), output);
                }
                
            }
        }

    }
}
