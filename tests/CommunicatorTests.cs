/*
 * Checks three screens: the title menu's version texts and its button that loads the Twitch scene,
 * the USB screen judging and saving the _magicbox path, and the emulator send folder being read,
 * emptied and passed to the open screen. Each test builds a scene through Scenes.Build and steps
 * frames before it reads the GUI elements.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CommunicatorTests : SceneTest
{
    [Fact]
    public void TitleMenuShowsTheVersionAndItsButtonsOpenTheirScreens()
    {
        Scenes.Build(Scenes.Title);
        Frames();
        Assert.True(Shows("Magic Box VS Communicator, version 0.12.0"));
        Assert.Equal("Version 0.12.0.0", Engine.Components<VersionText>().Single().text.text);

        Click("Twitch Integration");
        Assert.NotNull(Object.FindObjectOfType<TwitchWrangler>());
        Assert.Null(Object.FindObjectOfType<TitleMenu>());
        Assert.NotNull(CommunicatorManager.instance);
    }

    [Fact]
    public void MagicBoxPathIsSavedAndJudgedAndF8HidesTheInterface()
    {
        // An empty saved path makes the screen open in its error state.
        PlayerPrefs.SetString("pathToMagicBox", "");
        Scenes.Build("USBInterfaceScene");
        Frames();
        Assert.True(Shows("Cannot find directory at this path"));

        string other = Path.Combine(folder, "elsewhere");
        Directory.CreateDirectory(other);
        // The path field is found by its empty text. Once answered it holds the new path, which is
        // why the next answer looks it up by other.
        GUI.Answer(Element("").index, other);
        Frames(2);
        Assert.True(Shows("The path needs to end with \"_magicbox\""));
        Assert.False(FileWrangler.instance.hasValidMagicBoxPath);

        GUI.Answer(Element(other).index, magicBox);
        Frames(2);
        Assert.True(Shows("This path looks reasonable"));
        Assert.Equal(magicBox, PlayerPrefs.GetString("pathToMagicBox"));

        Input.PressKey(KeyCode.F8);
        Frames();
        Assert.False(Shows("Check ports"));
    }

    [Fact]
    public void SendFolderFilesAreReadDeletedAndHandedToTheOpenScreen()
    {
        Scenes.Build("TwitchScene");
        Frames(2);
        // A file still empty is left for a later frame.
        File.WriteAllText(Path.Combine(sendFolder, "ring.txt"), "");
        // With RequireReceiver, Unity reports an error if nothing on the object has
        // ReadFromEmulator, so this call proves the read exists and runs it at once.
        FileWrangler.instance.gameObject.SendMessage("ReadFromEmulator", SendMessageOptions.RequireReceiver);
        Assert.Single(Directory.GetFiles(sendFolder));
        Send("ring.txt", "P\nsecond line");
        Frames(2);

        Assert.Empty(Directory.GetFiles(sendFolder));
        // The ring event fired the ON_RING hack, which writes its command without the "@".
        Assert.Contains("1R!", Received());

        // Passing true adds to the file, so the second text follows the first and each ends in a
        // newline.
        FileWrangler.instance.WriteToTwitchFolder("viewer_notes", "first", true);
        FileWrangler.instance.WriteToTwitchFolder("viewer_notes", "second", true);
        Assert.Equal("first\nsecond\n", File.ReadAllText(magicBox + "\\.twitch/viewer_notes.txt"));
    }
}
