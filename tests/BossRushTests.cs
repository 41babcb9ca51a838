/*
 * Drives the boss-rush screen by rewriting the progress file that the scene reads from the
 * _magicbox folder, then checks the rows, clocks, record files and music it shows. Start points
 * sourceFilePath at that folder, builds the scene and keeps the StateTracker that holds the rows
 * and music state. Progress writes the two header lines ahead of the given lines and runs two
 * frames so the tracker picks up the change. One test walks a run, its saved record and a second
 * run against it; the other follows which track plays as the progress changes.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BossRushTests : SceneTest
{
    StateTracker tracker;
    string progress => magicBox + "\\__bossRushProgress.txt";

    void Start()
    {
        PlayerPrefs.SetString("sourceFilePath", magicBox);
        Scenes.Build(Scenes.BossRush);
        Frames();
        tracker = StateTracker.instance;
    }

    void Progress(params string[] lines)
    {
        // Each call replaces the whole file, so every call must repeat all earlier boss lines that
        // should still count.
        File.WriteAllLines(progress, new[] { "$$opt", "??1_2" }.Concat(lines));
        Frames(2);
    }

    /// <summary>
    /// Single throws when no row or more than one row has the name, so each lookup also asserts
    /// that the row is unique.
    /// </summary>
    GameStateHolder Row(string name) => tracker.stateHolders.Single(h => h.bossState.name == name);

    [Fact]
    public void ProgressFileCompletesBossesAndTheRecordGivesTheNextRunItsBest()
    {
        Start();
        GlobalTimeHolder times = Object.FindObjectOfType<GlobalTimeHolder>();
        Progress("!!1/128/0/1/0", "1/2/3/1/0/150");
        Assert.Equal("00:02.50", Row("Boss 1-2-3").timeMesh.text);
        Assert.False(Row("Boss 0-0-2").gameObject.activeInHierarchy);
        // No music folder: loading ends, no track plays, and F5 still hides the path.
        Assert.False(tracker.isLoadingMusic);
        Input.PressKey(KeyCode.F5);
        Frames();
        Assert.True(tracker.hidePath);

        // The first call leaves 2/0/1 running at 60 and the second completes it at 1200. The
        // splits 600, 900 and 1200 add up to 2700, which the clock shows as 45 seconds, or sixty
        // units to the second.
        Progress("1/2/3/0/1/600", "1/4/1/0/1/900", "2/0/1/1/0/60");
        Progress("1/2/3/0/1/600", "1/4/1/0/1/900", "2/0/1/0/1/1200");
        Assert.Equal("0:00:45.00", times.timeMesh.text);
        // The record files land in the working folder set by SceneTest, and their names carry the
        // header's 1_2 and opt.
        Assert.Equal("0/0/2/0\n1/2/3/600\n1/4/1/900\n2/0/1/1200", File.ReadAllText("1_2-opt-overallSplits.txt"));
        Assert.Equal("\n1/2/3/600\n1/4/1/900\n2/0/1/1200", File.ReadAllText("1_2-opt-allSplitsRecords.txt"));

        // A file with only the header lines separates the two runs, and the next run then shows
        // the saved 45-second total as its best.
        Progress();
        Progress("1/4/1/1/0/60");
        Assert.Equal("BEST 0:00:45.00", times.bestMesh.text);
        // For 1-4-1, 500 against the record's 900 is 400 less, which at sixty to the second is
        // 6.67 and shows as -6.7.
        Progress("1/4/1/0/1/500", "1/2/3/1/0/30");
        Assert.Equal("-6.7", times.differenceHolder.text);
        Assert.Equal(Color.green, times.differenceHolder.color);
        Assert.Equal("-6.7", Row("Boss 1-4-1").splitsText.text);
        Assert.Equal(new Color(1, 0.84f, 0), Row("Boss 1-4-1").splitsText.color);
        // Completed rows come first, then the running one.
        Assert.Equal(0, Row("Boss 1-4-1").transform.localPosition.y);
        Assert.Equal(-1, Row("Boss 1-2-3").transform.localPosition.y);
    }

    [Fact]
    public void MusicFollowsTheBossAndTheModsMusicLine()
    {
        Directory.CreateDirectory("music/pack");
        // Each file holds one byte; the checks look at names and at which holder plays, not at
        // audio content.
        foreach (string file in new[] { "music/a.mp3", "music/b.mp3", "music/victory.mp3", "music/pack/c.mp3" }) File.WriteAllBytes(file, new byte[] { 1 });
        Start();
        FramesUntil(() => !tracker.isLoadingMusic);
        Frames();
        Assert.True(Shows("SELECTED: root folder"));

        Progress("!!1/128/0/1/0", "1/2/3/1/0/60");
        SoundHolder music = tracker.activeMusicHolder;
        // Names in bossStates keep the .mp3 ending while the audio source's clip name lacks it,
        // hence the append further down; victory.mp3 is not among the picks allowed here.
        string track = tracker.bossStates[1].audioClip.name;
        Assert.Contains(track, new[] { "a.mp3", "b.mp3" });
        Assert.True(music._audioSource.isPlaying);

        Progress("!!1/128/1/2/0", "1/2/3/1/0/90");
        Frames(60);
        Assert.InRange(music._audioSource.volume, 0.01f, 0.99f);
        Frames(70);
        // Unity's overloaded equality reports a destroyed object as null, so this shows the faded
        // holder was destroyed.
        Assert.True(music == null);

        Progress("!!1/128/1/3/0", "1/2/3/1/0/300");
        Assert.Equal(track, tracker.activeMusicHolder._audioSource.clip.name + ".mp3");
        Assert.True(tracker.activeMusicHolder._audioSource.isPlaying);
        Frames(60);
        Assert.False(tracker.activeMusicHolder._audioSource.isPlaying);

        Progress("!!1/128/1/4/1", "1/2/3/0/1/320");
        Assert.Equal("victory", tracker.activeMusicHolder._audioSource.clip.name);

        GUI.Answer(GUI.elements.First(e => e.kind == "HorizontalSlider").index, 0.5f);
        Frames();
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("musicVolume"));
        Click("pack");
        Assert.Equal("c.mp3", tracker.audioClips.Single().name);
        Click("Reload music");
        FramesUntil(() => !tracker.isLoadingMusic);
        // The root folder and the pack subfolder give one bundle each.
        Assert.Equal(2, tracker.musicBundles.Count);
    }
}
