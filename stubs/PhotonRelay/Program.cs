// Starts the Photon stand-in's relay server: dotnet run --project stubs/PhotonRelay [-- PORT [MAX_CLIENTS]]
using System;
using System.Threading;

int port = args.Length > 0 ? int.Parse(args[0]) : 5055;
int maxClients = args.Length > 1 ? int.Parse(args[1]) : 100;
port = new RelayServer(maxClients).Start(port);
Console.WriteLine("Photon relay listening on 127.0.0.1:" + port);
Thread.Sleep(Timeout.Infinite);
