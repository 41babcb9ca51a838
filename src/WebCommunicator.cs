/*
 * Polls a web endpoint and turns each block of its reply into calls on WebControlUI, VoteHandler
 * and textTimer. While allowRequests is set, Update starts PerformWebRequest once cooldownDuration
 * has passed and no request is pending, or after forceRetryTime regardless. The coroutine posts
 * game_id, stores the reply in formText and hands it to ProcessFormText. OnGUI shows status and
 * the reply, lets the URL be edited, and toggles polling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WebCommunicator : MonoBehaviour
{
    public static WebCommunicator instance;

    /// <summary>
    /// Start replaces this with any value saved in PlayerPrefs under "WebCommunicator_URL", which
    /// OnGUI writes whenever the field changes.
    /// </summary>
    public string URL = "https://www.example.com/script.php";

    public string gameId = "sonic_test";

    public float cooldownTimer = 0;
    public float cooldownDuration = 1;

    public float forceRetryTime = 10;

    public bool requestInProgress = false;

    public string status;

    public string formText;

    public bool allowRequests;

    public TextTimer textTimer;

    void Awake() 
    {
        instance = this;
    }

    void Start()
    {
        URL = PlayerPrefs.GetString("WebCommunicator_URL", URL);
    }

    void Update()
    {
        // The timer grows even while polling is off, and it resets only when a request starts.
        cooldownTimer += Time.deltaTime;

        if(allowRequests)
        {
            if(cooldownTimer >= cooldownDuration && !requestInProgress)
            {
                cooldownTimer = 0;
                BeginWebRequest();
            }

            // While a request is pending, the first check is skipped and the timer keeps growing,
            // so after forceRetryTime another request starts anyway.
            if(cooldownTimer > forceRetryTime)
            {
                cooldownTimer = 0;
                BeginWebRequest();
            }
        }
    }

    public void BeginWebRequest()
    {
        requestInProgress = true;
        StartCoroutine(PerformWebRequest());
    }

    void OnGUI() 
    {
        if(FileWrangler.instance.shouldShowUI)
        {
            GUI.Label(new Rect(0, 0, Screen.width, 20), status);
            GUI.Label(new Rect(0, 20, Screen.width, Screen.height * 0.25f), formText);

            string oldURL = URL;
            URL = GUI.TextField(new Rect(Screen.width * 0.1f, Screen.height * 0.25f, Screen.width * 0.8f, 20), URL); 

            // Saved on every edit, so each keystroke writes to PlayerPrefs.
            if(oldURL != URL)
            {
                PlayerPrefs.SetString("WebCommunicator_URL", URL);
                PlayerPrefs.Save();
            }

            if(!allowRequests)
            {
                if(GUI.Button(new Rect(Screen.width * 0.1f, Screen.height * 0.25f + 30, 100, 20), "Connect"))
                {
                    // Connect starts a request at once instead of waiting for the next cooldown.
                    allowRequests = true;
                    BeginWebRequest();
                }
            }
            else
            {
                if(GUI.Button(new Rect(Screen.width * 0.1f, Screen.height * 0.25f + 30, 100, 20), "Disconnect"))
                {
                    allowRequests = false;
                    formText = "disconnected";
                }
            }
          
        }
    }

    IEnumerator PerformWebRequest()
    {
        status = "Begin PerformWebRequest";

        // WWWForm makes this a POST carrying game_id.
        WWWForm form = new WWWForm();
        form.AddField("game_id", gameId);

        WWW w = new WWW(URL, form);
        yield return w;
        if (w.error != null)
        {
            print(w.error);
            status = "Error connecting to server";
        }
        else
        {
            formText = w.text;

            ProcessFormText(formText);
        }
        w.Dispose();

        // Cleared on success and error alike, which lets Update start the next poll.
        requestInProgress = false;
    }

    /// <summary>
    /// The reply is split into blocks on "&lt;br&gt;", each optionally ending in "|USER:name".
    /// "RULE:abc|USER:viewer1&lt;br&gt;PROCESSVOTES" calls ActivateRule("abc", "viewer1") and then
    /// OnProcessAllVotes. Each prefix is checked on its own rather than as else-if, and an absent
    /// user is passed as "".
    /// </summary>
    public void ProcessFormText(string formText)
    {
        string[] blocks = formText.Split(new string[]{"<br>"}, System.StringSplitOptions.RemoveEmptyEntries);

        foreach(string block in blocks)
        {
            string[] contents = block.Trim().Split(new string[]{"|USER:"}, System.StringSplitOptions.None);

            string userId = "";
            if(contents.Length > 1)
            {
                userId = contents[1].Trim();
            }

            string sourceText = contents[0];

            if(sourceText.StartsWith("RULE:"))
            {
                WebControlUI.instance.ActivateRule(sourceText.Substring("RULE:".Length), userId);
            }

            if(sourceText.StartsWith("VOTE:"))
            {
                WebControlUI.instance.ActivateVote(sourceText.Substring("VOTE:".Length), userId);
            }
            
            if(sourceText.StartsWith("WRITE:"))
            {
                WebControlUI.instance.ActivateWrite(sourceText.Substring("WRITE:".Length), userId);
            }

            if(sourceText.StartsWith("REWINDSTART"))
            {
                WebControlUI.instance.ActivateBeginRewind(userId);
            }

            if(sourceText.StartsWith("REWINDSTOP"))
            {
                WebControlUI.instance.ActivateEndRewind(userId);
            }

            if(sourceText.StartsWith("RESET"))
            {
                WebControlUI.instance.ActivateResetGame(userId);
            }

            if(sourceText.StartsWith("KILL"))
            {
                WebControlUI.instance.ActivateKillSonic(userId);
            }

            if(sourceText.StartsWith("GAMESWAP:"))
            {
                string gameIndexString = sourceText.Substring("GAMESWAP:".Length);
                int gameIndex = 0;
                // Non-numeric indexes are ignored rather than treated as zero.
                bool success = int.TryParse(gameIndexString, out gameIndex);
                if(success)
                {
                    WebControlUI.instance.ActivateGameSwap(gameIndex, userId);
                }
            }

            if(sourceText.StartsWith("ISOLATEGAME:"))
            {
                string gameIndexString = sourceText.Substring("ISOLATEGAME:".Length);
                int gameIndex = 0;
                bool success = int.TryParse(gameIndexString, out gameIndex);
                if(success)
                {
                    WebControlUI.instance.ActivateGameIsolate(gameIndex, userId);
                }
            }

            // PROCESSVOTES, STARTTIMER and STOPTIMER ignore the user part.
            if(sourceText.StartsWith("PROCESSVOTES"))
            {
                VoteHandler.instance.OnProcessAllVotes();
            }
           
            if(sourceText.StartsWith("TOGGLERAMEDIT"))
            {
                WebControlUI.instance.ToggleRamEdit(userId);
            }

            if(sourceText.StartsWith("STARTTIMER"))
            {
                textTimer.StartTimer();
            }

            if(sourceText.StartsWith("STOPTIMER"))
            {
                textTimer.StopTimer();
            }
        }
    }
}
