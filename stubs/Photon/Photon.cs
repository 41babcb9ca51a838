// Stand-in for Photon PUN (not PUN itself): the members Launcher and PlayerSettings call, talking
// to the relay server in stubs/PhotonRelay. Its address is the setting PHOTON_RELAY_ADDRESS
// (host:port, default 127.0.0.1:5055). Callbacks reach every enabled MonoBehaviourPunCallbacks on
// the main thread, in the frame after the server's message arrives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>A missing key reads as null, as in Photon.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }
    }
}

namespace Photon.Realtime
{
    public enum DisconnectCause
    {
        None, ExceptionOnConnect, Exception, ServerTimeout, ClientTimeout, DisconnectByServerLogic,
        DisconnectByServerReasonUnknown, InvalidAuthentication, MaxCcuReached, InvalidRegion,
        OperationNotAllowedInCurrentState, DisconnectByClientLogic, DisconnectByOperationLimit,
    }

    public class TypedLobby { }

    public class WebFlags { }

    public class RoomOptions
    {
        public int MaxPlayers;
    }

    public class RoomInfo
    {
        public string Name { get; internal set; }
        public int PlayerCount { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool RemovedFromList { get; internal set; }
    }

    public class Room : RoomInfo
    {
        internal readonly SortedDictionary<int, Player> players = new SortedDictionary<int, Player>();
        internal int masterClientId;
        public new int PlayerCount => players.Count;
    }

    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string NickName { get; set; } = "";
        public bool IsLocal { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();
        public bool IsMasterClient => Pun.PhotonNetwork.CurrentRoom != null && Pun.PhotonNetwork.CurrentRoom.masterClientId == ActorNumber;

        /// <summary>In a room, the server sets them and tells everyone there; outside one, they are only set here.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, WebFlags webFlags = null)
        {
            // This stub ignores expectedProperties and webFlags; in PUN, expectedProperties lets
            // the server apply the change only when the current values match them.
            if (Pun.PhotonNetwork.CurrentRoom == null)
            {
                foreach (var pair in propertiesToSet) CustomProperties[pair.Key] = pair.Value;
                return true;
            }
            var props = new JsonObject();
            // Every value is sent as its string, so an int or bool property reads back as a string
            // after the round trip; PUN keeps the value's type.
            foreach (var pair in propertiesToSet) props[pair.Key.ToString()] = pair.Value?.ToString();
            return Pun.PhotonNetwork.Send(new JsonObject { ["op"] = "props", ["actor"] = ActorNumber, ["props"] = props });
        }

        public override string ToString() => "#" + ActorNumber + " '" + NickName + "'";
    }
}

namespace Photon.Pun
{
    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnEnable() => PhotonNetwork.targets.Add(this);
        public virtual void OnDisable() => PhotonNetwork.targets.Remove(this);
        public virtual void OnConnectedToMaster() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
    }

    /// <summary>Hands the server's messages to the callbacks once a frame, on the main thread.</summary>
    sealed class PhotonHandler : MonoBehaviour
    {
        void Update() => PhotonNetwork.Dispatch();
    }

    public static class PhotonNetwork
    {
        public static string ServerAddress = Environment.GetEnvironmentVariable("PHOTON_RELAY_ADDRESS") ?? "127.0.0.1:5055";
        public static bool AutomaticallySyncScene;
        public static string GameVersion = "";

        internal static readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        static readonly ConcurrentQueue<JsonObject> inbox = new ConcurrentQueue<JsonObject>();
        static TcpClient socket;
        static StreamWriter writer;
        static PhotonHandler handler;
        static int generation;

        public static Player LocalPlayer { get; } = new Player { IsLocal = true, ActorNumber = -1 };
        public static Room CurrentRoom { get; private set; }
        public static bool IsConnected { get; private set; }

        public static string NickName
        {
            get => LocalPlayer.NickName;
            set => LocalPlayer.NickName = value ?? "";
        }

        public static Player[] PlayerList => CurrentRoom?.players.Values.ToArray() ?? new Player[0];
        public static Player[] PlayerListOthers => PlayerList.Where(p => !p.IsLocal).ToArray();

        public static bool ConnectUsingSettings()
        {
            if (socket != null) return false;
            if (handler == null)
            {
                handler = new GameObject("PhotonMono").AddComponent<PhotonHandler>();
                UnityEngine.Object.DontDestroyOnLoad(handler);
            }
            socket = new TcpClient();
            TcpClient mine = socket;
            int current = ++generation;
            Task.Run(() => Run(mine, current));
            return true;
        }

        static void Run(TcpClient mine, int generation)
        {
            string cause = nameof(DisconnectCause.ExceptionOnConnect);
            try
            {
                string[] parts = ServerAddress.Split(':');
                mine.Connect(parts[0], int.Parse(parts[1]));
                cause = nameof(DisconnectCause.ServerTimeout);
                var stream = mine.GetStream();
                writer = new StreamWriter(stream) { AutoFlush = true };
                Send(new JsonObject { ["op"] = "hello", ["nick"] = NickName, ["version"] = GameVersion });
                var reader = new StreamReader(stream);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JsonObject ev = JsonNode.Parse(line).AsObject();
                    if ((string)ev["ev"] == "disconnect") cause = (string)ev["cause"];
                    else inbox.Enqueue(ev);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
            inbox.Enqueue(new JsonObject { ["ev"] = "closed", ["cause"] = cause, ["generation"] = generation });
        }

        internal static bool Send(JsonObject op)
        {
            try { writer?.WriteLine(op.ToJsonString()); return writer != null; }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { return false; }
        }

        public static void Disconnect()
        {
            if (socket == null) return;
            socket.Close();
            inbox.Enqueue(new JsonObject { ["ev"] = "closed", ["cause"] = nameof(DisconnectCause.DisconnectByClientLogic), ["generation"] = generation });
        }

        public static bool JoinLobby(TypedLobby typedLobby = null) => Send(new JsonObject { ["op"] = "lobby" });
        public static bool JoinRandomRoom() => Send(new JsonObject { ["op"] = "random" });
        public static bool JoinRoom(string roomName) => Send(new JsonObject { ["op"] = "join", ["room"] = roomName });
        public static bool LeaveRoom(bool becomeInactive = true) => Send(new JsonObject { ["op"] = "leave" });
        /// <summary>
        /// This stub has no master-client check; PUN refuses this call and returns false unless the
        /// local player is the master client.
        /// </summary>
        public static bool CloseConnection(Player kickPlayer) => Send(new JsonObject { ["op"] = "close", ["actor"] = kickPlayer.ActorNumber });

        /// <summary>
        /// With no options this stub asks for a limit of 20 players; in PUN a missing RoomOptions
        /// leaves MaxPlayers at 0, which means no limit.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null) =>
            Send(new JsonObject { ["op"] = "create", ["room"] = roomName, ["max"] = roomOptions?.MaxPlayers ?? 20 });

        static void Each(Action<MonoBehaviourPunCallbacks> callback)
        {
            foreach (MonoBehaviourPunCallbacks target in targets.ToList())
            {
                try { callback(target); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static Player ReadPlayer(JsonNode node)
        {
            int actor = (int)node["actor"];
            Player player = actor == LocalPlayer.ActorNumber ? LocalPlayer : new Player { ActorNumber = actor, NickName = (string)node["nick"] };
            player.CustomProperties.Clear();
            foreach (var pair in node["props"].AsObject()) player.CustomProperties[pair.Key] = (string)pair.Value;
            return player;
        }

        internal static void Dispatch()
        {
            while (inbox.TryDequeue(out JsonObject ev))
            {
                switch ((string)ev["ev"])
                {
                    case "master":
                        IsConnected = true;
                        LocalPlayer.ActorNumber = (int)ev["actor"];
                        Each(t => t.OnConnectedToMaster());
                        break;
                    case "rooms":
                        var list = ev["rooms"].AsArray().Select(r => new RoomInfo
                        {
                            Name = (string)r["name"], PlayerCount = (int)r["count"], MaxPlayers = (int)r["max"], RemovedFromList = (bool)r["removed"],
                        }).ToList();
                        Each(t => t.OnRoomListUpdate(list));
                        break;
                    case "joined":
                        CurrentRoom = new Room { Name = (string)ev["room"], MaxPlayers = (int)ev["max"], masterClientId = (int)ev["master"] };
                        LocalPlayer.CustomProperties.Clear();
                        foreach (JsonNode p in ev["players"].AsArray()) { Player player = ReadPlayer(p); CurrentRoom.players[player.ActorNumber] = player; }
                        if ((bool)ev["created"]) Each(t => t.OnCreatedRoom());
                        Each(t => t.OnJoinedRoom());
                        break;
                    case "createFailed":
                        Each(t => t.OnCreateRoomFailed((short)(int)ev["code"], (string)ev["msg"]));
                        break;
                    case "joinFailed":
                        Each(t => t.OnJoinRoomFailed((short)(int)ev["code"], (string)ev["msg"]));
                        break;
                    case "randomFailed":
                        Each(t => t.OnJoinRandomFailed((short)(int)ev["code"], (string)ev["msg"]));
                        break;
                    case "entered":
                        if (CurrentRoom == null) break;
                        Player entered = ReadPlayer(ev["player"]);
                        CurrentRoom.players[entered.ActorNumber] = entered;
                        Each(t => t.OnPlayerEnteredRoom(entered));
                        break;
                    case "playerLeft":
                        if (CurrentRoom == null || !CurrentRoom.players.Remove((int)ev["actor"], out Player gone)) break;
                        CurrentRoom.masterClientId = (int)ev["master"];
                        Each(t => t.OnPlayerLeftRoom(gone));
                        break;
                    case "props":
                        if (CurrentRoom == null || !CurrentRoom.players.TryGetValue((int)ev["actor"], out Player target)) break;
                        var changed = new Hashtable();
                        foreach (var pair in ev["props"].AsObject()) changed[pair.Key] = target.CustomProperties[pair.Key] = (string)pair.Value;
                        Each(t => t.OnPlayerPropertiesUpdate(target, changed));
                        break;
                    case "left":
                        CurrentRoom = null;
                        Each(t => t.OnLeftRoom());
                        break;
                    case "closed":
                        if (socket == null || (int)ev["generation"] != generation) break;
                        socket.Close();
                        socket = null;
                        writer = null;
                        IsConnected = false;
                        CurrentRoom = null;
                        DisconnectCause cause = Enum.Parse<DisconnectCause>((string)ev["cause"]);
                        Each(t => t.OnDisconnected(cause));
                        break;
                }
            }
        }
    }
}
