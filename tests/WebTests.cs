/*
 * Feeds WebCommunicator form text directly and checks what reaches the emulator, the banners, the
 * vote counts, the RAM-edit handling and the timer. Entries in one form text are split by <br>,
 * and fields within an entry by |.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WebTests : SceneTest
{
    /// <summary>
    /// The text of every fitted banner now in the scene, empty once they have expired.
    /// </summary>
    static string[] Banners() => Engine.Components<FitTextToDims>().Select(f => f.textMesh.text).ToArray();

    [Fact]
    public void CommandsReachTheEmulatorAndVotesAreCounted()
    {
        Scenes.Build("WebInterfaceScene");
        Frames(2);
        WebCommunicator web = WebCommunicator.instance;

        web.ProcessFormText("RULE:fast|USER:bob");
        Frames();
        Assert.Contains("1F!", Received());
        Assert.Equal(new[] { "bob activates", "Everything runs fast" }, Banners());
        // Each banner fits its text: its longest line spans the 8 units allowed.
        Assert.All(Engine.Components<FitTextToDims>(), f => Assert.Equal(8f, f.textMesh.GetComponent<Renderer>().bounds.size.x, 3));
        // After 360 frames, six seconds at sixty a second, both banners are gone.
        Frames(6 * 60);
        Assert.Empty(Banners());

        // ann and cat vote for slow, giving it 2; bob's vote goes to flip.
        web.ProcessFormText("VOTE:slow|USER:ann<br>VOTE:flip|USER:bob<br>VOTE:slow|USER:cat");
        Frames();
        Assert.Equal(2, VoteHandler.instance.GetVoteListing("slow").GetScore());
        Assert.Contains("2", Engine.Components<VoteCounterUIBox>().Select(b => b._textMesh.text));
        web.ProcessFormText("PROCESSVOTES");
        Assert.Contains("2F!", Received());
        Assert.Equal(0, VoteHandler.instance.GetVoteListing("slow").GetScore());
        Assert.True(VoteHandler.instance.shouldCountDown);

        web.ProcessFormText("WRITE:FF/1000/1003");
        Assert.DoesNotContain("0V!", Received());
        // An ordinal sort makes the check independent of write times, and the exact list means the
        // malformed WRITE and GAMESWAP entries add nothing. 1000 hex is 4096, and 1003 to 1000
        // covers 4 addresses, starting from the lower one.
        web.ProcessFormText("TOGGLERAMEDIT|USER:bob<br>WRITE:FF/1003/1000<br>WRITE:FF<br>WRITE:FF/zz/1003<br>RESET<br>KILL<br>REWINDSTART<br>GAMESWAP:2<br>ISOLATEGAME:1<br>GAMESWAP:x");
        Assert.Equal(new[] { "0V!", "1B!", "1F!", "1M!", "2B!", "2F!", "2N!", "3B!", "@4096t4y255r!" }, Received().OrderBy(r => r, System.StringComparer.Ordinal));

        web.ProcessFormText("STARTTIMER");
        // 61 frames move the timer on by one second.
        Frames(61);
        Assert.Equal("0:00:01", web.textTimer._textMesh.text);
        web.ProcessFormText("STOPTIMER");
        Assert.Equal("---", web.textTimer._textMesh.text);
    }
}
