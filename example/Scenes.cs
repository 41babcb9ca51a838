/*
 * Builds each scene's objects by hand and fills in the fields a scene file would hold. Program
 * points Engine.sceneBuilder at Build and also calls Build itself for the starting scene. Build
 * switches on the scene name and calls small helpers that each make one group of objects, with
 * Camera and Screen as the shared base. Rows, counters and banners that are handed to fields named
 * as prefabs are made with CreatePrefab, and Text makes any child of such an object a prefab as
 * well. A name that matches no case only logs an error, so nothing is built.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// Does the part of Unity's scene files: builds the objects of a scene with the values it holds.
/// </summary>
public static class Scenes
{
    public const string Title = "TitleScene";
    public const string BossRush = "BossRushScene";

    /// <summary>
    /// Only Title and BossRush have constants; the other scene names are matched as literals. Each
    /// call makes a new set of objects, so building one scene twice gives duplicates.
    /// </summary>
    public static void Build(string sceneName)
    {
        switch (sceneName)
        {
            case Title:
                // This is the only scene that makes a CommunicatorManager, and its Awake keeps it
                // across loads with DontDestroyOnLoad; the screen scenes below make none of their
                // own.
                new GameObject("CommunicatorManager").AddComponent<CommunicatorManager>();
                new GameObject("TitleMenu").AddComponent<TitleMenu>();
                // The parent is null, so this text is an ordinary object, and its local position
                // (0, -4, 0) is also its world position.
                new GameObject("VersionText").AddComponent<VersionText>().text = Text("Version", null, new Vector3(0, -4, 0));
                break;
            case "PhotonLauncher":
                Screen();
                Launcher launcher = new GameObject("Launcher").AddComponent<Launcher>();
                // The private field is set through reflection, and the value must be a boxed byte
                // to match the field's type; a plain int 2 would make SetValue throw.
                typeof(Launcher).GetField("maxPlayersPerRoom", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(launcher, (byte)2);
                new GameObject("PlayerSettings").AddComponent<PlayerSettings>();
                break;
            case "TwitchScene":
                Screen();
                Twitch(new GameObject("TwitchWrangler").AddComponent<TwitchWrangler>());
                break;
            case "USBInterfaceScene":
                Screen();
                USBConnector usb = new GameObject("USBConnector").AddComponent<USBConnector>();
                // The status text is a child of the connector, placed at its origin.
                usb.statusTextMesh = Text("Status", usb.transform, Vector3.zero);
                // Each entry pairs a display name, the string that comes from the USB side and the
                // command string it stands for, for example UP1 with 1U.
                usb.commands.Add(new USBCommandToMagicCommand { name = "Up 1", usbCommand = "UP1", magicCommand = "1U" });
                usb.commands.Add(new USBCommandToMagicCommand { name = "Down 1", usbCommand = "DOWN1", magicCommand = "1D" });
                break;
            case "WebInterfaceScene":
                Screen();
                Web();
                break;
            case BossRush:
                // The boss-rush scene gets a camera but no FileWrangler, unlike the scenes that
                // call Screen.
                Camera();
                BossRushTimer();
                break;
            default:
                Debug.LogError("No scene named " + sceneName);
                break;
        }
    }

    static void Camera()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
    }

    static void Screen()
    {
        // Every screen scene gets a camera and a FileWrangler with the same three dark background
        // colours.
        Camera();
        FileWrangler wrangler = new GameObject("FileWrangler").AddComponent<FileWrangler>();
        wrangler.backgroundColours.AddRange(new[] { new Color(0.1f, 0.1f, 0.3f), new Color(0.3f, 0.1f, 0.1f), new Color(0.1f, 0.3f, 0.1f) });
    }

    static TextMesh Text(string name, Transform parent, Vector3 position)
    {
        // A child of a prefab asset is made with CreatePrefab too, so rows and counters keep their
        // text as prefab parts. A null or ordinary parent gives a plain object.
        GameObject obj = parent != null && parent.gameObject.isPrefabAsset ? GameObject.CreatePrefab(name) : new GameObject(name);
        // The parent is set before the position so that the position is measured from the parent.
        // Done the other way round, setting the parent would keep the world position and change
        // the local one.
        obj.transform.parent = parent;
        obj.transform.localPosition = position;
        return obj.AddComponent<TextMesh>();
    }

    static void Twitch(TwitchWrangler twitch)
    {
        twitch.faqKeywords.AddRange(new[] { "!help", "!commands" });
        // Games 0 to 3 are flagged isBig4Sonic and use the word "gets a ring"; game 4 uses
        // "collects a coin".
        twitch.ringInterpretationListings.Add(new RingInterpretationListing { isBig4Sonic = true, ringEquivalentWord = "gets a ring", gameIndexes = { 0, 1, 2, 3 } });
        twitch.ringInterpretationListings.Add(new RingInterpretationListing { isBig4Sonic = false, ringEquivalentWord = "collects a coin", gameIndexes = { 4 } });
        // The six hacks between them use every input type; only Shuffle has no message and uses
        // the SHUFFLE_HACKS effect instead.
        twitch.hackListings.Add(new HackListing { name = "Speed shoes", textForDescription = "Speed shoes", textOutputOnFired = "gave speed shoes", messageOnFired = "S", inputType = MessageInputType.ON_SPECIFIC_MESSAGE, inputRequiredText = "speed" });
        twitch.hackListings.Add(new HackListing { name = "Jump", textForDescription = "Make the player jump", textOutputOnFired = "made the player jump", messageOnFired = "J", inputType = MessageInputType.ON_SHARED_PREFIX });
        // Ring drain is the one hack limited to the Big 4 games.
        twitch.hackListings.Add(new HackListing { name = "Ring drain", textForDescription = "Lose a ring", textOutputOnFired = "drained a ring", messageOnFired = "R", inputType = MessageInputType.ON_RING, isBig4SonicOnly = true });
        // Only this hack uses a difficulty, from 1 to 10 "seconds", starting at 1.
        twitch.hackListings.Add(new HackListing { name = "Screen shake", textForDescription = "Shake the screen", textOutputOnFired = "shook the screen", messageOnFired = "K", inputType = MessageInputType.ON_ANY_INPUT, useDifficulty = true, difficultyMin = 1, difficultyMax = 10, difficultySuffix = "seconds", currentDifficulty = 1 });
        twitch.hackListings.Add(new HackListing { name = "Shuffle", textForDescription = "Shuffle the hacks", textOutputOnFired = "shuffled the hacks", effect = EffectType.SHUFFLE_HACKS, inputType = MessageInputType.ON_SPECIFIC_MESSAGE, inputRequiredText = "shuffle", allowedInEffectShuffler = false });
        // Palette has input type NONE and two toggles whose select messages are 0L and 1L, plus a
        // text for the default state.
        twitch.hackListings.Add(new HackListing
        {
            name = "Palette", textForDescription = "Change the palette", textOutputOnFired = "changed the palette", messageOnFired = "P", inputType = MessageInputType.NONE, allowedInEffectShuffler = false, toggleableEffectDefaultText = "(default palette)",
            togglableEffectListings = { new TogglableEffectListing { effectName = "Day", messageOnSelect = "0L" }, new TogglableEffectListing { effectName = "Night", messageOnSelect = "1L" } },
        });
    }

    static Transform Banner(string name, Vector3 position)
    {
        // Banners are prefabs: the UI gets templates, not shown objects.
        GameObject banner = GameObject.CreatePrefab(name);
        banner.transform.localPosition = position;
        banner.AddComponent<FitTextToDims>().dims = new Vector2(8, 1.5f);
        banner.GetComponent<FitTextToDims>().textMesh = banner.AddComponent<TextMesh>();
        banner.AddComponent<TweenContainer>();
        // The "dismiss" tween keeps the defaults: no offset and an end scale of zero, so once
        // started it shrinks the banner to nothing over 0.5 seconds.
        banner.AddComponent<TweenAnimation>().tweenName = "dismiss";
        banner.AddComponent<DismissAfterTime>().duration = 5;
        return banner.transform;
    }

    static void Web()
    {
        WebCommunicator communicator = new GameObject("WebCommunicator").AddComponent<WebCommunicator>();
        // The timer object has no parent; only its text is placed under it.
        communicator.textTimer = new GameObject("Timer").AddComponent<TextTimer>();
        communicator.textTimer._textMesh = Text("TimerText", communicator.textTimer.transform, Vector3.zero);

        WebControlUI ui = new GameObject("WebControlUI").AddComponent<WebControlUI>();
        // Three rules, each with an identifier, a description and the message it sends when
        // activated.
        ui.rules.Add(new RuleListing { identifier = "fast", description = "Everything runs fast", messageOnActivated = "1F" });
        ui.rules.Add(new RuleListing { identifier = "slow", description = "Everything runs slow", messageOnActivated = "2F" });
        ui.rules.Add(new RuleListing { identifier = "flip", description = "The screen is upside down", messageOnActivated = "3F" });
        ui.ramEditMonitor = new GameObject("RamEditMonitor").AddComponent<SpriteRenderer>();
        ui.nameBannerPrefab = Banner("NameBanner", new Vector3(0, 3, 0));
        ui.effectBannerPrefab = Banner("EffectBanner", new Vector3(0, 1.5f, 0));

        // The vote counter is a prefab template with a sprite and a text child, passed to
        // VoteHandler as voteCounterPrefab.
        GameObject counter = GameObject.CreatePrefab("VoteCounter");
        VoteCounterUIBox box = counter.AddComponent<VoteCounterUIBox>();
        box.spriteRenderer = counter.AddComponent<SpriteRenderer>();
        box._textMesh = Text("Votes", counter.transform, Vector3.zero);
        VoteHandler votes = new GameObject("VoteHandler").AddComponent<VoteHandler>();
        votes.voteCounterPrefab = counter.transform;
        // Three x positions: -4, 0 and 4.
        votes.voteCounterXCoords.AddRange(new[] { -4f, 0f, 4f });

        VoteCountdownTimer countdown = new GameObject("VoteCountdownTimer").AddComponent<VoteCountdownTimer>();
        // The bar is made as a child of the countdown object.
        countdown.bodyHolder = new GameObject("Bar").transform;
        countdown.bodyHolder.parent = countdown.transform;
    }

    static void BossRushTimer()
    {
        // One boss row is built as a prefab and passed to StateTracker as gameStateHolderPrefab;
        // its colours and meshes are set on the template.
        GameObject row = GameObject.CreatePrefab("BossRow");
        GameStateHolder holder = row.AddComponent<GameStateHolder>();
        holder.gameColours.AddRange(new[] { new Color(0.2f, 0.4f, 1), new Color(1, 0.4f, 0.2f), new Color(0.4f, 1, 0.2f) });
        holder.activeColour = Color.white;
        holder.inactiveColour = new Color(1, 1, 1, 0.3f);
        holder.completeColour = Color.green;
        holder.focusedColour = Color.yellow;
        holder.backingRenderer = row.AddComponent<SpriteRenderer>();
        // Name, time and split texts sit at x = -3, 2 and 4 along the row.
        holder.levelNameMesh = Text("Name", row.transform, new Vector3(-3, 0, 0));
        holder.timeMesh = Text("Time", row.transform, new Vector3(2, 0, 0));
        holder.splitsText = Text("Split", row.transform, new Vector3(4, 0, 0));
        // The split's backing sprite is on the same object as the split text.
        holder.splitsBacking = holder.splitsText.gameObject.AddComponent<SpriteRenderer>();

        GameObject scaled = new GameObject("ScaleHolder");
        scaled.AddComponent<ScaleHolder>();
        StateTracker tracker = new GameObject("StateTracker").AddComponent<StateTracker>();
        // The tracker is made a child of the ScaleHolder object.
        tracker.transform.parent = scaled.transform;
        tracker.gameStateHolderPrefab = row.transform;
        // Four bosses with game ids from 0 to 2, as many ids as there are game colours above.
        tracker.bossStates.Add(new BossState { name = "Boss 0-0-2", gameId = 0, zoneId = 0, actId = 2 });
        tracker.bossStates.Add(new BossState { name = "Boss 1-2-3", gameId = 1, zoneId = 2, actId = 3 });
        tracker.bossStates.Add(new BossState { name = "Boss 1-4-1", gameId = 1, zoneId = 4, actId = 1 });
        tracker.bossStates.Add(new BossState { name = "Boss 2-0-1", gameId = 2, zoneId = 0, actId = 1 });

        GlobalTimeHolder times = new GameObject("GlobalTimeHolder").AddComponent<GlobalTimeHolder>();
        // Total, best and difference texts sit under the GlobalTimeHolder, below the rows.
        times.timeMesh = Text("Total", times.transform, new Vector3(0, -3, 0));
        times.bestMesh = Text("Best", times.transform, new Vector3(0, -3.5f, 0));
        times.differenceHolder = Text("Difference", times.transform, new Vector3(3, -3, 0));

        new GameObject("SoundManager").AddComponent<SoundManager>();
    }
}
