/*
 * Tests the Twitch screen, mostly by calling ParseMessage with a viewer name and chat text, then
 * checking the commands written to recv, the output text and the hack listings. Twitch builds the
 * scene, runs one frame and returns the wrangler. One test runs a real IRC exchange instead: a
 * viewer connects to the address TwitchLib's client uses, the streamer's client joins the same
 * channel, and a chat line goes both ways. The others cover RAM writes and reads, repeated
 * keywords, effect picking, shuffling, game switching and operator controls saved to PlayerPrefs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class TwitchTests : SceneTest
{
    TwitchWrangler Twitch()
    {
        Scenes.Build("TwitchScene");
        Frames();
        return TwitchWrangler.instance;
    }

    [Fact]
    public void ChatMessageFiresItsHackAndWritesTheCommandOutputFilesAndFeedback()
    {
        string[] address = TwitchLib.Communication.Clients.TcpClient.ServerAddress.Split(':');
        var viewer = new TcpClient(address[0], int.Parse(address[1]));
        var reader = new StreamReader(viewer.GetStream());
        // IRC lines end in CRLF, so NewLine matches. The three commands below go out in one write.
        var writer = new StreamWriter(viewer.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
        // Reads lines until one contains part, dropping every line before it.
        string Until(string part)
        {
            string line;
            while (!(line = reader.ReadLine()).Contains(part)) { }
            return line;
        }
        writer.WriteLine("NICK viewer\r\nUSER viewer 0 * :viewer\r\nJOIN #streamer");
        // 366 is the IRC reply that ends the names list after a JOIN, so the viewer is in the
        // channel.
        Until("366");

        TwitchWrangler twitch = Twitch();
        // With no wait between sends, the reply leaves the cache within a few frames.
        twitch.minTimeBetweenChatSends = 0;
        // The text field comes right after its label in the element list.
        GUI.Answer(Element("Chat to read: ").index + 1, "Streamer");
        Frames();
        Click("Connect");
        FramesUntil(() => Shows("Connected to Streamer"));
        // Once the viewer sees the streamer's client join, the chat line below will reach it.
        Until("JOIN");

        writer.WriteLine("PRIVMSG #streamer :speed please");
        FramesUntil(() => Received().Contains("@1S!"));
        FramesUntil(() => twitch.cachedChatSends.Count == 0);
        Assert.EndsWith("viewer gave speed shoes and shook the screen", Until("PRIVMSG #streamer"));

        string twitchFolder = magicBox + "\\.twitch/";
        Assert.EndsWith("viewer gave speed shoes and shook the screen", File.ReadAllText(twitchFolder + "output.txt").Trim());
        Assert.Contains("Speed shoes when you type \"speed\"", File.ReadAllText(twitchFolder + "activeEffects.txt"));
        Assert.True(File.Exists(twitchFolder + "shortEffects.txt"));
        viewer.Close();
        twitch.twitchClient.Disconnect();
    }

    /// <summary>
    /// Worked through: C000 hex is 49152 and FF is 255. In the second line, 1ff gives FF (255),
    /// c000 to c00f spans 16 addresses starting at the lower one although typed falling, and 10
    /// seconds appears as 600. The third keeps the last four digits of 12345, so 2345 hex is 9029,
    /// and random appears as 256.
    /// </summary>
    [Theory]
    [InlineData("write FF to C000", "@49152t1y255r", "wrote value FF to C000 in RAM")]
    [InlineData("WRITE 1ff from c00f to c000 and hold", "@49152t16y600u255r", "wrote FF in all locations from C000 to C00F and held them for 10 secs")]
    [InlineData("write random to 12345", "@9029t1y256r", "wrote value RANDOM to 2345 in RAM")]
    public void RamWritesReadTheValueAndAddressesFromHexTokens(string message, string command, string output)
    {
        TwitchWrangler twitch = Twitch();
        twitch.allowAudienceToWriteToRAM = true;
        twitch.ParseMessage("viewer", message);
        Assert.Contains(command + "!", Received());
        // The output puts the hack's own text before " and ", so only the RAM part is checked.
        Assert.EndsWith(" and " + output, twitch.mostRecentOutput);
    }

    [Fact]
    public void GetRequestIsAnsweredWhenTheEmulatorReportsTheValue()
    {
        TwitchWrangler twitch = Twitch();
        twitch.allowAudienceToWriteToRAM = true;
        // Two requests for one address in different case are gathered: one read goes to the
        // emulator and one reply names both viewers.
        twitch.ParseMessage("viewer", "get c000");
        twitch.ParseMessage("other", "get C000 too");
        Assert.Contains("@49152p!", Received());

        // The emulator answers through a send file named r, and the 3 is shown as 03 in hex.
        Send("r", "RAM:49152=3");
        Frames();
        Assert.EndsWith("viewer, other: The value at C000 is 03 (3 in decimal)", twitch.cachedChatSends.Last());
    }

    [Fact]
    public void SpecificTextFiresOnceForEachTimeItIsTypedAndAnyPrefixedMessageFires()
    {
        TwitchWrangler twitch = Twitch();
        // The keyword counts each time it appears, whatever its case, so 3 goes into the command.
        twitch.ParseMessage("viewer", "speed SPEED speed");
        Assert.Contains("@3S!", Received());
        Assert.EndsWith("viewer gave speed shoes 3 times and shook the screen", twitch.mostRecentOutput);

        twitch.ParseMessage("viewer", "!jump");
        Assert.Contains("@1J!", Received());
    }

    [Fact]
    public void NegativeEffectNumberPicksFromTheEndAndSwapsTriggers()
    {
        TwitchWrangler twitch = Twitch();
        twitch.allowAudienceToSelectEffects = true;
        // The shufflable hacks are Speed shoes, Jump, Ring drain and Screen shake; -7 picks index
        // 3 of the four. The active game is Sonic, so Ring drain counts.
        HackListing screenShake = twitch.hackListings.Single(h => h.name == "Screen shake");
        screenShake.inputType = MessageInputType.NONE;
        // Only the -7 request is reported; in the swap Screen shake gains a trigger and one other
        // shufflable hack gives its trigger up, leaving three.
        twitch.ParseMessage("viewer", "effect 4 no, effect -7");
        Assert.NotEqual(MessageInputType.NONE, screenShake.inputType);
        Assert.Equal(3, twitch.hackListings.Count(h => h.allowedInEffectShuffler && h.inputType != MessageInputType.NONE));
        Assert.EndsWith("viewer activated effect #-7", twitch.mostRecentOutput);
    }

    [Fact]
    public void ShuffleHackMovesEveryShufflableTriggerToAnotherHack()
    {
        TwitchWrangler twitch = Twitch();
        List<HackListing> shufflable = twitch.hackListings.Where(h => h.allowedInEffectShuffler).ToList();
        var before = shufflable.Select(h => (h.inputType, h.inputRequiredText)).ToList();
        twitch.ParseMessage("viewer", "shuffle");
        var after = shufflable.Select(h => (h.inputType, h.inputRequiredText)).ToList();
        // Sorting both lists compares them as multisets, so shuffling keeps exactly the same
        // triggers.
        Assert.Equal(before.OrderBy(p => p.ToString()), after.OrderBy(p => p.ToString()));
        // And no hack keeps the trigger it had before.
        Assert.All(Enumerable.Range(0, before.Count), i => Assert.NotEqual(before[i], after[i]));
    }

    [Fact]
    public void SwitchingToAGameThatIsNotSonicMovesSonicOnlyTriggers()
    {
        TwitchWrangler twitch = Twitch();
        HackListing ringDrain = twitch.hackListings.Single(h => h.name == "Ring drain");
        // The emulator reports the game through a send file named game, and 4 becomes the active
        // game index.
        Send("game", "[4]_$");
        Frames();
        Assert.Equal(4, twitch.activeGameIndex);
        Assert.Equal(MessageInputType.NONE, ringDrain.inputType);
        Assert.Equal(MessageInputType.ON_RING, twitch.hackListings.Single(h => h.name == "Palette").inputType);
    }

    [Fact]
    public void OperatorControlsChangeTheHacksAndAreSaved()
    {
        TwitchWrangler twitch = Twitch();
        Frames();
        int palette = Element("Palette").index;
        // The control three elements after the Palette label makes it fire on any chat message,
        // and the choice is saved at once under Palette.inputType.
        GUI.Answer(palette + 3, true);
        Frames();
        Assert.Equal((int)MessageInputType.ON_ANY_INPUT, PlayerPrefs.GetInt("Palette.inputType"));
        Assert.Contains("Change the palette when you send a chat message", twitch.activeEffects);

        // The button just before the default palette label sends a palette change and brings Night
        // into view.
        GUI.Answer(Element("(default palette)").index - 1, true);
        Frames();
        Assert.Contains("1L!", Received());
        Assert.True(Shows("Night"));

        GUI.Answer(GUI.elements.Single(e => e.kind == "HorizontalSlider").index, 0.5f);
        Frames(2);
        // With the slider at 0.5 the screen shows 6 seconds, and that 6 then appears in the
        // command from the next chat message.
        Assert.True(Shows("6 seconds"));
        twitch.ParseMessage("viewer", "hello");
        Assert.Contains("@6K!", Received());

        // Reset clears the scene but not the prefs file set by SceneTest, so the rebuilt screen
        // loads the saved trigger and slider value.
        Engine.Reset();
        twitch = Twitch();
        Assert.Equal(MessageInputType.ON_ANY_INPUT, twitch.hackListings.Single(h => h.name == "Palette").inputType);
        Assert.Equal(0.5f, twitch.hackListings.Single(h => h.name == "Screen shake").difficultySliderValue);
    }
}
