/*
 * Builds the networking objects by hand instead of loading a scene. The first test checks that an
 * event fired by another player's MagicPlayerHolder is written once to the recv folder, and that
 * the local player's send-folder events are recorded but not written back to itself. The second
 * checks GlobalEventHandler waking a disabled behaviour and passing an event's text to a named
 * method.
 */
using System.IO;
using Mirror;
using UnityEngine;
using Xunit;

public class RelayAndEventTests : SceneTest
{
    [Fact]
    public void OtherPlayersEventsAreWrittenOnceAndLocalSendFolderEventsAreFired()
    {
        new GameObject("Camera").AddComponent<Camera>();
        new GameObject("FileWrangler").AddComponent<FileWrangler>().backgroundColours.Add(Color.clear);
        MultiplayerWrangler wrangler = new GameObject("MultiplayerWrangler").AddComponent<MultiplayerWrangler>();
        GameObject playerPrefab = GameObject.CreatePrefab("Player");
        playerPrefab.AddComponent<MagicPlayerHolder>();
        MagicNetworkManager manager = new GameObject("NetworkManager").AddComponent<MagicNetworkManager>();
        manager.playerPrefab = playerPrefab;
        // Starting the host spawns the local player from the prefab; a second instance is spawned
        // separately so that a non-local player can fire events.
        manager.StartHost();
        GameObject otherObject = Object.Instantiate(playerPrefab);
        NetworkServer.Spawn(otherObject);
        MagicPlayerHolder other = otherObject.GetComponent<MagicPlayerHolder>();
        MagicPlayerHolder local = MagicPlayerHolder.localMagicPlayer;
        Assert.NotSame(other, local);

        other.CmdFireMessage("ring.txt_5");
        Frames();
        Assert.Equal("5!", File.ReadAllLines(recvFolder + "/ring.amb")[0]);
        File.Delete(recvFolder + "/ring.amb");
        Frames(3);
        // The file stays gone after it is deleted and more frames run, so each event is written
        // only once.
        Assert.False(File.Exists(recvFolder + "/ring.amb"));

        Send("mine.txt", "7");
        Frames(2);
        Assert.Equal("mine.txt_7", local.firedEvents[0]);
        Assert.False(File.Exists(recvFolder + "/mine.amb"));
        // With this set, the local player's own event is written as well.
        wrangler.debug_detectLocalPlayer = true;
        Frames();
        Assert.True(File.Exists(recvFolder + "/mine.amb"));
    }

    sealed class ScoreKeeper : MonoBehaviour
    {
        public string values;
        /// <summary>
        /// Private and never called directly, it is reached through the name given in functionName.
        /// </summary>
        void AddScore(string received) => values = received;
    }

    [Fact]
    public void RegisteredObjectEnablesBehavioursAndReceivesMessages()
    {
        GlobalEventHandler handler = new GameObject("GlobalEventHandler").AddComponent<GlobalEventHandler>();
        GameObject listener = new GameObject("Listener");
        ScoreKeeper keeper = listener.AddComponent<ScoreKeeper>();
        keeper.enabled = false;
        RegisterForGlobalEvents register = listener.AddComponent<RegisterForGlobalEvents>();
        register.responders.Add(new GlobalListenerPair { call = "wake", behaviour = keeper });
        register.objects.Add(new GlobalListenerObjectRef { call = "score", functionName = "AddScore" });
        Frames();

        handler.FireEvent("wake");
        Assert.True(keeper.enabled);
        // AddScore receives the text after the call name and its colon, here 10:bob.
        handler.FireEvent("score:10:bob");
        Assert.Equal("10:bob", keeper.values);
    }
}
