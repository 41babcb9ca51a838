/*
 * Connects a Twitch chat to a running emulator session. Chat messages come in through the
 * TwitchLib handlers and reach ParseMessage, which fires the configured HackListing effects, sends
 * RAM write and read commands through FileWrangler, and queues feedback text. Emulator reports
 * come back through ReceiveEvent, which updates the active game index and console flag, schedules
 * ring-triggered effects, and answers earlier RAM reads. Every frame, Update drains the throttled
 * chat queue, animates the on-screen text, rotates audience hints and drives an optional example
 * bot, while OnGUI draws the operator panel and saves settings to PlayerPrefs. Code that changes a
 * listing's inputType or an allow flag calls DisplayOutputRules afterwards, which rebuilds the
 * rule text and hint list and writes them to the Twitch output folder.
 */
using System;
using System.Collections.Generic;
using TwitchLib.Client;
using TwitchLib.Client.Events;
using TwitchLib.Client.Extensions;
using TwitchLib.Client.Models;
using TwitchLib.Communication.Clients;
using TwitchLib.Communication.Events;
using TwitchLib.Communication.Interfaces;
using TwitchLib.Unity;
using UnityEngine;

/// <summary>
/// Runs as one scene component; most state is public so the panel and other scripts read and write
/// it directly, and settings edited in OnGUI are saved to PlayerPrefs as they change.
/// </summary>
public class TwitchWrangler : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to whichever instance woke last.
    /// </summary>
    public static TwitchWrangler instance;
    private void Awake()
    {
        instance = this;
        // One-pixel texture created once here and recoloured by DrawGUIQuad before each tinted
        // box.
        backingTexture = new Texture2D(1, 1);
    }
    private string application_clientID = "YOUR_APPLICATION_CLIENT_ID";
    private string application_clientSecret = "YOUR_APPLICATION_CLIENT_SECRET";

    /// <summary>
    /// Join pairs this token with the lowercased bot_userName to build the chat credentials.
    /// </summary>
    private string bot_accessToken = "YOUR_BOT_ACCESS_TOKEN";
    private string bot_refreshToken = "YOUR_BOT_REFRESH_TOKEN";
    private string bot_clientId = "YOUR_BOT_CLIENT_ID";

    private string bot_userName = "DemoBot01";

    /// <summary>
    /// Channel joined by Join, the target of every outgoing chat send, and part of the notes hint;
    /// OnGUI saves edits to PlayerPrefs only while disconnected.
    /// </summary>
    public string nameOfChatToJoin = "";
    public TwitchLib.Unity.Client twitchClient;
    /// <summary>
    /// Becomes CONNECTING in Join and becomes CONNECTED or DISCONNECTED only through the client
    /// callbacks; OnGUI shows the connect form only while DISCONNECTED, and Update drains
    /// cachedChatSends only while CONNECTED.
    /// </summary>
    public TwitchConnectState twitchConnectState = TwitchConnectState.DISCONNECTED;

    /// <summary>
    /// ON_SHARED_PREFIX listings fire on any message that starts with this text; an empty prefix
    /// matches every message, because StartsWith with an empty string returns true.
    /// </summary>
    public string sharedEventPrefix = "!";

    /// <summary>
    /// List order sets the GUI row order and the order of the shufflable subset that chat effect
    /// numbers index into.
    /// </summary>
    public List<HackListing> hackListings = new List<HackListing>();

    /// <summary>
    /// Set by ReceiveEvent and consumed by the next Update; because Update clears it before firing,
    /// several ring reports between two frames fire the ON_RING listings only once.
    /// </summary>
    public bool shouldFireRingEvent = false;

    /// <summary>
    /// New entries are appended at the end; OnGUI prints the list in reverse so the newest appears
    /// first.
    /// </summary>
    public List<string> outputTextHistory = new List<string>();
    /// <summary>
    /// Update trims the oldest entries down to this count; zero or less turns trimming off.
    /// </summary>
    private int outputTextHistoryMaxLength = 30;

    /// <summary>
    /// mostRecentOutput holds the last AddToOutputLog text and typingOutMostRecentOutput holds the
    /// prefix shown so far; AddToOutputLog empties the latter to restart the reveal.
    /// </summary>
    public string mostRecentOutput = "";
    public string typingOutMostRecentOutput = "";

    /// <summary>
    /// Last rule text built by DisplayOutputRules; each rebuild is compared with it to decide
    /// whether to rewrite the activeEffects file and restart typingOutActiveEffects.
    /// </summary>
    public string activeEffects = "";
    public string typingOutActiveEffects = "";

    /// <summary>
    /// Frames per revealed character for both typed texts; at 5, a 40-character message takes 200
    /// frames to appear in full.
    /// </summary>
    public int framesPerLetter = 5;

    /// <summary>
    /// One counter numbers both logged outputs and NO EVENT lines in outputTextHistory.
    /// </summary>
    private int eventCounter = 0;
    private int typeOutFrameCounter = 0;
    /// <summary>
    /// Seconds since the last AddToOutputLog. When it crosses maxTimeToMessageRefresh, Update logs
    /// an idle prompt, and that prompt resets the timer, so the prompt repeats every
    /// maxTimeToMessageRefresh seconds while chat is quiet.
    /// </summary>
    private float messageRefreshTimer = 0;
    public float maxTimeToMessageRefresh = 10;
    public Texture2D backingTexture;

    /// <summary>
    /// GetRingInterpretation searches these by game index, and the first listing whose gameIndexes
    /// contains the index wins.
    /// </summary>
    public List<RingInterpretationListing> ringInterpretationListings = new List<RingInterpretationListing>();
    /// <summary>
    /// Set from the bracketed number in emulator events; it drives GetGameIsSonic, which gates
    /// every isBig4SonicOnly listing.
    /// </summary>
    public int activeGameIndex = 0;
    /// <summary>
    /// An emulator event containing '#' sets this and one containing '$' clears it; if both appear,
    /// '$' wins because it is checked second.
    /// </summary>
    public bool activeGameIsMasterSystemGameGear = false;

    public bool allowAudienceToSelectEffects = false;
    /// <summary>
    /// Matched case-insensitively as a substring anywhere in a chat message, not as a whole word.
    /// </summary>
    public string selectEffectsKeyword = "effect";

    public bool allowAudienceToWriteToRAM = false;
    /// <summary>
    /// Hold length in seconds as stated in chat; WriteToGameRAM multiplies it by 60 when building
    /// the emulator command.
    /// </summary>
    public int audienceHoldDuration = 10;

    public string addToNotesKeyword = "note";

    public bool allowAudienceToAddNotes = true;

    /// <summary>
    /// Chat sends are batched: QueueChatMessage and QueueFaqChatMessage append to cachedChatSends,
    /// and Update joins and sends the batch once timeSinceLastChatSend exceeds
    /// minTimeBetweenChatSends.
    /// </summary>
    public float minTimeBetweenChatSends = 10;
    public float timeSinceLastChatSend = 0;
    public List<string> cachedChatSends = new List<string>();
    /// <summary>
    /// Gates only QueueChatMessage; FAQ replies are queued whether this is on or off.
    /// </summary>
    public bool allowSendChatFeedback = true;

    /// <summary>
    /// When allowRequestFaqs is on, any of these substrings in a message, ignoring case, triggers
    /// the FAQ reply.
    /// </summary>
    public List<string> faqKeywords = new List<string>();

    public bool allowRequestFaqs = true;

    // this is for get commands
    public Dictionary<int, string> viewerPerGetRamRequest = new Dictionary<int, string>();

    /// <summary>
    /// DisplayOutputRules rebuilds this list, and IncrementShortAudienceHint steps through it every
    /// shortAudienceHintDuration seconds, writing one hint to the shortEffects file at each step.
    /// </summary>
    public List<string> shortAudienceHints = new List<string>();
    public int shortAudienceHintIndex = 0;
    public float shortAudienceHintDuration = 10;
    public float shortAudienceHinTimer = 0;

    /// <summary>
    /// When enabled, Update posts a random RAM command every exampleBotDuration seconds.
    /// ParseMessage resets exampleBotTimer whenever a message gets a response or makes a get
    /// request, so examples appear only after that much quiet.
    /// </summary>
    public bool allowExampleBot = false;
    public float exampleBotTimer = 0;
    public float exampleBotDuration = 60;

    /// <summary>
    /// Frame counter for revealing typingOutActiveEffects, kept separate from typeOutFrameCounter
    /// so the two texts advance independently.
    /// </summary>
    private int typeOutActiveEffectsFrameCounter = 0;

    void Start()
    {
        // this lets us keep the system running when we switch windows
        Application.runInBackground = true;

        // load a bunch of player prefs, for final setting up for this software
        // while we iterate our designs etc

        nameOfChatToJoin = PlayerPrefs.GetString("nameOfChatToJoin", nameOfChatToJoin);
        // Each PlayerPrefs read falls back to the field's current value, so Inspector defaults
        // apply until a setting has been saved once.
        sharedEventPrefix = PlayerPrefs.GetString("sharedEventPrefix", sharedEventPrefix);

        // Booleans are stored as the strings "true" and "false"; any other stored string reads as
        // false.
        allowAudienceToSelectEffects = PlayerPrefs.GetString("allowAudienceToSelectEffects", allowAudienceToSelectEffects ? "true" : "false") == "true";
        selectEffectsKeyword = PlayerPrefs.GetString("selectEffectsKeyword", selectEffectsKeyword);

        allowAudienceToWriteToRAM = PlayerPrefs.GetString("allowAudienceToWriteToRAM", allowAudienceToWriteToRAM ? "true" : "false") == "true";

        allowAudienceToAddNotes = PlayerPrefs.GetString("allowAudienceToAddNotes", allowAudienceToAddNotes ? "true" : "false") == "true";
        addToNotesKeyword = PlayerPrefs.GetString("addToNotesKeyword", addToNotesKeyword);

        allowRequestFaqs = PlayerPrefs.GetString("allowRequestFaqs", allowRequestFaqs ? "true" : "false") == "true";

        allowSendChatFeedback = PlayerPrefs.GetString("allowSendChatFeedback", allowSendChatFeedback ? "true" : "false") == "true";

        allowExampleBot = PlayerPrefs.GetString("allowExampleBot", allowExampleBot ? "true" : "false") == "true";

        // Per-listing settings use keys prefixed by the listing name, e.g. a listing named Jump
        // saves Jump.inputType, so listings that share a name also share their saved settings.
        foreach (HackListing hackListing in hackListings)
        {
            // The input type is stored as its integer enum value, so reordering MessageInputType
            // would remap saved choices.
            hackListing.inputType = (MessageInputType)PlayerPrefs.GetInt(hackListing.name + ".inputType", (int)hackListing.inputType);
            hackListing.inputRequiredText = PlayerPrefs.GetString(hackListing.name + ".inputRequiredText", hackListing.inputRequiredText);
            hackListing.difficultySliderValue = PlayerPrefs.GetFloat(hackListing.name + ".difficultySliderValue", hackListing.difficultySliderValue);
            hackListing.allowedInEffectShuffler = PlayerPrefs.GetString(hackListing.name + ".allowedInEffectShuffler", hackListing.allowedInEffectShuffler ? "true" : "false") == "true";
        }

        // Builds the rule text and hint list from the loaded settings and writes the output files
        // once at startup.
        DisplayOutputRules();
    }

    // Update is called once per frame
    void Update()
    {
        if (shouldFireRingEvent)
        {
            shouldFireRingEvent = false;

            foreach (var hackListing in hackListings)
            {
                // Each ON_RING listing fires with a count of 1 for the pending ring report.
                if (hackListing.inputType == MessageInputType.ON_RING)
                {
                    hackListing.Fire(1);
                }
            }
        }

        // Typewriter reveal: every framesPerLetter frames, one more character of mostRecentOutput
        // is shown, until the shown prefix reaches full length.
        if (typingOutMostRecentOutput.Length < mostRecentOutput.Length)
        {
            typeOutFrameCounter++;
            if (typeOutFrameCounter >= framesPerLetter)
            {
                typingOutMostRecentOutput = mostRecentOutput.Substring(0, typingOutMostRecentOutput.Length + 1);
                typeOutFrameCounter = 0;
            }
        }

        // Same reveal for the rule text, driven by its own counter.
        if (typingOutActiveEffects.Length < activeEffects.Length)
        {
            typeOutActiveEffectsFrameCounter++;
            if (typeOutActiveEffectsFrameCounter >= framesPerLetter)
            {
                typingOutActiveEffects = activeEffects.Substring(0, typingOutActiveEffects.Length + 1);
                typeOutActiveEffectsFrameCounter = 0;
            }
        }

        // Trimming happens here rather than at each add, so the list can briefly hold more entries
        // between frames.
        while (outputTextHistory.Count > outputTextHistoryMaxLength && outputTextHistoryMaxLength > 0)
        {
            outputTextHistory.RemoveAt(0);
        }

        // The timer counts up only until the limit. Crossing it logs one idle prompt that is not
        // sent to chat, and AddToOutputLog then sets the timer back to zero.
        if (messageRefreshTimer < maxTimeToMessageRefresh)
        {
            messageRefreshTimer += Time.deltaTime;
            if (messageRefreshTimer >= maxTimeToMessageRefresh)
            {
                // Which prompt appears depends on whether any chat-driven input is currently
                // accepted.
                if (!UserInputIsAllowed())
                {
                    AddToOutputLog("Try it yourself: https://www.retro-games.example/games/magicbox.html", false, false);
                }
                else
                {
                    AddToOutputLog("Type into chat to interact", false, false);
                }
            }
        }

        // Hints rotate on a fixed period whether or not chat is active.
        shortAudienceHinTimer += Time.deltaTime;
        if (shortAudienceHinTimer > shortAudienceHintDuration)
        {
            shortAudienceHinTimer = 0;
            IncrementShortAudienceHint();
        }





        // Throttled chat flush: the clock advances only while connected, and a batch goes out once
        // the queue is non-empty and more than minTimeBetweenChatSends seconds have passed since
        // the last send.
        if (twitchConnectState == TwitchConnectState.CONNECTED)
        {
            timeSinceLastChatSend += Time.deltaTime;
            if (cachedChatSends.Count > 0 && timeSinceLastChatSend > minTimeBetweenChatSends)
            {
                SendCachedChatMessages();
            }
        }

        // Turning the bot off zeroes its timer, so after it is turned back on the first example
        // waits a full exampleBotDuration.
        if (allowExampleBot)
        {
            exampleBotTimer += Time.deltaTime;

            if (exampleBotTimer > exampleBotDuration)
            {
                exampleBotTimer = 0;
                SendExampleBotExample();
            }
        }
        else
        {
            exampleBotTimer = 0;
        }


    }

    /// <summary>
    /// Builds a random command in the syntax viewers use, posts it to chat, and runs it through
    /// ParseMessage under the sender name EXAMPLE BOT so it also takes effect here.
    /// </summary>
    public void SendExampleBotExample()
    {
        string message = "";
        // Start runs from 0 to 65535 and the span from 1 to 4095. If the end passes 65535, both
        // shift down by 4096, e.g. start 65000 with span 1000 gives end 66000, shifted to 60904
        // and 61904.
        int startLocation = UnityEngine.Random.Range(0, 65536);
        int endLocation = startLocation + UnityEngine.Random.Range(1, 4096);
        if (endLocation >= 65536)
        {
            startLocation -= 4096;
            endLocation -= 4096;
        }

        // Half of the writes use the RANDOM keyword in place of a two-digit hex value.
        bool shouldWriteRandom = UnityEngine.Random.value < 0.5f;
        int randomValue = UnityEngine.Random.Range(0, 256);

        string startHex = startLocation.ToString("X4");
        string endHex = endLocation.ToString("X4");
        string randomValueHex = shouldWriteRandom ? "RANDOM" : randomValue.ToString("X2");

        // About 30% of writes get the hold suffix. 20% of all examples are get requests, and the
        // rest split evenly between single and range writes.
        string holdString = UnityEngine.Random.value < 0.3f ? " and hold" : "";
        if (UnityEngine.Random.value < 0.2f)
        {
            message = "get " + startLocation.ToString("X4");
        }
        else
        {
            if (UnityEngine.Random.value < 0.5f)
            {
                message = "write " + randomValueHex + " to " + startHex + holdString;
            }
            else
            {
                message = "write " + randomValueHex + " from " + startHex + " to " + endHex + holdString;
            }
        }
        UnityEngine.Debug.Log("Sending " + message);

        UnityEngine.Debug.Log("Sending to " + nameOfChatToJoin);
        if (twitchClient != null)
        {
            twitchClient.SendMessage(nameOfChatToJoin, message);

            // If the throttle had already expired, it is set two seconds short of the limit, so
            // queued feedback, including the response to this example, waits about two more
            // seconds instead of following at once.
            if (timeSinceLastChatSend > minTimeBetweenChatSends)
            {
                timeSinceLastChatSend = minTimeBetweenChatSends - 2;
            }

            ParseMessage("EXAMPLE BOT", message);
        }
        else
        {
            UnityEngine.Debug.Log("twitchClient is null");
        }
    }

    /// <summary>
    /// Prefixes a (HH:mm:ss) local timestamp; while allowSendChatFeedback is off, messages are
    /// dropped rather than held.
    /// </summary>
    public void QueueChatMessage(string message)
    {
        if (allowSendChatFeedback)
        {
            cachedChatSends.Add(DateTime.Now.ToString("(HH:mm:ss)") + " " + message);
        }
    }
    /// <summary>
    /// Flattens the rule text into one chat line with no timestamp: blank-line separators become "
    /// // " and remaining line breaks become spaces, so rules A and B separated by a blank line
    /// become "A // B".
    /// </summary>
    public void QueueFaqChatMessage()
    {
        string message = activeEffects.Replace("\n\n", " // ").Replace("\n", " ");

        cachedChatSends.Add(message);
    }
    /// <summary>
    /// Joins all queued lines with ", then " and clears the queue. A result of 300 characters or
    /// more is cut to its first 296 plus "...", giving 299 characters.
    /// </summary>
    public void SendCachedChatMessages()
    {
        string message = string.Join(", then ", cachedChatSends);

        cachedChatSends.Clear();

        if (message.Length >= 300)
        {
            message = message.Substring(0, 296) + "...";
        }

        // Resetting the clock here restarts the throttle window that Update checks.
        timeSinceLastChatSend = 0;
        twitchClient.SendMessage(nameOfChatToJoin, message);
    }

    /// <summary>
    /// Parses one event string from the emulator side. Markers are searched across the whole
    /// string: 'P' schedules a ring event, "[n]" sets the game index, '#' and '$' set the console
    /// flag, and a "RAM:address=value" segment after the first underscore answers a pending get
    /// request.
    /// </summary>
    public void ReceiveEvent(string eventId)
    {
        // components[1] is the text after the first underscore, so the code needs at least one
        // underscore in the event.
        string[] components = eventId.Split(new string[] { "_" }, StringSplitOptions.None);
        string parseString = components[1];
        Debug.Log("Parsing data from emu: " + parseString);

        // need to handle the special P character, which is sent if a ring event happened on an active Sonic cart
        if (eventId.Contains("P"))
        {
            // The test is a case-sensitive substring check over the whole event string, so an
            // uppercase P anywhere in it sets the flag.
            Debug.Log("It's a ring!");
            shouldFireRingEvent = true;
        }

        // handle the index stuff. This is now required so we can jump layers at the right time for games
        // that don't have a game index equal to 0 by default
        // If the data is sent, the index is stored as the IDName, inside of the eventname.
        // It's prepended with "[" and suffixed with "]". We find the index location so we can take the
        // IDName away afterwards
        // e.g. IDName = "10", eventName = "[10]_RAM:FFFF=0303"
        if (eventId.Contains("["))
        {
            Debug.Log("It's a cartridge index!");

            // Takes the text between the first '[' and the next ']', e.g. "[10]_RAM:..." yields
            // "10". An index that does not parse is only logged and leaves activeGameIndex
            // unchanged.
            string[] idNameComponent = eventId.Split(new string[] { "[" }, StringSplitOptions.None);
            string idNameFull = idNameComponent[1];
            string idName = idNameFull.Split(new string[] { "]" }, StringSplitOptions.None)[0];
            int newIndex = 0;
            bool didParse = Int32.TryParse(idName, out newIndex);
            if (didParse)
            {
                // The index may change which listings are available, so the hacks are rearranged
                // and the rules rebuilt even when the same index arrives again.
                activeGameIndex = newIndex;
                RearrangeHacksForSwitchingOutOfSonic();
            }
            else
            {
                Debug.Log("Could not parse index: " + idName);
            }
        }

        if (eventId.Contains("#"))
        {
            activeGameIsMasterSystemGameGear = true;
        }
        if (eventId.Contains("$"))
        {
            activeGameIsMasterSystemGameGear = false;
        }

        // this is a special output from the Lua plugin, indicating that we have received a special index that was requested over Twitch.
        if (parseString.Contains("RAM:"))
        {
            Debug.Log("Let's report an index!");
            // Strips the RAM: tag and splits on '='; empty parts are removed, and fewer than two
            // parts means nothing is reported.
            string testString = parseString.Replace("RAM:", "");
            Debug.Log("testString = " + testString);
            string[] components2 = testString.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
            Debug.Log("components: " + components2.Length);

            if (components2.Length > 1)
            {
                // Both sides are read with int.Parse as decimal numbers and then shown in chat as
                // four- and two-digit hex, e.g. 49152=7 reports "The value at C000 is 07 (7 in
                // decimal)".
                int requestedIndex = int.Parse(components2[0].Trim());
                int valueAtIndex = int.Parse(components2[1].Trim());

                string viewerName = "";
                // The waiting viewer names are taken and removed, so a later report for the same
                // address is not credited to them; with no entry, the message starts with an empty
                // name.
                if (viewerPerGetRamRequest.ContainsKey(requestedIndex))
                {
                    viewerName = viewerPerGetRamRequest[requestedIndex];
                    viewerPerGetRamRequest.Remove(requestedIndex);
                }
                QueueChatMessage(viewerName + ": The value at " + requestedIndex.ToString("X4") + " is " + valueAtIndex.ToString("X2") + " (" + valueAtIndex.ToString() + " in decimal)");
            }
        }
    }

    // remember - OnGUI gets called twice a frame!
    public void OnGUI()
    {
        // Each setting row follows one pattern: read the old value, draw the control, and only
        // when it changes save to PlayerPrefs and, if the setting affects the rules, call
        // DisplayOutputRules.
        if (twitchConnectState == TwitchConnectState.DISCONNECTED)
        {
            GUI.Label(new Rect(0, 0, 100, 20), "Chat to read: ");
            string before = nameOfChatToJoin;

            nameOfChatToJoin = GUI.TextField(new Rect(100, 0, 200, 20), nameOfChatToJoin);
            if (before != nameOfChatToJoin)
            {
                PlayerPrefs.SetString("nameOfChatToJoin", nameOfChatToJoin);
            }

            if (GUI.Button(new Rect(0, 20, 300, 20), "Connect"))
            {
                Join();
            }
        }
        else if (twitchConnectState == TwitchConnectState.CONNECTING)
        {
            GUI.Label(new Rect(0, 20, 300, 20), "Connecting...");
        }
        else if (twitchConnectState == TwitchConnectState.CONNECTED)
        {
            GUI.Label(new Rect(0, 20, 300, 20), "Connected to " + nameOfChatToJoin);
        }

        // Bright green marks an enabled option and dark green a disabled one.
        DrawGUIQuad(new Rect(0, 60, 400, 55), allowAudienceToSelectEffects ? new Color(0, 1, 0, 0.3f) : new Color(0, 0.3f, 0, 0.3f));
        GUI.Label(new Rect(0, 60, 400, 20), "Allow audience to activate effects");
        bool before3 = allowAudienceToSelectEffects;
        bool after3 = GUI.Toggle(new Rect(10, 80, 50, 20), allowAudienceToSelectEffects, (allowAudienceToSelectEffects ? "ON" : "OFF"));
        if (after3 != before3)
        {
            allowAudienceToSelectEffects = after3;
            PlayerPrefs.SetString("allowAudienceToSelectEffects", allowAudienceToSelectEffects ? "true" : "false");
            DisplayOutputRules();
        }
        if (allowAudienceToSelectEffects)
        {
            GUI.Label(new Rect(60, 80, 60, 20), "keyword:");
            string before = selectEffectsKeyword;

            selectEffectsKeyword = GUI.TextField(new Rect(120, 80, 200, 20), selectEffectsKeyword);
            if (before != selectEffectsKeyword)
            {
                PlayerPrefs.SetString("selectEffectsKeyword", selectEffectsKeyword);
                DisplayOutputRules();
            }
        }


        DrawGUIQuad(new Rect(0, 120, 400, 55), allowAudienceToWriteToRAM ? new Color(0, 1, 0, 0.3f) : new Color(0, 0.3f, 0, 0.3f));
        GUI.Label(new Rect(0, 120, 400, 20), "Allow audience to write to RAM");
        bool before2 = allowAudienceToWriteToRAM;
        bool after2 = GUI.Toggle(new Rect(10, 140, 50, 20), allowAudienceToWriteToRAM, (allowAudienceToWriteToRAM ? "ON" : "OFF"));
        if (after2 != before2)
        {
            allowAudienceToWriteToRAM = after2;
            PlayerPrefs.SetString("allowAudienceToWriteToRAM", allowAudienceToWriteToRAM ? "true" : "false");
            DisplayOutputRules();
        }
        if (allowAudienceToWriteToRAM)
        {
            GUI.Label(new Rect(60, 140, 300, 40), "(type \"write XX to YYYY\" for XX hex value and YYYY hex location)");
        }

        DrawGUIQuad(new Rect(0, 180, 400, 55), allowAudienceToAddNotes ? new Color(0, 1, 0, 0.3f) : new Color(0, 0.3f, 0, 0.3f));
        GUI.Label(new Rect(0, 180, 400, 20), "Allow audience to add notes");
        bool before4 = allowAudienceToAddNotes;
        bool after4 = GUI.Toggle(new Rect(10, 200, 50, 20), allowAudienceToAddNotes, (allowAudienceToAddNotes ? "ON" : "OFF"));
        if (after4 != before4)
        {
            allowAudienceToAddNotes = after4;
            PlayerPrefs.SetString("allowAudienceToAddNotes", allowAudienceToAddNotes ? "true" : "false");
            DisplayOutputRules();
        }
        if (allowAudienceToAddNotes)
        {
            GUI.Label(new Rect(60, 200, 60, 20), "keyword:");
            string before = addToNotesKeyword;

            addToNotesKeyword = GUI.TextField(new Rect(120, 200, 200, 20), addToNotesKeyword);
            if (before != addToNotesKeyword)
            {
                PlayerPrefs.SetString("addToNotesKeyword", addToNotesKeyword);
                DisplayOutputRules();
            }
        }

        DrawGUIQuad(new Rect(0, 240, 400, 20), allowSendChatFeedback ? new Color(0, 1, 0, 0.3f) : new Color(0, 0.3f, 0, 0.3f));
        bool before1 = allowSendChatFeedback;
        bool after1 = GUI.Toggle(new Rect(10, 240, 380, 20), allowSendChatFeedback, "Send event feedback to Twitch Chat: " + (allowSendChatFeedback ? "ON" : "OFF"));
        if (after1 != before1)
        {
            allowSendChatFeedback = after1;
            PlayerPrefs.SetString("allowSendChatFeedback", allowSendChatFeedback ? "true" : "false");
        }

        DrawGUIQuad(new Rect(0, 265, 400, 20), allowRequestFaqs ? new Color(0, 1, 0, 0.3f) : new Color(0, 0.3f, 0, 0.3f));
        bool before_a = allowRequestFaqs;
        // The toggle label lists the FAQ keywords joined with " or ".
        bool after_a = GUI.Toggle(new Rect(10, 265, 380, 20), allowRequestFaqs, "Type " + string.Join(" or ", faqKeywords) + " to see command list: " + (allowRequestFaqs ? "ON" : "OFF"));
        if (after_a != before_a)
        {
            allowRequestFaqs = after_a;
            PlayerPrefs.SetString("allowRequestFaqs", allowRequestFaqs ? "true" : "false");
        }

        DrawGUIQuad(new Rect(0, 295, 400, 20), allowExampleBot ? new Color(0, 1, 0, 0.3f) : new Color(0, 0.3f, 0, 0.3f));
        bool before_t = allowExampleBot;
        bool after_t = GUI.Toggle(new Rect(10, 295, 380, 20), allowExampleBot, "Bot will post examples every " + ((int)exampleBotDuration).ToString() + " seconds: " + (allowExampleBot ? "ON" : "OFF"));
        if (after_t != before_t)
        {
            allowExampleBot = after_t;
            PlayerPrefs.SetString("allowExampleBot", allowExampleBot ? "true" : "false");
        }



        GUI.Label(new Rect(0, 320, 400, 60), "Output text (see _magicbox/.twitch folder)\n\n" + typingOutMostRecentOutput);

        GUI.Label(new Rect(0, 380, 400, 180), typingOutActiveEffects.Replace("\n\n", "\n"));

        // Builds the history text newest first, one entry per line.
        string history = "";
        for (int i = outputTextHistory.Count - 1; i >= 0; i--)
        {
            history += outputTextHistory[i] + "\n";
        }

        // The height shrinks with the window, so the label runs from y 520 down to 100 pixels
        // above the bottom.
        GUI.Label(new Rect(0, 520, 400, Screen.height - 620), history);

        GUI.Label(new Rect(400, 0, 200, 20), "Event trigger prefix: ");
        string beforePrefix = sharedEventPrefix;
        sharedEventPrefix = GUI.TextField(new Rect(600, 0, 200, 20), sharedEventPrefix);
        if (beforePrefix != sharedEventPrefix)
        {
            PlayerPrefs.SetString("sharedEventPrefix", sharedEventPrefix);
            DisplayOutputRules();
        }

        // Row i of the listing panel sits at y 40 + 70i; its 60-pixel backing quad leaves a
        // 10-pixel gap before the next row.
        float spacer = 70;
        // list of buttons that trigger events
        for (int i = 0; i < hackListings.Count; i++)
        {
            var hackListing = hackListings[i];
            // Row tint: dark for inactive, yellow for active, gray when inactive and not
            // shufflable, and red, overriding both, when the listing needs a game for which
            // GetGameIsSonic is false.
            Color bigBg = hackListing.inputType == MessageInputType.NONE ? new Color(0, 0, 0, 0.3f) : new Color(1, 1, 0, 0.2f);
            if (hackListing.inputType == MessageInputType.NONE && !hackListing.allowedInEffectShuffler)
            {
                bigBg = new Color(0.5f, 0.5f, 0.5f, 0.3f);
            }
            if (hackListing.isBig4SonicOnly && !GetGameIsSonic(activeGameIndex))
            {
                bigBg = new Color(1, 0, 0, 0.3f);
            }
            DrawGUIQuad(new Rect(400, 40 + i * spacer, Screen.width - 400, 60), bigBg);

            string hackListingLabel = hackListing.name;
            bool isGrayedOutDueToComplexity = false;
            if (hackListing.isBig4SonicOnly && !GetGameIsSonic(activeGameIndex))
            {
                hackListingLabel += " [not active - current game is not Sonic 1/2/3/K]";
                isGrayedOutDueToComplexity = true;
            }

            GUI.Label(new Rect(400, 40 + i * spacer, 400, 20), hackListingLabel);

            MessageInputType before = hackListing.inputType;
            // Five toggles act as a radio group over enum values 0 to 4. The toggle whose index
            // equals the current type shows as on, and any toggle that returns on selects its
            // index; clicking the lit toggle off changes nothing.
            for (int j = 0; j < 5; j++)
            {
                bool on = (GUI.Toggle(new Rect(400 + j * 20, 40 + i * spacer + 20, 20, 20), (int)hackListing.inputType == j, ""));
                if (on)
                {
                    hackListing.inputType = (MessageInputType)j;
                }
            }
            // A change is saved and the rules rebuilt; switching to NONE also calls OnSwitchedOff
            // on the listing.
            if (hackListing.inputType != before)
            {
                PlayerPrefs.SetInt(hackListing.name + ".inputType", (int)hackListing.inputType);
                DisplayOutputRules();

                if (hackListing.inputType == MessageInputType.NONE)
                {
                    hackListing.OnSwitchedOff();
                }
            }
            // The [gets ring] placeholder in the fire-condition text is replaced with the current
            // game's ring wording.
            GUI.Label(new Rect(500, 40 + i * spacer + 20, 300, 20), hackListing.GetWhenFiresText(false).Replace("[gets ring]", GetRingTextReplacement(activeGameIndex)));

            if (hackListing.inputType == MessageInputType.ON_SPECIFIC_MESSAGE)
            {
                // While the listing uses ON_SPECIFIC_MESSAGE, this text is saved and the rules
                // rebuilt on every GUI pass; DisplayOutputRules rewrites its files only when the
                // rule text actually differs.
                hackListing.inputRequiredText = GUI.TextField(new Rect(650, 40 + i * spacer + 20, 200, 20), hackListing.inputRequiredText);
                PlayerPrefs.SetString(hackListing.name + ".inputRequiredText", hackListing.inputRequiredText);
                DisplayOutputRules();
            }



            // Only listings whose effect is SEND_TO_EMU show the shuffler toggle.
            if (hackListing.effect == EffectType.SEND_TO_EMU)
            {
                GUI.Label(new Rect(400, 40 + i * spacer + 40, 300, 20), "Can be shuffled: ");
                bool on = (GUI.Toggle(new Rect(500, 40 + i * spacer + 40, 50, 20), hackListing.allowedInEffectShuffler, (hackListing.allowedInEffectShuffler ? "YES" : "NO")));
                if (on != hackListing.allowedInEffectShuffler)
                {
                    hackListing.allowedInEffectShuffler = on;
                    PlayerPrefs.SetString(hackListing.name + ".allowedInEffectShuffler", hackListing.allowedInEffectShuffler ? "true" : "false");
                }
            }

            // Toggleable variants form another radio group: selecting a new one stores its index
            // and sends it through SendSpecialToggleMessage, while clicking the current one does
            // nothing.
            if (hackListing.togglableEffectListings.Count > 0)
            {
                for (int j = 0; j < hackListing.togglableEffectListings.Count; j++)
                {
                    bool wasAlreadyOn = hackListing.lastSelectedToggleableEffectIndex == j;
                    bool on = (GUI.Toggle(new Rect(600 + j * 20, 40 + i * spacer + 40, 20, 20), hackListing.lastSelectedToggleableEffectIndex == j, ""));
                    if (on && !wasAlreadyOn)
                    {
                        hackListing.lastSelectedToggleableEffectIndex = j;
                        hackListing.SendSpecialToggleMessage();
                    }

                }
                // An index outside the variant list shows toggleableEffectDefaultText instead of a
                // variant name.
                if (hackListing.lastSelectedToggleableEffectIndex >= 0 && hackListing.lastSelectedToggleableEffectIndex < hackListing.togglableEffectListings.Count)
                {
                    GUI.Label(new Rect(600 + hackListing.togglableEffectListings.Count * 20, 40 + i * spacer + 40, 200, 20), hackListing.togglableEffectListings[hackListing.lastSelectedToggleableEffectIndex].effectName);
                }
                else
                {
                    GUI.Label(new Rect(600 + hackListing.togglableEffectListings.Count * 20, 40 + i * spacer + 40, 200, 20), hackListing.toggleableEffectDefaultText);
                }
            }

            if (hackListing.useDifficulty && !isGrayedOutDueToComplexity)
            {
                // The slider is placed after the name label, allowing about 7 pixels per character
                // of the name.
                float labelWidth = hackListing.name.Length * 7;
                GUI.Label(new Rect(400 + labelWidth + 210, 40 + i * spacer, 200, 20), hackListing.currentDifficulty.ToString() + " " + hackListing.difficultySuffix);
                float value = GUI.HorizontalSlider(new Rect(400 + labelWidth, 40 + i * spacer + 5, 200, 10), hackListing.difficultySliderValue, 0, 1);
                hackListing.difficultySliderValue = value;
                int beforeDifficulty = hackListing.currentDifficulty;
                // The 0..1 slider value goes through difficultyCurve, is lerped between
                // difficultyMin and difficultyMax, and is rounded; e.g. an identity curve with
                // range 0 to 10 maps 0.5 to 5. The slider value is saved only when the rounded
                // difficulty changes.
                hackListing.currentDifficulty = Mathf.RoundToInt(Mathf.Lerp(hackListing.difficultyMin, hackListing.difficultyMax, hackListing.difficultyCurve.Evaluate(value)));
                if (beforeDifficulty != hackListing.currentDifficulty)
                {
                    PlayerPrefs.SetFloat(hackListing.name + ".difficultySliderValue", hackListing.difficultySliderValue);
                }
            }


        }

    }

    /// <summary>
    /// Recolours the shared one-pixel texture, uploads it with Apply, and installs it as the skin's
    /// box background before drawing an empty box, so later GUI.Box calls use this colour until the
    /// next call changes it.
    /// </summary>
    private void DrawGUIQuad(Rect position, Color color)
    {
        backingTexture.SetPixel(0, 0, color);
        backingTexture.Apply();
        GUI.skin.box.normal.background = backingTexture;
        GUI.Box(position, GUIContent.none);
    }

    /// <summary>
    /// Creates a fresh client on each call, joins the lowercased channel name with the bot
    /// credentials, and hooks the three callbacks before Connect; the connected state is set only
    /// when OnTwitchConnected arrives.
    /// </summary>
    public void Join()
    {
        var credentials = new ConnectionCredentials(bot_userName.ToLower(), bot_accessToken);
        twitchClient = new TwitchLib.Unity.Client();
        twitchClient.Initialize(credentials, nameOfChatToJoin.ToLower());

        twitchClient.OnConnected += OnTwitchConnected;
        twitchClient.OnDisconnected += OnTwitchDisconnected;
        twitchClient.OnMessageReceived += MyMessageReceivedFunction;

        twitchConnectState = TwitchConnectState.CONNECTING;
        twitchClient.Connect();
    }


    private void OnTwitchConnected(object sender, OnConnectedArgs e)
    {
        Debug.Log("Successfully entered the chat");
        twitchConnectState = TwitchConnectState.CONNECTED;
    }

    /// <summary>
    /// Returning to DISCONNECTED brings back the connect form, and a later Join builds a new
    /// client.
    /// </summary>
    private void OnTwitchDisconnected(object sender, OnDisconnectedEventArgs e)
    {
        Debug.Log("Disconnected from the chat");

        twitchConnectState = TwitchConnectState.DISCONNECTED;
    }

    /// <summary>
    /// Every chat message, commands included, goes through ParseMessage with the sender's username.
    /// </summary>
    private void MyMessageReceivedFunction(object sender, OnMessageReceivedArgs e)
    {
        Debug.Log("The bot just read a message in chat: " + e.ChatMessage.Username + ">" + e.ChatMessage.Message);

        ParseMessage(e.ChatMessage.Username, e.ChatMessage.Message);
    }

    /// <summary>
    /// Maps a chat number onto the shufflable listings available for the current game, in
    /// hackListings order. If the chosen listing is inactive, it takes the input type and required
    /// text of a randomly picked active shufflable listing, which becomes NONE and gets the chosen
    /// listing's old text. With no active listing, the chosen one becomes ON_RING; choosing a
    /// listing that is already active changes nothing.
    /// </summary>
    public void ApplyEffectSelectNumber(int index)
    {
        bool isSonic = GetGameIsSonic(activeGameIndex);

        List<HackListing> shufflableEffects = new List<HackListing>();
        List<HackListing> inactiveShufflableEffects = new List<HackListing>();
        List<HackListing> activeShufflableEffects = new List<HackListing>();

        foreach (var hackListing in hackListings)
        {
            bool isAvailableGivenGame = isSonic || !hackListing.isBig4SonicOnly;
            if (hackListing.allowedInEffectShuffler && isAvailableGivenGame)
            {
                shufflableEffects.Add(hackListing);
                if (hackListing.inputType != MessageInputType.NONE)
                {
                    activeShufflableEffects.Add(hackListing);
                }
                else
                {
                    inactiveShufflableEffects.Add(hackListing);
                }
            }
        }
        if (shufflableEffects.Count > 0)
        {
            // Modulo followed by Abs keeps any integer in range, e.g. with 3 listings, 7 gives 1
            // and -4 gives 1.
            int properIndex = Mathf.Abs(index % shufflableEffects.Count);
            var chosenHackListing = shufflableEffects[properIndex];
            if (chosenHackListing.inputType == MessageInputType.NONE)
            {
                if (activeShufflableEffects.Count > 0)
                {
                    // Swapping both type and text keeps the number of active listings unchanged.
                    int randomActiveShufflableEffectsToDisable = UnityEngine.Random.Range(0, activeShufflableEffects.Count);
                    var inputDisabledType = activeShufflableEffects[randomActiveShufflableEffectsToDisable].inputType;
                    var inputDisabledString = activeShufflableEffects[randomActiveShufflableEffectsToDisable].inputRequiredText;
                    activeShufflableEffects[randomActiveShufflableEffectsToDisable].inputType = MessageInputType.NONE;
                    activeShufflableEffects[randomActiveShufflableEffectsToDisable].inputRequiredText = chosenHackListing.inputRequiredText;

                    chosenHackListing.inputType = inputDisabledType;
                    chosenHackListing.inputRequiredText = inputDisabledString;
                }
                else
                {
                    chosenHackListing.inputType = MessageInputType.ON_RING;
                }
                DisplayOutputRules();
            }
        }

    }

    public void WriteToGameRAM(int value, int location, int distance = 1, bool shouldHold = false)
    {
        // A random suffix from 1000000 to 9999999 varies the activator name between commands.
        string activatorName = "Twitch_writeToRAM_" + UnityEngine.Random.Range(1000000, 10000000);
        FileWrangler.instance.WriteToEmulator(activatorName, "@" + location + "t" + distance + "y" + (shouldHold ? (audienceHoldDuration * 60) + "u" : "") + value + "r");
    }

    /// <summary>
    /// Runs every handler that applies to one chat message and collects a response phrase from
    /// listings, effect selection, notes and RAM writes; get requests and FAQ replies answer
    /// separately. The collected phrases become one log line plus chat feedback, or a NO EVENT
    /// history entry when nothing responded.
    /// </summary>
    public void ParseMessage(string senderId, string messageText)
    {
        List<string> listingsThatResponded = new List<string>();
        foreach (var hackListing in hackListings)
        {
            if (hackListing.inputType == MessageInputType.ON_SHARED_PREFIX)
            {
                // Shared-prefix listings fire once per matching message, whatever follows the
                // prefix.
                if (messageText.StartsWith(sharedEventPrefix))
                {
                    hackListing.Fire();
                    listingsThatResponded.Add(hackListing.textOutputOnFired);
                }
            }
            if (hackListing.inputType == MessageInputType.ON_SPECIFIC_MESSAGE)
            {
                // The listing fires once with the occurrence count, e.g. if the helper counts
                // three occurrences of the required text, Fire gets 3 and the response ends with
                // "3 times".
                int numInstances = MathExtra.NumberOfInstancesOfSubstring(messageText, hackListing.inputRequiredText);
                Debug.Log(numInstances + " instances of " + hackListing.inputRequiredText);
                if (numInstances > 0)
                {
                    hackListing.Fire(numInstances);
                    string twitchChatOutputText = hackListing.textOutputOnFired;
                    if (numInstances > 1)
                    {
                        twitchChatOutputText += " " + numInstances + " times";
                    }
                    listingsThatResponded.Add(twitchChatOutputText);
                }

            }
            if (hackListing.inputType == MessageInputType.ON_ANY_INPUT)
            {
                // ON_ANY_INPUT listings fire on every message, including the example bot's.
                hackListing.Fire();
                listingsThatResponded.Add(hackListing.textOutputOnFired);
            }
        }

        if (allowAudienceToSelectEffects)
        {
            if (messageText.ToLower().Contains(selectEffectsKeyword.ToLower()))
            {
                // The last number in the message is used, e.g. "effect 2 or 5" selects 5; the
                // response is logged even when the chosen effect was already active.
                List<int> messageNumberList = MathExtra.GetDecimalIntegersInString(messageText);

                if (messageNumberList.Count > 0)
                {
                    int messageIndex = messageNumberList[messageNumberList.Count - 1];
                    ApplyEffectSelectNumber(messageNumberList[messageNumberList.Count - 1]);
                    listingsThatResponded.Add("activated effect #" + messageIndex);
                }
            }
        }
        if (allowAudienceToAddNotes)
        {
            if (messageText.ToLower().Contains(addToNotesKeyword.ToLower()))
            {
                // Records the whole message with a timestamp and the sender's name under
                // viewer_notes.
                FileWrangler.instance.WriteToTwitchFolder("viewer_notes", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + senderId + ": " + messageText, true);
                listingsThatResponded.Add("added to " + nameOfChatToJoin + "'s notes");
            }
        }
        if (allowAudienceToWriteToRAM)
        {
            if (messageText.ToLower().Contains("write"))
            {



                // WRITE is removed before extraction so the command word stays out of the token
                // list.
                List<StringNumberPair> messageHexList = MathExtra.GetHexIntegersInString(messageText.ToUpper().Replace("WRITE", ""));
                foreach (var snp in messageHexList)
                {
                    Debug.Log("Got StringNumberPair " + snp.sourceString + " --> " + snp.intValue.ToString("X4"));
                }
                StringNumberPair valueString = null;
                StringNumberPair indexString = null;
                StringNumberPair indexString2 = null;
                // Tokens are classified by length. A two-character token becomes the value, and
                // the last such token wins. A three-character token becomes the value from its
                // last two digits if no value is set yet; otherwise it becomes a zero-padded
                // address. Longer tokens wrap to 16 bits, and four-character tokens fill the first
                // address and then the second, e.g. tokens 3F, C000 and C00F give value 0x3F and
                // range C000 to C00F.
                foreach (var snp in messageHexList)
                {
                    if (snp.sourceString.Length == 2)
                    {
                        valueString = snp;
                    }
                    if (snp.sourceString.Length == 3)
                    {
                        if (valueString == null)
                        {
                            valueString = snp;
                            // A three-character value keeps only its last two digits, e.g. 1FF
                            // becomes FF, 255.
                            valueString.sourceString = valueString.sourceString.Substring(valueString.sourceString.Length - 2);
                            valueString.intValue %= 256;
                        }
                        else
                        {
                            // Once a value is set, a three-digit token is padded to four digits so
                            // the check below takes it as an address, e.g. C00 becomes 0C00 with
                            // the same number.
                            snp.sourceString = "0" + snp.sourceString;
                        }
                    }
                    if (snp.sourceString.Length > 4)
                    {
                        // Longer tokens wrap into 0..65535 and are rewritten as four hex digits,
                        // e.g. 1C000 becomes C000, then fall through to the address check.
                        snp.intValue %= 65536;
                        snp.sourceString = snp.intValue.ToString("X4");
                    }
                    if (snp.sourceString.Length == 4)
                    {
                        if (indexString == null)
                        {
                            indexString = snp;
                        }
                        else
                        {
                            indexString2 = snp;
                        }
                    }
                }

                // "hold" anywhere in the message, in any case, turns holding on.
                bool shouldHold = messageText.ToLower().Contains("hold");


                // if we couldn't parse the value before the "to", let's try   parsing after
                if (valueString == null)
                {

                    // Fallback: if the lowercased text has content after "write", the whole
                    // original message is scanned again and the last hex token of at most two
                    // characters becomes the value; the split on "to" only gates this step.
                    string[] components = messageText.ToLower().Split(new string[] { "write" }, StringSplitOptions.None);
                    if (components.Length > 1)
                    {
                        string[] components2 = components[1].Split(new string[] { "to" }, StringSplitOptions.None);

                        if (components2.Length > 0)
                        {
                            List<StringNumberPair> messageHexList2 = MathExtra.GetHexIntegersInString(messageText);

                            for (int i = 0; i < messageHexList2.Count; i++)
                            {
                                StringNumberPair snp = messageHexList2[i];

                                if (snp.sourceString.Length <= 2)
                                {
                                    valueString = snp;
                                }
                            }
                        }
                    }
                }

                // "random" anywhere sets the value to 256, one past the byte range, with the label
                // RANDOM.
                if (messageText.ToLower().Contains("random"))
                {
                    valueString.intValue = 255 + 1;
                    valueString.sourceString = "RANDOM";
                }

                // Nothing is written unless both a value and an address were found.
                if (valueString != null && indexString != null)
                {
                    if (indexString2 == null)
                    {
                        WriteToGameRAM(valueString.intValue, indexString.intValue, 1, shouldHold);
                        listingsThatResponded.Add("wrote value " + valueString.sourceString.ToUpper() + " to " + indexString.sourceString.ToUpper() + " in RAM" + (shouldHold ? (" and held it for " + audienceHoldDuration + " secs") : ""));
                    }
                    else
                    {

                        // Addresses are ordered so either order works, e.g. "C00F C000" still
                        // starts at C000; the count is inclusive, so C000 to C00F writes 16
                        // locations.
                        StringNumberPair firstStringNumberPair = (indexString2.intValue < indexString.intValue ? indexString2 : indexString);
                        StringNumberPair secondStringNumberPair = (indexString2.intValue < indexString.intValue ? indexString : indexString2);


                        int count = secondStringNumberPair.intValue - firstStringNumberPair.intValue + 1;


                        WriteToGameRAM(valueString.intValue, firstStringNumberPair.intValue, count, shouldHold);

                        listingsThatResponded.Add("wrote " + valueString.sourceString.ToUpper() + " in all locations from " + firstStringNumberPair.sourceString.ToUpper() + " to " + secondStringNumberPair.sourceString.ToUpper() + ((shouldHold ? (" and held them for " + audienceHoldDuration + " secs") : "")));
                    }


                }
            }

            // Get requests are handled only while RAM writing is allowed, and any message
            // containing "get" as a substring counts.
            if (messageText.ToLower().Contains("get"))
            {
                List<StringNumberPair> messageHexList = MathExtra.GetHexIntegersInString(messageText);
                foreach (var snp in messageHexList)
                {
                    Debug.Log("Got StringNumberPair " + snp.sourceString + " --> " + snp.intValue.ToString("X4"));
                }
                // Starting from an empty token makes the longest hex token win; on ties the first
                // one found is kept.
                StringNumberPair indexString = new StringNumberPair();
                indexString.sourceString = "";
                foreach (var snp in messageHexList)
                {
                    if (snp.sourceString.Length > indexString.sourceString.Length)
                    {
                        indexString = snp;
                    }
                }

                if (indexString.sourceString.Length > 0)
                {
                    string activatorName = "Twitch_getRAM_" + UnityEngine.Random.Range(1000000, 10000000);
                    // Asks the emulator to report the address, sent in decimal followed by 'p';
                    // the answer arrives later through ReceiveEvent.
                    FileWrangler.instance.WriteToEmulator(activatorName, "@" + indexString.intValue + "p");
                    if (viewerPerGetRamRequest.ContainsKey(indexString.intValue))
                    {
                        // Several viewers who ask for the same address before the answer arrives
                        // are joined with commas and named together in the reply.
                        viewerPerGetRamRequest[indexString.intValue] += ", " + senderId;
                    }
                    else
                    {
                        viewerPerGetRamRequest.Add(indexString.intValue, senderId);
                    }
                    // A get counts as activity and delays the next example-bot post.
                    exampleBotTimer = 0;
                }
            }
        }
        if (allowRequestFaqs)
        {
            bool shouldRespond = false;
            // One keyword match is enough; an empty keyword in the list would match every message.
            foreach (string faqKeyword in faqKeywords)
            {
                if (messageText.ToLower().Contains(faqKeyword.ToLower()))
                {
                    shouldRespond = true;
                }
            }
            if (shouldRespond)
            {
                QueueFaqChatMessage();
            }
        }

        // One phrase is logged as "sender phrase", and several are joined as "a, b and c"; the log
        // line also goes to chat and restarts the example-bot wait.
        if (listingsThatResponded.Count == 1)
        {
            AddToOutputLog(senderId + " " + listingsThatResponded[0], true, true);
            exampleBotTimer = 0;
        }
        else if (listingsThatResponded.Count > 1)
        {
            string responseText = "";
            for (int i = 0; i < listingsThatResponded.Count - 1; i++)
            {
                if (i > 0)
                {
                    responseText += ", ";
                }
                responseText += listingsThatResponded[i];
            }
            responseText += " and " + listingsThatResponded[listingsThatResponded.Count - 1];
            AddToOutputLog(senderId + " " + responseText, true, true);
            exampleBotTimer = 0;
        }
        else
        {
            // Unmatched messages reach only the on-screen history, numbered by the same counter as
            // logged output.
            eventCounter++;
            outputTextHistory.Add("NO EVENT (" + eventCounter + ") " + senderId + ": " + messageText);
        }
    }

    /// <summary>
    /// Logs one event. It optionally queues the untrimmed text for chat, where QueueChatMessage
    /// adds its own timestamp, adds a numbered and optionally timed entry to the history, restarts
    /// the typed display, writes the text to the output file, and resets the idle-prompt timer.
    /// </summary>
    public void AddToOutputLog(string eventText, bool sendToTwitchChat, bool withTime)
    {
        string logText = eventText.Trim();

        if (sendToTwitchChat)
        {
            QueueChatMessage(eventText);
        }
        if (withTime)
        {
            logText = DateTime.Now.ToString("HH:mm:ss") + " - " + logText;
        }
        eventCounter++;
        outputTextHistory.Add("(" + eventCounter + ") " + logText);
        mostRecentOutput = logText;
        typingOutMostRecentOutput = "";

        FileWrangler.instance.WriteToTwitchFolder("output", logText);
        messageRefreshTimer = 0;
    }

    /// <summary>
    /// After a game change, moves input types off listings that need a GetGameIsSonic game but no
    /// longer have one, onto available inactive listings that are not in the shuffler. Pairs are
    /// formed position by position from index lists over the two groups, so only as many moves
    /// happen as the smaller group allows, and leftover unavailable listings stay active but are
    /// left out of the rules. Only inputType moves; required texts stay where they were.
    /// </summary>
    public void RearrangeHacksForSwitchingOutOfSonic()
    {
        List<HackListing> eligibleToBecomeInactiveListings = new List<HackListing>();
        List<HackListing> activeCannotBeActiveListings = new List<HackListing>();
        bool isSonic = GetGameIsSonic(activeGameIndex);
        foreach (var hackListing in hackListings)
        {
            bool isAvailableGivenGame = isSonic || !hackListing.isBig4SonicOnly;
            if (hackListing.inputType != MessageInputType.NONE && !isAvailableGivenGame)
            {
                activeCannotBeActiveListings.Add(hackListing);
            }
            if (hackListing.inputType == MessageInputType.NONE && isAvailableGivenGame && !hackListing.allowedInEffectShuffler)
            {
                eligibleToBecomeInactiveListings.Add(hackListing);
            }
        }

        List<int> eligibleToBecomeInactiveIndexList = MathExtra.ShuffledIndexList(eligibleToBecomeInactiveListings.Count);
        List<int> activeCannotBeActiveIndexList = MathExtra.ShuffledIndexList(activeCannotBeActiveListings.Count);

        for (int i = 0; i < eligibleToBecomeInactiveListings.Count && i < activeCannotBeActiveListings.Count; i++)
        {
            int eligibleIndex = eligibleToBecomeInactiveIndexList[i];
            int activeIndex = activeCannotBeActiveIndexList[i];

            MessageInputType typeDisabledByShuffle = activeCannotBeActiveListings[activeIndex].inputType;

            eligibleToBecomeInactiveListings[eligibleIndex].inputType = typeDisabledByShuffle;

            activeCannotBeActiveListings[activeIndex].inputType = MessageInputType.NONE;
        }

        DisplayOutputRules();
    }

    /// <summary>
    /// Builds the rule text from active, available listings and enabled audience options, separated
    /// by blank lines, and rebuilds shortAudienceHints alongside it. Trimming after each addition
    /// removes the leading separator when the first entry is an option rather than a listing. The
    /// activeEffects file is written and the hint rotation advanced only when the text changed.
    /// </summary>
    public void DisplayOutputRules()
    {
        string outputRules = "";

        bool isSonic = GetGameIsSonic(activeGameIndex);

        shortAudienceHints.Clear();
        foreach (var hackListing in hackListings)
        {
            bool isAvailableGivenGame = isSonic || !hackListing.isBig4SonicOnly;
            if (hackListing.inputType != MessageInputType.NONE && isAvailableGivenGame)
            {
                if (outputRules.Length > 0)
                {
                    outputRules += "\n\n";
                }
                // Each listing's rule is its description plus its fire condition, with [gets ring]
                // replaced by the game's ring wording.
                string shortHint = hackListing.textForDescription.Trim() + " " + hackListing.GetWhenFiresText(true).Replace("[gets ring]", GetRingTextReplacement(activeGameIndex)).Trim();
                outputRules += shortHint;
                outputRules = outputRules.Trim();

                shortAudienceHints.Add(shortHint);
            }
        }
        if (allowAudienceToSelectEffects)
        {
            outputRules += "\n\n";
            string shortHint = "Type \"" + selectEffectsKeyword + "\" + number to choose active effect";
            outputRules += shortHint;
            outputRules = outputRules.Trim();

            shortAudienceHints.Add(shortHint);
        }
        if (allowAudienceToWriteToRAM)
        {
            outputRules += "\n\n";
            outputRules += "Type \"write XX to XXXX\" (X hex values) to edit RAM";
            outputRules += "\n - can type \"random\" instead of first XX value";
            outputRules += "\n - type \"write XX to XXXX XXXX\" to write between two values";
            outputRules += "\n - add \"hold\" to hold this value for 5 seconds";
            outputRules = outputRules.Trim();

            // The RAM option adds five separate hint cards, while the rule text lists it as one
            // block.
            shortAudienceHints.Add("Type\n\nwrite XX to XXXX\n\nto edit ram\n(X from 0 to F)");
            shortAudienceHints.Add("Type\n\nwrite RANDOM to XXXX\n\nto write random data to RAM");
            shortAudienceHints.Add("Type\n\nwrite XX from XXXX to XXXX\n\nto write to multiple locations");
            shortAudienceHints.Add("Type\n\nwrite XX to XXXX and hold\n\nto hold RAM in place for 20 seconds");
            shortAudienceHints.Add("Type\n\nget XXXX\n\nto see what's in RAM at location XXXX");
        }
        if (allowAudienceToAddNotes)
        {
            string shortHint = "Type \"" + addToNotesKeyword + "\" to add to " + nameOfChatToJoin + "'s notes";
            outputRules += "\n\n";
            outputRules += shortHint;
            outputRules = outputRules.Trim();

            shortAudienceHints.Add(shortHint);
        }
        // When nothing is enabled, both outputs get the (No active effects) placeholder so neither
        // is blank.
        if (outputRules.Length == 0)
        {
            outputRules = "(No active effects)";
            shortAudienceHints.Add("(No active effects)");
        }
        if (activeEffects != outputRules)
        {
            activeEffects = outputRules;
            typingOutActiveEffects = "";

            FileWrangler.instance.WriteToTwitchFolder("activeEffects", outputRules);
            IncrementShortAudienceHint();
        }

    }

    /// <summary>
    /// Advances and wraps the index, so with 3 hints it goes 1, 2, 0; this also recovers when the
    /// list has shrunk. An empty list writes an empty string to shortEffects.
    /// </summary>
    public void IncrementShortAudienceHint()
    {
        shortAudienceHintIndex++;
        if (shortAudienceHintIndex >= shortAudienceHints.Count)
        {
            shortAudienceHintIndex = 0;
        }
        string message = "";
        if (shortAudienceHints.Count > 0)
        {
            message = shortAudienceHints[shortAudienceHintIndex];
        }
        FileWrangler.instance.WriteToTwitchFolder("shortEffects", message);
    }

    /// <summary>
    /// Reassigns input types among shufflable listings in two phases. First, active listings that
    /// are unavailable for the current game hand their type and text to available inactive ones.
    /// Then the types and texts of all available shufflable listings are redistributed so that,
    /// where possible, each listing ends up with a different pair than before, and the rules are
    /// rebuilt either way.
    /// </summary>
    public void ShuffleHackSources()
    {
        List<HackListing> shufflableHackListings = new List<HackListing>();
        List<string> eventualRequiredStrings = new List<string>();
        List<MessageInputType> eventualInputTypes = new List<MessageInputType>();

        List<HackListing> activeListings = new List<HackListing>();
        List<HackListing> inactiveListings = new List<HackListing>();

        bool isSonic = GetGameIsSonic(activeGameIndex);
        foreach (var hackListing in hackListings)
        {
            bool isAvailableGivenGame = isSonic || !hackListing.isBig4SonicOnly;
            // Phase one considers only shuffler-allowed listings whose effect is not
            // SHUFFLE_HACKS, split into active-but-unavailable and available-but-inactive.
            if (hackListing.effect != EffectType.SHUFFLE_HACKS && hackListing.allowedInEffectShuffler)
            {
                if (!isAvailableGivenGame && hackListing.inputType != MessageInputType.NONE)
                {
                    activeListings.Add(hackListing);
                }
                if (isAvailableGivenGame && hackListing.inputType == MessageInputType.NONE)
                {
                    inactiveListings.Add(hackListing);
                }
            }
        }


        // this is needed in case a game has been loaded that's not on the big-4-Sonic list with available hacks still on it
        List<int> activeIndexList = MathExtra.ShuffledIndexList(activeListings.Count);
        List<int> inactiveIndexList = MathExtra.ShuffledIndexList(inactiveListings.Count);
        for (int i = 0; i < activeIndexList.Count && i < inactiveIndexList.Count; i++)
        {
            int activeShufflableHackListingIndex = activeIndexList[i];
            int inactiveShufflableHackListingIndex = inactiveIndexList[i];

            // Moves the type and swaps the required texts, so the number of active listings is
            // preserved.
            inactiveListings[inactiveShufflableHackListingIndex].inputType = activeListings[activeShufflableHackListingIndex].inputType;
            activeListings[activeShufflableHackListingIndex].inputType = MessageInputType.NONE;

            string tempString = inactiveListings[inactiveShufflableHackListingIndex].inputRequiredText;
            inactiveListings[inactiveShufflableHackListingIndex].inputRequiredText = activeListings[activeShufflableHackListingIndex].inputRequiredText;
            activeListings[activeShufflableHackListingIndex].inputRequiredText = tempString;
        }

        // then after that's all done, let's shuffle stuffs
        foreach (var hackListing in hackListings)
        {
            bool isAvailableGivenGame = isSonic || !hackListing.isBig4SonicOnly;
            // Phase two snapshots the type and text of every available shufflable listing.
            if (hackListing.effect != EffectType.SHUFFLE_HACKS && hackListing.allowedInEffectShuffler && isAvailableGivenGame)
            {
                shufflableHackListings.Add(hackListing);
                eventualRequiredStrings.Add(hackListing.inputRequiredText);
                eventualInputTypes.Add(hackListing.inputType);
            }
        }
        if (shufflableHackListings.Count == 0)
        {
            DisplayOutputRules();
        }
        else
        {
            bool shouldLoop = true;
            int attempts = 0;
            int maxAttempts = 100;
            List<int> shuffledHackListingsIndexList = MathExtra.ShuffledIndexList(shufflableHackListings.Count);
            // Draws new index lists up to 100 times until no listing would get a type and text
            // equal to its own, and equal pairs on different listings count too. After 100
            // failures the last draw is used anyway, e.g. with a single listing the only index is
            // 0 and it keeps its settings.
            while (shouldLoop && attempts < maxAttempts)
            {
                shouldLoop = false;
                attempts++;
                shuffledHackListingsIndexList = MathExtra.ShuffledIndexList(shufflableHackListings.Count);
                for (int i = 0; i < shuffledHackListingsIndexList.Count; i++)
                {
                    int newIndex = shuffledHackListingsIndexList[i];
                    if (shufflableHackListings[i].inputType == eventualInputTypes[newIndex] && shufflableHackListings[i].inputRequiredText == eventualRequiredStrings[newIndex])
                    {
                        shouldLoop = true;
                    }
                }
            }
            for (int i = 0; i < shuffledHackListingsIndexList.Count; i++)
            {
                int index = shuffledHackListingsIndexList[i];
                shufflableHackListings[i].inputRequiredText = eventualRequiredStrings[index];

                MessageInputType oldType = shufflableHackListings[i].inputType;
                shufflableHackListings[i].inputType = eventualInputTypes[index];

                // Listings that go from active to NONE get OnSwitchedOff, matching what OnGUI does
                // when the operator switches one off.
                if (oldType != MessageInputType.NONE && shufflableHackListings[i].inputType == MessageInputType.NONE)
                {
                    shufflableHackListings[i].OnSwitchedOff();
                }
            }
            DisplayOutputRules();
        }
    }


    /// <summary>
    /// Returns the first listing whose gameIndexes contains the index, or null when none does.
    /// </summary>
    public RingInterpretationListing GetRingInterpretation(int gameIndex)
    {
        foreach (var ringInterpretationListing in ringInterpretationListings)
        {
            if (ringInterpretationListing.gameIndexes.Contains(gameIndex))
            {
                return ringInterpretationListing;
            }

        }
        return null;
    }
    /// <summary>
    /// Falls back to "gets a ring" for games with no listing.
    /// </summary>
    public string GetRingTextReplacement(int gameIndex)
    {
        var ringInterpretationListing = GetRingInterpretation(gameIndex);
        if (ringInterpretationListing != null)
        {
            return ringInterpretationListing.ringEquivalentWord;
        }
        return "gets a ring";
    }

    /// <summary>
    /// Unlisted games count as false, which disables every isBig4SonicOnly listing.
    /// </summary>
    public bool GetGameIsSonic(int gameIndex)
    {
        var ringInterpretationListing = GetRingInterpretation(gameIndex);
        if (ringInterpretationListing != null)
        {
            return ringInterpretationListing.isBig4Sonic;
        }

        return false;
    }

    /// <summary>
    /// True when any listing reacts to chat text (shared prefix, specific message or any input) or
    /// when notes or effect selection is open to chat; ON_RING listings and RAM writing do not
    /// count.
    /// </summary>
    public bool UserInputIsAllowed()
    {
        foreach (HackListing hackListing in hackListings)
        {
            if (hackListing.inputType == MessageInputType.ON_ANY_INPUT || hackListing.inputType == MessageInputType.ON_SHARED_PREFIX || hackListing.inputType == MessageInputType.ON_SPECIFIC_MESSAGE)
            {
                return true;
            }
        }
        if (allowAudienceToAddNotes || allowAudienceToSelectEffects)
        {
            return true;
        }
        if (allowAudienceToSelectEffects)
        {
            return true;
        }
        return false;
    }
}
