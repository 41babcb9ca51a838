/*
 * Holds one effect's inspector settings and acts on them. GetWhenFiresText describes the trigger
 * set by inputType. Fire either writes a count-prefixed message through
 * FileWrangler.WriteToEmulator or asks TwitchWrangler to shuffle hack sources.
 * SendSpecialToggleMessage writes the selected toggle option's message, and OnSwitchedOff writes
 * fireOnReset. Each write goes under a new name built from a prefix and a random seven-digit
 * number.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class HackListing
{
    public string name;

    public string textOutputOnFired;

    public string textForDescription;

    public string messageOnFired;

    public MessageInputType inputType;

    public string inputRequiredText = "";

    public string difficultySuffix = "";

    public EffectType effect;

    public bool allowedInEffectShuffler = true;

    public bool useDifficulty;

    public AnimationCurve difficultyCurve = AnimationCurve.Linear(0, 0, 1, 1);

    public float difficultySliderValue;

    public int currentDifficulty;

    public int difficultyMin;
 
    public int difficultyMax;
    
    public string fireOnReset = "";

    public bool isBig4SonicOnly = false;

    public List<TogglableEffectListing> togglableEffectListings = new List<TogglableEffectListing>();

    public int lastSelectedToggleableEffectIndex = -1;

    public string toggleableEffectDefaultText = "";

    /// <summary>
    /// With showInputRequired true the text reads as an instruction, otherwise as a label. The
    /// shared prefix is read live from TwitchWrangler.instance, and enum values not listed give
    /// "&lt;error&gt;".
    /// </summary>
    public string GetWhenFiresText(bool showInputRequired = false)
    {
        switch(inputType)
        {
            case MessageInputType.NONE:
                return "Never";
            case MessageInputType.ON_RING:
                return showInputRequired ? "when the player [gets ring]" : "On player [gets ring]";
            case MessageInputType.ON_ANY_INPUT:
                return showInputRequired ? "when you send a chat message" : "On viewer types anything";
            case MessageInputType.ON_SHARED_PREFIX:
                return showInputRequired ? "when you send a message beginning with " + TwitchWrangler.instance.sharedEventPrefix : "On viewer types message beginning with " + TwitchWrangler.instance.sharedEventPrefix;
            case MessageInputType.ON_SPECIFIC_MESSAGE:
                return showInputRequired ? "when you type \"" + inputRequiredText + "\"" : "On viewer types this text: ";
        }
        return "<error>";
    }

    public void Fire(int count = 1)
    {
        if(effect == EffectType.SEND_TO_EMU)
        {
            string tempWriteFileName = "Twitch" + Random.Range(1000000,10000000).ToString();

            string strToWrite = messageOnFired;
            // The message is prefixed with an amount: currentDifficulty 3 fired with count 2 gives
            // "6" + messageOnFired, and without difficulty a single fire gives "1" +
            // messageOnFired.
            if(useDifficulty)
            {
                strToWrite = (currentDifficulty * count).ToString() + strToWrite;
            }
            else
            {
                strToWrite = count.ToString() + strToWrite;
            }

            // Only ring-triggered effects omit the leading "@".
            string magicPrompt = "@";
            if(inputType == MessageInputType.ON_RING)
            {
                magicPrompt = "";
            }

            FileWrangler.instance.WriteToEmulator(tempWriteFileName, magicPrompt + strToWrite);
        }

        // This branch writes nothing to the emulator and ignores count.
        if(effect == EffectType.SHUFFLE_HACKS)
        {
            TwitchWrangler.instance.ShuffleHackSources();
        }
    }

    public void SendSpecialToggleMessage() {
        

        string tempWriteFileName = "Twitch_specialToggle_" + UnityEngine.Random.Range(1000000,10000000).ToString();

        // lastSelectedToggleableEffectIndex starts at -1, so this must run only after an option
        // has been selected.
        string stringToSend = togglableEffectListings[lastSelectedToggleableEffectIndex].messageOnSelect;

        FileWrangler.instance.WriteToEmulator(tempWriteFileName, stringToSend);
    }

    public void OnSwitchedOff()
    {
        Debug.Log("OnSwitchedOff called: " + name);
        // With fireOnReset empty, switching off only logs.
        if(fireOnReset.Length > 0)
        {
            Debug.Log("OnSwitchedOff fires " + fireOnReset);

            string tempWriteFileName = "Twitch_resetEffect_" + UnityEngine.Random.Range(1000000,10000000).ToString();
            FileWrangler.instance.WriteToEmulator(tempWriteFileName, fireOnReset);
        }
    }
}
