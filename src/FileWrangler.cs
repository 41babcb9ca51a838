/*
 * Relays events between a user-chosen "_magicbox" folder and the networked game. Each frame it
 * reads files from the "send" subfolder, turns each into a "filename_firstline" string, deletes
 * the file and hands the string to whichever of the local player, Launcher, TwitchWrangler and USB
 * connectors exist. WriteToEmulator and WriteToTwitchFolder write the other way, into "recv" and
 * ".twitch". OnGUI edits, saves and checks the folder path. Start tints the camera from a hash of
 * the version string.
 */
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using Mirror; 
using TwitchLib.Client.Models.Internal;

public class FileWrangler : MonoBehaviour
{

    /// <summary>
    /// Set by the first Awake; other scripts reach WriteToEmulator and WriteToTwitchFolder through
    /// it.
    /// </summary>
    public static FileWrangler instance;

    public string pathToMagicBox = "";
    public Color backingColour = new Color(0.0f, 0.0f, 0.0f, 0.3f);
    /// <summary>
    /// Set only inside OnGUI, so it stops updating while F8 has the UI hidden.
    /// </summary>
    public bool hasValidMagicBoxPath = false;

    public List<Color> backgroundColours = new List<Color>();

    public bool shouldShowUI = true;


    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
       
        // Restores the path OnGUI saved, keeping the inspector value when nothing is stored.
        pathToMagicBox = PlayerPrefs.GetString("pathToMagicBox", pathToMagicBox);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Worked: version "1.2" gives (1+5+0)² + (2+5+1)² = 36 + 64 = 100, and with three colours
        // 100 % 3 = 1 picks the second. Without a CommunicatorManager the sum stays 0 and the
        // first colour is used.
        int hashVal = 0;
        if (CommunicatorManager.instance != null)
        {
            string[] versionIdParts = CommunicatorManager.instance.versionId.Split(new string[] {"."},System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < versionIdParts.Length; i++)
            {
                int val = int.Parse(versionIdParts[i]);
                hashVal += (val + 5+i) * (val + 5+i);
            }
        }
            Camera.main.backgroundColor = backgroundColours[(hashVal % backgroundColours.Count)];
    }

    // Update is called once per frame
    void Update()
    {
        // Polling is gated on at least one consumer reference being present, because reading
        // deletes each file.
        if ((MagicPlayerHolder.localMagicPlayer != null || Launcher.instance  != null) || TwitchWrangler.instance != null || USBConnector.instances != null)
        {
            ReadFromEmulator();
        }

        if (Input.GetKeyDown(KeyCode.F8))
        {
            shouldShowUI = !shouldShowUI;
        }
    }

    string GetSendFolderPath()
    {
        return pathToMagicBox + "\\send";
    }

    string GetRecvFolderPath()
    {
        return pathToMagicBox + "\\recv";
    }

    string GetTwitchFolderPath()
    {
        return pathToMagicBox + "\\.twitch";
    }

    void ReadFromEmulator()
    {
        // Nothing happens until the root folder exists; the send and recv subfolders are then
        // created on demand.
        if (Directory.Exists(pathToMagicBox))
        {

            if (!Directory.Exists(GetSendFolderPath()))
            {
                Directory.CreateDirectory(GetSendFolderPath());
            }

            if (!Directory.Exists(GetRecvFolderPath()))
            {
                Directory.CreateDirectory(GetRecvFolderPath());
            }

            DirectoryInfo dir = new DirectoryInfo(GetSendFolderPath());
            FileInfo[] fileInfo = dir.GetFiles();
            foreach (FileInfo info in fileInfo)
            {
                string filePath = info.FullName;

                string firstLine;
                using (StreamReader reader = new StreamReader(filePath))
                {
                    firstLine = reader.ReadLine();
                }
                // A file with no line yet is still being written: it is read on a later frame.
                if (firstLine == null)
                {
                    continue;
                }
                // Example: a file "12.amb" whose first line is "hit" becomes "12.amb_hit", which
                // MultiplayerWrangler.ProcessEvent later splits back on "_" and ".".
                string meta = info.Name+"_"+ firstLine.Replace("\n", "").Replace("\r", "");

                // Deleting before dispatch means each file is forwarded at most once, however many
                // consumers receive it.
                info.Delete();
                if (MagicPlayerHolder.localMagicPlayer != null)
                {
                    // A Mirror command: it runs on the server and appends to the synced
                    // firedEvents list that other clients read.
                    MagicPlayerHolder.localMagicPlayer.CmdFireMessage(meta);
                }

                if (Launcher.instance != null)
                {
                    Launcher.instance.UpdatePlayerWithEvent(meta);
                }

                if (TwitchWrangler.instance != null)
                {
                    TwitchWrangler.instance.ReceiveEvent(meta);
                }

                if (USBConnector.instances != null)
                {
                    foreach (USBConnector instance in USBConnector.instances)
                    {
                        if (instance.portCanReceivePings)
                        {
                            instance.ReceiveEvent(meta);
                        }
                    }
                }

            }


        }
    }

    /// <summary>
    /// Writes one ASCII file per event, named eventId plus ".amb" and holding eventType plus "!",
    /// replacing any earlier file of that name. Example: ("12", "hit") writes recv/12.amb
    /// containing "hit!".
    /// </summary>
    public void WriteToEmulator(string eventId, string eventType)
    {
        if (Directory.Exists(pathToMagicBox))
        {
            if (!Directory.Exists(GetRecvFolderPath()))
            {
                Directory.CreateDirectory(GetRecvFolderPath());
            }

            string path = GetRecvFolderPath() + "/" + eventId + ".amb";
            Debug.Log("WriteToEmulator: " + path+", "+ eventType);

            StreamWriter writer = new StreamWriter(path, false, System.Text.Encoding.ASCII);
            writer.WriteLine(eventType + "!"); 
            writer.Close();


        }
    }

    /// <summary>
    /// Without append, the file is replaced by messageText and a newline. With append, a missing
    /// file is first created empty, the old text is read, and a newline is added if the text lacks
    /// one. The whole file is then rewritten with the message after the old text.
    /// </summary>
    public void WriteToTwitchFolder(string filePrefix, string messageText, bool append = false)
    {
        if (Directory.Exists(pathToMagicBox))
        {
            if (!Directory.Exists(GetTwitchFolderPath()))
            {
                Directory.CreateDirectory(GetTwitchFolderPath());
            }

            string path = GetTwitchFolderPath() + "/" + filePrefix + ".txt";
            Debug.Log("WriteToEmulator: " + path + ", " + messageText);
            string contents = "";
            if (append)
            {
                if (!File.Exists(path))
                {
                    StreamWriter _writer = new StreamWriter(path, false, System.Text.Encoding.UTF8);
                    _writer.Write(contents); 
                    _writer.Close();
                }                
                StreamReader reader = new StreamReader(path, System.Text.Encoding.UTF8);
                contents = reader.ReadToEnd();
                if (contents.Length > 0 && !contents.EndsWith("\n"))
                {
                    contents += "\n";
                }
                reader.Close();
            }

            StreamWriter writer = new StreamWriter(path, false, System.Text.Encoding.UTF8);
            writer.WriteLine(contents+messageText);
            writer.Close();

        }
    }

    void OnGUI()
    {
        if (!shouldShowUI)
        {
            return;
        }
        if (Launcher.instance != null)
        {
            Launcher.DrawGUIQuad(new Rect(0.0f, Screen.height * 0.9f - 20, Screen.width, Screen.height * 0.2f + 20), backingColour);
        }

        GUI.Label(new Rect(Screen.width * 0.1f, Screen.height * 0.9f - 20, Screen.width * 0.8f, 20), "Enter the path to your _magicbox folder below");
        // Comparing before and after the text field saves to PlayerPrefs only on frames where the
        // path was edited.
        string oldPath = pathToMagicBox;
        pathToMagicBox = GUI.TextField(new Rect(Screen.width * 0.1f, Screen.height * 0.9f, Screen.width * 0.8f, 20), pathToMagicBox);
        if (oldPath != pathToMagicBox)
        {
            //we changed
            PlayerPrefs.SetString("pathToMagicBox", pathToMagicBox);
            PlayerPrefs.Save();
        }

        // The path must exist and end in "_magicbox"; either failure turns the backing red and
        // clears hasValidMagicBoxPath.
        if (!Directory.Exists(pathToMagicBox))
        {
            GUI.Label(new Rect(Screen.width * 0.1f, Screen.height * 0.9f + 20, Screen.width * 0.8f, 20), "Cannot find directory at this path");
            backingColour = new Color(1.0f, 0.0f, 0.0f, 0.3f);
            hasValidMagicBoxPath = false;
        }
        else if (!pathToMagicBox.EndsWith("_magicbox"))
        {
            GUI.Label(new Rect(Screen.width * 0.1f, Screen.height * 0.9f + 20, Screen.width * 0.8f, 20), "The path needs to end with \"_magicbox\"");
            backingColour = new Color(1.0f, 0.0f, 0.0f, 0.3f);
            hasValidMagicBoxPath = false;
        }
        else
        {
            GUI.Label(new Rect(Screen.width * 0.1f, Screen.height * 0.9f + 20, Screen.width * 0.8f, 20), "This path looks reasonable");
            backingColour = new Color(0.0f, 0.0f, 0.0f, 0.3f);
            hasValidMagicBoxPath = true;
        }

        if (Launcher.instance != null)
        {
            GUI.Label(new Rect(Screen.width - 250, Screen.height - 20, 250, 20), "Magic Box VS Communicator v" + Launcher.instance.gameVersion);
        }
    }
}
