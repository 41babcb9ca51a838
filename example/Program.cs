// The host: does the Unity player's part. It builds the scene that is loaded, runs frames all the
// time, and hands in the user's clicks and keys, read one command a line from standard input:
//   show | click N | type N TEXT | slide N VALUE | key NAME | quit
// The optional argument names the scene to start in (BossRushScene starts the boss-rush timer).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

var commands = new ConcurrentQueue<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) commands.Enqueue(line);
    commands.Enqueue("quit");
}) { IsBackground = true }.Start();

Engine.sceneBuilder = Scenes.Build;
Scenes.Build(args.Length > 0 ? args[0] : Scenes.Title);
var clock = Stopwatch.StartNew();
double last = 0;
while (true)
{
    while (commands.TryDequeue(out string command))
    {
        string[] words = command.Trim().Split(' ', 3);
        switch (words[0])
        {
            case "quit":
                return;
            case "show":
                foreach (GUIElement element in GUI.elements) Console.WriteLine(element.index + " " + element.kind + ": " + element.text.Replace("\n", " | "));
                foreach (TextMesh mesh in Engine.Components<TextMesh>()) Console.WriteLine("TextMesh " + mesh.gameObject.name + ": " + mesh.text.Replace("\n", " | "));
                break;
            case "click":
                GUI.Answer(int.Parse(words[1]), true);
                break;
            case "type":
                GUI.Answer(int.Parse(words[1]), words.Length > 2 ? words[2] : "");
                break;
            case "slide":
                GUI.Answer(int.Parse(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture));
                break;
            case "key":
                Input.PressKey(Enum.Parse<KeyCode>(words[1]));
                break;
            default:
                Console.WriteLine("Commands: show, click N, type N TEXT, slide N VALUE, key NAME, quit");
                break;
        }
    }
    double now = clock.Elapsed.TotalSeconds;
    Engine.Frame((float)(now - last));
    last = now;
    Thread.Sleep(16);
}
