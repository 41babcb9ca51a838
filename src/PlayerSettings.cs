/*
 * Keeps the player's name: Start loads it from PlayerPrefs and copies it to
 * PhotonNetwork.NickName. OnGUI draws the left-hand connection panel from Launcher's flags: a name
 * field while disconnected, status text, and the leave and connect buttons. The Connect button
 * only appears when FileWrangler reports a valid path and the name has at least three characters.
 * Otherwise the name field's backing turns red.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class PlayerSettings : MonoBehaviour
{
  public string playerName = "";
  public static PlayerSettings instance;

  public Color backingColour = new Color(0f, 0f, 0f, 0f);

  void Awake() {
    instance = this;
  }

  void Start() {
    // The stored name wins, and the serialized value is only the default when nothing is stored
    // yet.
    playerName = PlayerPrefs.GetString("playerName", playerName);
    PhotonNetwork.NickName = playerName;
  }

  // Update is called once per frame
  void Update()
  {
  }

  void OnGUI() {
    if (!Launcher.instance.isConnecting && !Launcher.instance.isConnected) {
      Launcher.DrawGUIQuad(new Rect(0, 0, Screen.width * 0.5f, 40), backingColour);
      GUI.Label(new Rect(0, 0, 100, 20f), "Username");

      string old_name = playerName;

      playerName = GUI.TextField(new Rect(100, 0, Screen.width * 0.5f - 100, 20f), playerName);

      // Each edit is saved at once and becomes the network nickname, so the name is already set
      // when Connect runs.
      if (playerName != old_name) {
        PlayerPrefs.SetString("playerName", playerName);
        PhotonNetwork.NickName = playerName;
      }
    }


    if (Launcher.instance.isConnecting) {
      GUI.Label(new Rect(0, 0, Screen.width * 0.5f, 20f), "Connecting...");
    }
    if (Launcher.instance.isConnected) {
      GUI.Label(new Rect(0, 0, Screen.width * 0.5f, 20f), "Connected as: " + PhotonNetwork.NickName);
    }

    if (Launcher.instance.isInRoom) {
      if (Launcher.instance.isLeavingRoom) {
        GUI.Label(new Rect(0, 20f, Screen.width * 0.5f, 20f), "Leaving match");
      } else {
        GUI.Label(new Rect(0, 20f, Screen.width * 0.5f, 20f), "You are in a match: " + PhotonNetwork.CurrentRoom.Name);

        if (GUI.Button(new Rect(0, 40, Screen.width * 0.5f, 20), "Leave match")) {
          Launcher.instance.LeaveRoom();
        }
      }
    }

    else if (Launcher.instance.isConnected) {
      if (Launcher.instance.isJoiningRoom) {
        GUI.Label(new Rect(0, 40, Screen.width * 0.5f, 20f), "Joining match");
      }
    }

    else {
      // The path check comes first, so a missing path hides the Connect button even when the name
      // is long enough.
      if (!FileWrangler.instance.hasValidMagicBoxPath) {
        GUI.Label(new Rect(0, 40, Screen.width * 0.5f, 20f), "You need a valid _magicbox path");
      }
      else if (playerName.Length >= 3) {
        if (GUI.Button(new Rect(0, 40, Screen.width * 0.5f, 20), "Connect")) {
          Launcher.instance.Connect();
        }
        backingColour = new Color(0f, 0f, 0f, 0f);
      } else {
        if (playerName.Length == 0) {
          GUI.Label(new Rect(0, 40, Screen.width * 0.5f, 20f), "Please type in a username");
        } else {
          GUI.Label(new Rect(0, 40, Screen.width * 0.5f, 20f), "You need a longer username");
        }
        backingColour = new Color(1f, 0f, 0f, 0.3f);
      }
    }
  }
}
