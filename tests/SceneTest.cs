/*
 * Base for every test class. The constructor gives each test a new temporary folder holding a
 * _magicbox folder, makes it the working folder, points PlayerPrefs there and resets the engine,
 * and Dispose resets it again. Tests run one at a time because they share that working folder, the
 * prefs path and static engine state. The helpers step frames, find and answer GUI elements by
 * their text, write emulator send files and read back what appears in recv.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the player afresh in a folder of its own, holding a _magicbox folder.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string folder = Directory.CreateTempSubdirectory("communicator").FullName;
    protected string magicBox => Path.Combine(folder, "_magicbox");
    protected string sendFolder => magicBox + "\\send";
    protected string recvFolder => magicBox + "\\recv";

    protected SceneTest()
    {
        // Relative paths used by tests and game, such as the record and music files, resolve
        // inside this folder.
        Directory.SetCurrentDirectory(folder);
        Directory.CreateDirectory(magicBox);
        PlayerPrefs.path = Path.Combine(folder, "prefs.json");
        PlayerPrefs.SetString("pathToMagicBox", magicBox);
        Engine.Reset();
        // Emptied so that a test looking for a single connector sees only the one its own scene
        // made.
        USBConnector.instances.Clear();
        // Scenes loaded from inside the game, such as by a title-menu button, are built by the
        // same Scenes.Build the tests use.
        Engine.sceneBuilder = Scenes.Build;
    }

    public void Dispose() => Engine.Reset();

    protected static void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    /// <summary>Runs frames until the condition holds, for at most ten seconds.</summary>
    protected static void FramesUntil(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
            Engine.Frame();
            // The short sleep gives socket and serial traffic time between frames.
            Thread.Sleep(5);
        }
    }

    protected static GUIElement Element(string text) => GUI.elements.First(e => e.text == text);

    protected static bool Shows(string text) => GUI.elements.Any(e => e.text == text);

    protected static void Click(string text)
    {
        GUI.Answer(Element(text).index, true);
        Frames();
    }

    /// <summary>
    /// The text is followed by a newline, so a one-line text is the file's whole first line.
    /// </summary>
    protected void Send(string fileName, string text) => File.WriteAllText(Path.Combine(sendFolder, fileName), text + "\n");

    /// <summary>The first lines of the files written for the emulator, oldest first.</summary>
    protected string[] Received() => Directory.Exists(recvFolder)
        ? new DirectoryInfo(recvFolder).GetFiles().OrderBy(f => f.LastWriteTimeUtc).Select(f => File.ReadAllLines(f.FullName)[0]).ToArray()
        : new string[0];
}
