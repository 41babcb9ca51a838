/*
 * Tests the online VS screen against a local RelayServer, with a second player acted by Opponent
 * over a line-based TCP protocol. ConnectAsAlice starts the relay, points PhotonNetwork at it,
 * names the local player and clicks Connect; each test then steps frames until the expected GUI
 * text appears. The first test follows a room from creation through an opponent's request and
 * approval to ring events exchanged as room properties. The others check failed joins and a full
 * server, and each test stops its relay.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class LauncherTests : SceneTest
{
    /// <summary>A second player speaking the relay's protocol, one JSON object a line.</summary>
    sealed class Opponent
    {
        readonly StreamReader reader;
        readonly StreamWriter writer;

        public Opponent(int port)
        {
            var stream = new TcpClient("127.0.0.1", port).GetStream();
            reader = new StreamReader(stream);
            // AutoFlush sends each Say at once instead of holding it in the buffer.
            writer = new StreamWriter(stream) { AutoFlush = true };
        }

        public void Say(string json) => writer.WriteLine(json);

        public JsonNode WaitFor(string ev)
        {
            JsonNode message;
            // Messages with other ev values are read and dropped, so a later call can never see
            // them.
            do message = JsonNode.Parse(reader.ReadLine()); while ((string)message["ev"] != ev);
            return message;
        }
    }

    /// <summary>Opens the VS screen as alice and clicks Connect, against the relay given. Returns its port.</summary>
    int ConnectAsAlice(RelayServer relay)
    {
        // The relay's port is known only once it has started, so the value Start returns is used
        // here and by Opponent.
        int port = relay.Start(0);
        PhotonNetwork.ServerAddress = "127.0.0.1:" + port;
        PlayerPrefs.SetString("playerName", "alice");
        Scenes.Build("PhotonLauncher");
        Frames(2);
        Click("Connect");
        return port;
    }

    [Fact]
    public void OpponentRingEventsBecomeRecvFilesAndLocalEventsAreSentOnlyWhenTheRoomIsFull()
    {
        var relay = new RelayServer();
        int port = ConnectAsAlice(relay);
        FramesUntil(() => Shows("Create match"));
        Click("Create match");
        FramesUntil(() => Shows("Awaiting an opponent"));

        Send("ring.txt", "5");
        Frames(2);
        // While the room still waits for a second player, the local ring event is not sent.
        Assert.Empty(Launcher.instance.sentEvents);

        var bob = new Opponent(port);
        bob.Say("{\"op\":\"hello\",\"nick\":\"bob\"}");
        // The master message gives bob the actor number he must quote in his own props messages.
        int bobActor = (int)bob.WaitFor("master")["actor"];
        bob.Say(new JsonObject { ["op"] = "join", ["room"] = PhotonNetwork.CurrentRoom.Name }.ToJsonString());
        FramesUntil(() => Shows("bob wants to join you"));
        // Not yet allowed: bob's event is not written.
        bob.Say("{\"op\":\"props\",\"actor\":" + bobActor + ",\"props\":{\"ringEvent_3\":\"jump.txt_4\"}}");
        // Waiting for the props message to come back means the relay has handled it before Allow
        // is clicked.
        bob.WaitFor("props");
        Click("Allow");
        FramesUntil(() => Shows("Playing against bob"));
        bob.Say("{\"op\":\"props\",\"actor\":" + bobActor + ",\"props\":{\"ringEvent_7\":\"ring.txt_5\"}}");
        FramesUntil(() => Received().Length > 0);
        // The property value ring.txt_5 becomes a ring.amb file in recv whose first line is 5!.
        Assert.Equal(new[] { "5!" }, Received());
        Assert.Equal(magicBox + "\\recv/ring.amb", Directory.GetFiles(recvFolder).Single());

        Send("ring.txt", "6");
        Frames();
        Assert.Single(Launcher.instance.sentEvents);
        JsonNode sent;
        // Props from bob himself, and those without a ringEvent_ key, are skipped until alice's
        // event arrives.
        do sent = bob.WaitFor("props"); while ((int)sent["actor"] == bobActor || !sent["props"].ToJsonString().Contains("ringEvent_"));
        // The value joins the send file's name and its first line with an underscore.
        Assert.Equal("ring.txt_6", (string)sent["props"].AsObject().Single().Value);

        Click("Leave match");
        FramesUntil(() => Shows("Create match"));
        Assert.False(Launcher.instance.isInRoom);
        relay.Stop();
        PhotonNetwork.Disconnect();
        Frames();
    }

    [Fact]
    public void FailedJoinsBringBackTheRoomList()
    {
        var relay = new RelayServer();
        ConnectAsAlice(relay);
        FramesUntil(() => Shows("Create match"));

        // With no room to join, the random join fails and the screen returns to its room list.
        Launcher.instance.JoinRandomRoom();
        FramesUntil(() => !Launcher.instance.isJoiningRoom && Shows("Create match"));
        Launcher.instance.gameObject.SendMessage("JoinRoomByName", "gone");
        FramesUntil(() => !Launcher.instance.isJoiningRoom && Shows("Create match"));
        relay.Stop();
        PhotonNetwork.Disconnect();
        Frames();
    }

    [Fact]
    public void FullServerDisconnectsWithItsCauseShownAndConnectIsOfferedAgain()
    {
        var relay = new RelayServer(maxClients: 0);
        ConnectAsAlice(relay);
        FramesUntil(() => Shows("Connection failed: Too many other players on the cloud service"));
        Assert.True(Shows("Connect"));
        relay.Stop();
    }
}
