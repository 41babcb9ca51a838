// Stand-in for the Photon cloud (not Photon's server): a small relay on loopback that lets the
// Photon stand-in's clients meet. One JSON object a line each way: a lobby with its room list,
// rooms with a master client, custom properties sent to everyone in the room, leave and close.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public sealed class RelayServer
{
    sealed class Client
    {
        public int actor;
        public string nick = "";
        public StreamWriter writer;
        public Room room;
        public bool inLobby;
        public Dictionary<string, string> props = new Dictionary<string, string>();
        public HashSet<string> knownRooms = new HashSet<string>();
    }

    sealed class Room
    {
        public string name;
        public int max;
        public int master;
        public List<Client> players = new List<Client>();
    }

    readonly object gate = new object();
    readonly List<Client> clients = new List<Client>();
    readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    readonly int maxClients;
    TcpListener listener;
    int nextActor = 1;

    public RelayServer(int maxClients = 100) => this.maxClients = maxClients;

    /// <summary>Listens on 127.0.0.1; port 0 takes a free one. Returns the port.</summary>
    public int Start(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Task.Run(AcceptLoop);
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    public void Stop() => listener.Stop();

    async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient socket;
            try { socket = await listener.AcceptTcpClientAsync(); }
            catch { return; }
            _ = Task.Run(() => Serve(socket));
        }
    }

    void Serve(TcpClient socket)
    {
        var stream = socket.GetStream();
        var client = new Client { writer = new StreamWriter(stream) { AutoFlush = true } };
        var reader = new StreamReader(stream);
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
                lock (gate) Handle(client, JsonNode.Parse(line).AsObject());
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
        lock (gate)
        {
            LeaveRoom(client, false);
            clients.Remove(client);
        }
        socket.Close();
    }

    void Handle(Client client, JsonObject op)
    {
        switch ((string)op["op"])
        {
            case "hello":
                if (clients.Count >= maxClients)
                {
                    Send(client, new JsonObject { ["ev"] = "disconnect", ["cause"] = "MaxCcuReached" });
                    client.writer.BaseStream.Close();
                    return;
                }
                // Actor numbers are counted once for the whole server and kept from room to room
                // here, unlike Photon, which numbers the actors of each room from 1 as they join
                // it.
                client.actor = nextActor++;
                client.nick = (string)op["nick"] ?? "";
                clients.Add(client);
                Send(client, new JsonObject { ["ev"] = "master", ["actor"] = client.actor });
                break;
            case "lobby":
                client.inLobby = true;
                SendRoomList(client);
                break;
            case "create":
                string name = (string)op["room"];
                if (rooms.ContainsKey(name))
                {
                    Send(client, Failure("createFailed", 32766, "A game with the specified id already exist."));
                    return;
                }
                // A max of 0 leaves this room full to join and never picked by random here, unlike
                // Photon, where MaxPlayers 0 means no limit on players.
                rooms[name] = new Room { name = name, max = (int)op["max"], master = client.actor };
                Enter(client, rooms[name], true);
                break;
            case "join":
                // A room that does not exist and a full one both give 32765 here, while Photon
                // gives 32758 when the room does not exist.
                if (!rooms.TryGetValue((string)op["room"], out Room room) || room.players.Count >= room.max)
                    Send(client, Failure("joinFailed", 32765, "Game does not exist or is full."));
                else
                    Enter(client, room, false);
                break;
            case "random":
                Room open = rooms.Values.FirstOrDefault(r => r.players.Count < r.max);
                if (open == null) Send(client, Failure("randomFailed", 32760, "No match found"));
                else Enter(client, open, false);
                break;
            case "props":
                Client target = client.room?.players.FirstOrDefault(p => p.actor == (int)op["actor"]);
                if (target == null) return;
                foreach (var pair in op["props"].AsObject()) target.props[pair.Key] = (string)pair.Value;
                foreach (Client player in client.room.players)
                    Send(player, new JsonObject { ["ev"] = "props", ["actor"] = target.actor, ["props"] = op["props"].DeepClone() });
                break;
            case "leave":
                LeaveRoom(client, true);
                break;
            case "close":
                Client closed = client.room?.players.FirstOrDefault(p => p.actor == (int)op["actor"]);
                if (closed != null && client.room.master == client.actor) LeaveRoom(closed, true);
                break;
        }
    }

    static JsonObject Failure(string ev, int code, string message) => new JsonObject { ["ev"] = ev, ["code"] = code, ["msg"] = message };

    void Enter(Client client, Room room, bool created)
    {
        foreach (Client other in room.players) Send(other, new JsonObject { ["ev"] = "entered", ["player"] = Describe(client) });
        room.players.Add(client);
        client.room = room;
        client.inLobby = false;
        client.props.Clear();
        Send(client, new JsonObject
        {
            ["ev"] = "joined", ["room"] = room.name, ["max"] = room.max, ["master"] = room.master, ["created"] = created,
            ["players"] = new JsonArray(room.players.Select(p => (JsonNode)Describe(p)).ToArray()),
        });
        UpdateLobbies();
    }

    void LeaveRoom(Client client, bool backToMaster)
    {
        Room room = client.room;
        if (room == null) return;
        room.players.Remove(client);
        client.room = null;
        if (room.players.Count == 0) rooms.Remove(room.name);
        else
        {
            if (room.master == client.actor) room.master = room.players[0].actor;
            foreach (Client other in room.players)
                Send(other, new JsonObject { ["ev"] = "playerLeft", ["actor"] = client.actor, ["master"] = room.master });
        }
        if (backToMaster)
        {
            Send(client, new JsonObject { ["ev"] = "left" });
            Send(client, new JsonObject { ["ev"] = "master", ["actor"] = client.actor });
        }
        UpdateLobbies();
    }

    static JsonObject Describe(Client c)
    {
        var props = new JsonObject();
        foreach (var pair in c.props) props[pair.Key] = pair.Value;
        return new JsonObject { ["actor"] = c.actor, ["nick"] = c.nick, ["props"] = props };
    }

    void UpdateLobbies()
    {
        foreach (Client c in clients.Where(c => c.inLobby)) SendRoomList(c);
    }

    /// <summary>Every room, and a removal for each room this client was told of that is gone.</summary>
    void SendRoomList(Client client)
    {
        var list = new JsonArray();
        foreach (Room r in rooms.Values)
            list.Add(new JsonObject { ["name"] = r.name, ["count"] = r.players.Count, ["max"] = r.max, ["removed"] = false });
        foreach (string gone in client.knownRooms.Where(n => !rooms.ContainsKey(n)).ToList())
        {
            list.Add(new JsonObject { ["name"] = gone, ["count"] = 0, ["max"] = 0, ["removed"] = true });
            client.knownRooms.Remove(gone);
        }
        client.knownRooms.UnionWith(rooms.Keys);
        Send(client, new JsonObject { ["ev"] = "rooms", ["rooms"] = list });
    }

    static void Send(Client client, JsonObject message)
    {
        try { client.writer.WriteLine(message.ToJsonString()); }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
    }
}
