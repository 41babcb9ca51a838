// Stand-in for TwitchLib (not TwitchLib itself): the members TwitchWrangler calls, speaking plain
// IRC to the chat server stand-in (ngircd, config in stubs/ngircd.conf). Its address is the
// setting TWITCH_IRC_ADDRESS (host:port, default 127.0.0.1:6667).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TwitchLib.Client.Events;
using TwitchLib.Client.Extensions;
using TwitchLib.Client.Models;
using TwitchLib.Client.Models.Internal;
using TwitchLib.Communication.Events;
using TwitchLib.Communication.Interfaces;

namespace TwitchLib.Communication.Events
{
    public class OnMessageEventArgs : EventArgs { public string Message; }
    public class OnDisconnectedEventArgs : EventArgs { }
}

namespace TwitchLib.Communication.Interfaces
{
    public interface IClient
    {
        event EventHandler<OnMessageEventArgs> OnMessage;
        event EventHandler<OnDisconnectedEventArgs> OnDisconnected;
        void Open();
        void Send(string message);
        void Close();
    }
}

namespace TwitchLib.Communication.Clients
{
    /// <summary>A line-based connection; lines arrive on a reader thread.</summary>
    public class TcpClient : IClient
    {
        /// <summary>
        /// Unlike TwitchLib's client, which connects to Twitch's own chat server over TLS, this one
        /// opens a plain connection to the address read here once, when the class is first used.
        /// </summary>
        public static string ServerAddress = Environment.GetEnvironmentVariable("TWITCH_IRC_ADDRESS") ?? "127.0.0.1:6667";
        System.Net.Sockets.TcpClient socket;
        StreamWriter writer;
        public event EventHandler<OnMessageEventArgs> OnMessage;
        public event EventHandler<OnDisconnectedEventArgs> OnDisconnected;

        public void Open()
        {
            string[] parts = ServerAddress.Split(':');
            socket = new System.Net.Sockets.TcpClient();
            socket.Connect(parts[0], int.Parse(parts[1]));
            writer = new StreamWriter(socket.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            var reader = new StreamReader(socket.GetStream());
            Task.Run(() =>
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null) OnMessage?.Invoke(this, new OnMessageEventArgs { Message = line });
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
                OnDisconnected?.Invoke(this, new OnDisconnectedEventArgs());
            });
        }

        public void Send(string message)
        {
            lock (this) writer?.WriteLine(message);
        }

        public void Close() => socket?.Close();
    }
}

namespace TwitchLib.Client.Models
{
    public class ConnectionCredentials
    {
        public string TwitchUsername { get; }
        public string TwitchOAuth { get; }

        public ConnectionCredentials(string twitchUsername, string twitchOAuth)
        {
            TwitchUsername = twitchUsername;
            TwitchOAuth = twitchOAuth.StartsWith("oauth:") ? twitchOAuth : "oauth:" + twitchOAuth;
        }
    }

    public class ChatMessage
    {
        public string Username { get; internal set; }
        public string Channel { get; internal set; }
        public string Message { get; internal set; }
    }
}

namespace TwitchLib.Client.Models.Internal
{
    /// <summary>One IRC line: ":prefix COMMAND param ... :trailing".</summary>
    public class IrcMessage
    {
        public string User = "";
        public string Command = "";
        public string[] Parameters = new string[0];
        public string Trailing = "";

        public static IrcMessage Parse(string line)
        {
            var message = new IrcMessage();
            if (line.StartsWith(":"))
            {
                int space = line.IndexOf(' ');
                message.User = line.Substring(1, (space < 0 ? line.Length : space) - 1).Split('!')[0];
                line = space < 0 ? "" : line.Substring(space + 1);
            }
            int colon = line.IndexOf(" :", StringComparison.Ordinal);
            if (colon >= 0)
            {
                message.Trailing = line.Substring(colon + 2);
                line = line.Substring(0, colon);
            }
            else if (line.StartsWith(":"))
            {
                message.Trailing = line.Substring(1);
                line = "";
            }
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            message.Command = words.Length > 0 ? words[0] : "";
            message.Parameters = words.Length > 1 ? words[1..] : new string[0];
            return message;
        }
    }
}

namespace TwitchLib.Client.Extensions
{
    public static class ChannelNameExtensions
    {
        /// <summary>A channel name as IRC writes it: "#" and lower case.</summary>
        public static string AsIrcChannel(this string channel) => "#" + channel.TrimStart('#').ToLowerInvariant();
    }
}

namespace TwitchLib.Client.Events
{
    public class OnConnectedArgs : EventArgs
    {
        public string BotUsername;
        public string AutoJoinChannel;
    }

    public class OnMessageReceivedArgs : EventArgs
    {
        public ChatMessage ChatMessage;
    }
}

namespace TwitchLib.Client
{
    /// <summary>Logs in to the chat, joins one channel, and reads and sends its messages.</summary>
    public class TwitchClient
    {
        ConnectionCredentials credentials;
        string channel;
        readonly IClient client;

        public event EventHandler<OnConnectedArgs> OnConnected;
        public event EventHandler<OnDisconnectedEventArgs> OnDisconnected;
        public event EventHandler<OnMessageReceivedArgs> OnMessageReceived;

        public TwitchClient(IClient client = null)
        {
            this.client = client ?? new Communication.Clients.TcpClient();
            this.client.OnMessage += (sender, e) => HandleLine(e.Message);
            this.client.OnDisconnected += (sender, e) => Raise(() => OnDisconnected?.Invoke(this, e));
        }

        public void Initialize(ConnectionCredentials credentials, string channel = null)
        {
            this.credentials = credentials;
            this.channel = channel;
        }

        public void Connect()
        {
            try
            {
                client.Open();
            }
            catch (System.Net.Sockets.SocketException)
            {
                Raise(() => OnDisconnected?.Invoke(this, new OnDisconnectedEventArgs()));
                return;
            }
            // No PASS: the chat stand-in has no sign-in, and ngircd refuses a password it was not given.
            client.Send("NICK " + credentials.TwitchUsername);
            client.Send("USER " + credentials.TwitchUsername + " 0 * :" + credentials.TwitchUsername);
        }

        public void Disconnect() => client.Close();

        /// <summary>
        /// Before Connect, the writer is null and the message is dropped without a word here, while
        /// TwitchLib throws when the client was not initialized.
        /// </summary>
        public void SendMessage(string channel, string message) => client.Send("PRIVMSG " + channel.AsIrcChannel() + " :" + message);

        /// <summary>Where the events are raised; here on the reader thread, in TwitchLib.Unity.Client on the main thread.</summary>
        protected virtual void Raise(Action raise) => raise();

        void HandleLine(string line)
        {
            IrcMessage message = IrcMessage.Parse(line);
            switch (message.Command)
            {
                case "PING":
                    client.Send("PONG :" + message.Trailing);
                    break;
                case "001":
                    if (channel != null) client.Send("JOIN " + channel.AsIrcChannel());
                    Raise(() => OnConnected?.Invoke(this, new OnConnectedArgs { BotUsername = credentials.TwitchUsername, AutoJoinChannel = channel }));
                    break;
                case "PRIVMSG":
                    var chat = new ChatMessage { Username = message.User, Channel = message.Parameters[0].TrimStart('#'), Message = message.Trailing };
                    Raise(() => OnMessageReceived?.Invoke(this, new OnMessageReceivedArgs { ChatMessage = chat }));
                    break;
            }
        }
    }
}

namespace TwitchLib.Unity
{
    /// <summary>A TwitchClient whose events are raised on the main thread that made it.</summary>
    public class Client : TwitchLib.Client.TwitchClient
    {
        readonly SynchronizationContext mainThread = SynchronizationContext.Current;

        protected override void Raise(Action raise)
        {
            if (mainThread == null) raise();
            else mainThread.Post(_ => raise(), null);
        }
    }
}
