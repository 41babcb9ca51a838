/*
 * Turns incoming commands into emulator writes and on-screen banners. Each Activate method writes
 * a command through FileWrangler.WriteToEmulator under a randomly numbered name. It then shows a
 * name banner when a user id is given and an alert banner describing the effect. Only one banner
 * of each kind is kept: showing a new one first starts the old one's "dismiss" tween.
 * ActivateWrite works only while allowRamEdit is on; ToggleRamEdit flips it and Update shows it as
 * a green or red monitor.
 */
using System.Collections.Generic;
using UnityEngine;

public class WebControlUI : MonoBehaviour
{
    public static WebControlUI instance;

    public Transform nameBannerPrefab;

    public Transform effectBannerPrefab;

    public List<RuleListing> rules = new List<RuleListing>();
    public Transform activeNameBanner;
    public Transform activeEffectBanner;

    public SpriteRenderer ramEditMonitor;
    public bool allowRamEdit = false;

    void Awake() 
    {
        instance = this;
    }

    void Start()
    {
        // Keeps Update and coroutines running while the window is unfocused, so polling and votes
        // continue.
        Application.runInBackground = true;
    }

    void Update()
    {
        ramEditMonitor.color = allowRamEdit ? Color.green : Color.red;
    }

    /// <summary>
    /// The new banner is parented to this object at the prefab's own local position and replaces
    /// activeNameBanner.
    /// </summary>
    public void ShowUserActivates(string userId)
    {
        HideUserName();
        Transform newNameBanner = Instantiate(nameBannerPrefab);
        newNameBanner.parent = transform;
        newNameBanner.localPosition = nameBannerPrefab.localPosition;
        newNameBanner.GetComponent<FitTextToDims>().textMesh.text = userId + " activates";
        activeNameBanner = newNameBanner;
    }

    public void ShowUserVotes(string userId)
    {
        HideUserName();
        Transform newNameBanner = Instantiate(nameBannerPrefab);
        newNameBanner.parent = transform;
        newNameBanner.localPosition = nameBannerPrefab.localPosition;
        newNameBanner.GetComponent<FitTextToDims>().textMesh.text = userId + " votes for new rule";
        activeNameBanner = newNameBanner;
    }

    public void ShowAlert(string alertText)
    {
        HideAlert();
        Transform newEffectBanner = Instantiate(effectBannerPrefab);
        newEffectBanner.parent = transform;
        newEffectBanner.localPosition = effectBannerPrefab.localPosition;
        newEffectBanner.GetComponent<FitTextToDims>().textMesh.text = alertText;
        activeEffectBanner = newEffectBanner;
    }

    /// <summary>
    /// The reference is cleared once the dismiss tween starts, so a repeat call does nothing and a
    /// new banner can take its place.
    /// </summary>
    public void HideUserName()
    {
        if(activeNameBanner != null)
        {
            activeNameBanner.GetComponent<TweenContainer>().ActivateTween("dismiss", true);
            activeNameBanner = null;
        }
    }

    public void HideAlert()
    {
        if(activeEffectBanner != null)
        {
            activeEffectBanner.GetComponent<TweenContainer>().ActivateTween("dismiss", true);
            activeEffectBanner = null;
        }
    }

    /// <summary>
    /// Unknown identifiers are ignored. The user banner is shown before the alert, and the id is
    /// trimmed for display.
    /// </summary>
    public void ActivateRule(string sourceText, string userId)
    {
        RuleListing rule = GetRule(sourceText);

        if(rule != null)
        {
            FileWrangler.instance.WriteToEmulator("ruleChange" + Random.Range(10000,99999).ToString(), rule.messageOnActivated);
            

            if(userId.Length > 0)
            {
                ShowUserActivates(userId.Trim());
            }
            ShowAlert(rule.description);
        }
    }

    public void ActivateVote(string sourceText, string userId)
    {
        RuleListing rule = GetRule(sourceText);
        
        if(rule != null)
        {
            // Votes use the rule's identifier, so the VoteListing that VoteHandler made for it at
            // start is reused.
            VoteHandler.instance.AddVote(userId, rule.identifier);

            if(userId.Length > 0)
            {
                ShowUserVotes(userId.Trim());
            }
            ShowAlert(rule.description);
        }
    }


    /// <summary>
    /// Linear search by exact, case-sensitive match; returns the first match, or null.
    /// </summary>
    public RuleListing GetRule(string identifier)
    {
        foreach(RuleListing rule in rules)
        {
            if(rule.identifier == identifier)
            {
                return rule;
            }
        }
        return null;
    }


    public void ActivateWrite(string sourceText, string userId)
    {
        if(!allowRamEdit)
        {
            return;
        }
        Debug.Log("Writing from source: " + sourceText);

        
        string[] args = sourceText.Split(new string[]{"/"}, System.StringSplitOptions.None);

        // -100 is below every clamped value, so a test for greater than -100 means the part
        // parsed.
        int minRange = -100;
        int maxRange = -100;
        int writeVal = -100;

        if (args.Length >= 1 && args[0].ToUpper() == "RANDOM")
        {
            writeVal = 256;
        }
        else
        {
            bool success = int.TryParse(args[0], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out writeVal);
            if(success)
            {
                // Hex parsing followed by clamping keeps the value within a byte ("1FF" becomes
                // 0xFF), so 256 can only come from RANDOM.
                writeVal = Mathf.Clamp(writeVal, 0, 0xFF);
            }
            else
            {
                writeVal = -100;
            }

        }


        if(args.Length >= 2)
        {
            bool success = int.TryParse(args[1], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out minRange);
            if(success)
            {
                // Addresses are clamped to 16 bits, so "12345" becomes 0xFFFF.
                minRange = Mathf.Clamp(minRange, 0x0000, 0xFFFF);
            }
            else
            {
                minRange = -100;
            }
        }

        if(args.Length >= 3)
        {
            bool success = int.TryParse(args[2], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out maxRange);
            Debug.Log(args[2] + " --> " + maxRange + " " + success.ToString());
            if(success)
            {
                maxRange = Mathf.Clamp(maxRange, 0x0000, 0xFFFF);
            }
            else
            {
                maxRange = -100;
            }
        }  

        if(writeVal > -100 && minRange > -100)
        {

            int start = minRange;
            int end = minRange;

            // Without a valid end, a single address is written. Without a valid start, nothing is.
            if(maxRange >= 0)
            {
                // Reversed bounds are swapped, so "80/1003/1000" writes the same span as
                // "80/1000/1003".
                start = Mathf.Min(minRange, maxRange);
                end = Mathf.Max(minRange, maxRange);
            }

           

            // The count sent is writeRange plus one, so equal bounds write one byte.
            int writeRange = end - start;

            string writeValString = writeVal == 256 ? "RANDOM" : writeVal.ToString("X2");


            if(userId.Length > 0)
            {
                ShowUserActivates(userId);
            }

            if(writeRange > 0)
            {
                ShowAlert("write " + writeValString + " between " + start.ToString("X4") + " and " + end.ToString("X4"));
            }
            else
            {
                ShowAlert("write " + writeValString + " to " + start.ToString("X4"));
            }

            WriteToGameRAM(writeVal, start, writeRange + 1);
        }

    }

    public void WriteToGameRAM(int value, int location, int distance = 1)
    {
        string writeFileName = "Twitch_writeToRAM_" + Random.Range(1000000,10000000).ToString();

        // Location, count and value are written in decimal, followed by a second write of "0V"
        // under the same name plus "_noRules".
        FileWrangler.instance.WriteToEmulator(writeFileName, "@" + location.ToString() + "t" + distance.ToString() + "y" + value.ToString() + "r");
        FileWrangler.instance.WriteToEmulator(writeFileName + "_noRules", "0V");
    }


    public void ActivateBeginRewind(string userId)
    {
        // These fixed commands use a three-digit random suffix; starting and ending a rewind show
        // the same alert text.
        FileWrangler.instance.WriteToEmulator("rewind_start_" + Random.Range(100,999).ToString(), "3B");

        if(userId.Length > 0)
        {
            ShowUserActivates(userId);
        }
        ShowAlert("rewind game");
    }

    public void ActivateEndRewind(string userId)
    {
        FileWrangler.instance.WriteToEmulator("rewind_end_" + Random.Range(100,999).ToString(), "4B");

        if(userId.Length > 0)
        {
            ShowUserActivates(userId);
        }
        ShowAlert("rewind game");
    }

    public void ActivateResetGame(string userId)
    {
        FileWrangler.instance.WriteToEmulator("reset_" + Random.Range(100,999).ToString(), "2B");

        if(userId.Length > 0)
        {
            ShowUserActivates(userId);
        }
        ShowAlert("reset game");
    }

    public void ActivateKillSonic(string userId)
    {
        FileWrangler.instance.WriteToEmulator("kill_" + Random.Range(100,999).ToString(), "1B");

        if(userId.Length > 0)
        {
            ShowUserActivates(userId);
        }
        ShowAlert("reset level");
    }

    public void ActivateGameSwap(int gameIndex, string userId)
    {
        // gameIndex is sent zero-based but shown one-based, so 0 gives the alert "switch to
        // game1".
        FileWrangler.instance.WriteToEmulator("gameSwap" + Random.Range(100,999).ToString(), gameIndex.ToString() + "N");

        if(userId.Length > 0)
        {
            ShowUserActivates(userId);
        }
        ShowAlert("switch to game" + (gameIndex + 1).ToString());
    }

    public void ActivateGameIsolate(int gameIndex, string userId)
    {
        FileWrangler.instance.WriteToEmulator("gameIsolate_" + Random.Range(100,999).ToString(), gameIndex.ToString() + "M");

        if(userId.Length > 0)
        {
            ShowUserActivates(userId);
        }
        ShowAlert("isolate game" + (gameIndex + 1).ToString());
    }

    public void ToggleRamEdit(string userId)
    {
        // Any user sending TOGGLERAMEDIT flips access for all later WRITE commands, and the alert
        // reports the new state.
        allowRamEdit = !allowRamEdit;

        if(userId.Length > 0)
        {
            ShowUserActivates(userId);
        }

        ShowAlert(allowRamEdit ? "Audience can edit RAM!" : "end RAM editing");
    }

}
