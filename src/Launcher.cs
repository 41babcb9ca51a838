/*
 * Runs the online versus session over Photon PUN: it connects with the project settings, joins the
 * lobby, keeps a list of open rooms, and creates or joins rooms where the host must approve the
 * other player. When the room is full and every player's "approved" property is "true", game
 * events travel as player custom properties under random "ringEvent_" keys. Other clients pick
 * these up in OnPlayerPropertiesUpdate and hand them to FileWrangler. Request methods set flags
 * such as isConnecting, isInRoom and isJoiningRoom, PUN callbacks clear them, and OnGUI reads them
 * to choose which screen to draw.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon;
using Photon.Pun;
using Photon.Realtime;

using System.Net.NetworkInformation;

using ExitGames.Client.Photon;

using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Awake stores the active component in the static instance field, and PlayerSettings and
/// DrawGUIQuad reach it through that field.
/// </summary>
public class Launcher : MonoBehaviourPunCallbacks {
  /// <summary>
  /// Connect passes this value to PhotonNetwork.GameVersion, which PUN uses to keep clients with
  /// different versions apart. Awake replaces it with CommunicatorManager's versionId when that
  /// manager exists.
  /// </summary>
  public string gameVersion = "0.12.0";

  [SerializeField]
  private byte maxPlayersPerRoom = 4;

  /// <summary>
  /// Display strings in the form "(key) value". Update trims each list to its newest 30 entries,
  /// and ClearEventLogs empties both when leaving a room or when another player leaves.
  /// </summary>
  public List<string> sentEvents = new List<string>();
  public List<string> receivedEvents = new List<string>();

  /// <summary>
  /// Zero-based page of the lobby list. The "&lt;&lt;" and "&gt;&gt;" buttons in OnGUI step it
  /// between 0 and maxPages - 1.
  /// </summary>
  public int pageListIndex = 0;
  /// <summary>
  /// Holds every room reported and not yet removed, including full ones. orderedRoomNames keeps
  /// only rooms that are not full, in the order they first appeared, and the lobby list pages
  /// through that list.
  /// </summary>
  public Dictionary<string, RoomInfo> cachedRoomList = new Dictionary<string, RoomInfo>();
  public List<string> orderedRoomNames = new List<string>();

  /// <summary>
  /// Set to true at once by ApprovePlayer on the local player, and otherwise set from the local
  /// player's own "approved" property updates. A non-host client waits on this flag before it sees
  /// the match view.
  /// </summary>
  public bool localPlayerApproved = false;

  public static Launcher instance;

  public bool isConnecting = false;
  public bool isConnected = false;

  public bool isInRoom = false;
  public bool isLeavingRoom = false;
  public bool isJoiningRoom = false;

  public List<string> logMessages = new List<string>();
  public bool showLogs = true;

  /// <summary>
  /// Range for the random key suffix in UpdatePlayerWithEvent. The integer Random.Range excludes
  /// the maximum, so the defaults give ids 0 to 99999.
  /// </summary>
  public int ringEventIdMin = 0;
  public int ringEventIdMax = 100000;

  public string lastConnectionError = "";
  public string systemNetworkId = "";

  /// <summary>
  /// Update adds frame time to idleSeconds while connected. For example, with 10 minutes and a
  /// threshold of 0.75, the warning appears after 450 idle seconds and the disconnect happens after
  /// 600. The override sets the fraction to zero, so the countdown shows whenever any idle time has
  /// built up.
  /// </summary>
  public float maxIdleMinutes = 10f;
  public float idleSeconds = 0f;
  public float disconnectWarningThreshold = 0.75f;
  public bool overrideDisconnectWarningThreshold = false;

  /// <summary>
  /// A 1x1 texture that DrawGUIQuad recolours for each box it draws.
  /// </summary>
  public Texture2D backingTexture;

  void Awake() {
    instance = this;
    // With this on, clients in a room load whatever scene the master client loads.
    PhotonNetwork.AutomaticallySyncScene = true;

    if (CommunicatorManager.instance != null) {
      gameVersion = CommunicatorManager.instance.versionId;
    }

    List<string> networkInterfaces = GetNetworkInterfaces();
    // Adapter entries are joined with "_", for example "Ethernet:0A-1B_WiFi:2C-3D".
    systemNetworkId = string.Join("_", networkInterfaces.ToArray());
    backingTexture = new Texture2D(1, 1);
  }

  /// <summary>
  /// Builds a "Type:MAC" string for each adapter whose type name is "Ethernet" or starts with
  /// "WiFi" or "Wireless". Any other adapter type is skipped.
  /// </summary>
  List<string> GetNetworkInterfaces() {
    NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

    List<string> allInterfaces = new List<string>();

    foreach (NetworkInterface adapter in adapters) {
      PhysicalAddress address = adapter.GetPhysicalAddress();
      byte[] bytes = address.GetAddressBytes();
      string mac = "";
      // Bytes become two-digit upper-case hex with a hyphen between them but none after the last,
      // so {0x0A, 0xFF} gives "0A-FF" and an empty address gives "".
      for (int i = 0; i < bytes.Length; i++) {
        mac = mac + string.Format("{0}", bytes[i].ToString("X2"));
        if (i != bytes.Length - 1) {
          mac = mac + "-";
        }
      }

      string typeName = adapter.NetworkInterfaceType.ToString();
      if (typeName == "Ethernet" || typeName.StartsWith("WiFi") || typeName.StartsWith("Wireless")) { 
        allInterfaces.Add(typeName + ":" + mac);
      }
    }

    return allInterfaces;
  }
  // Start is called before the first frame update
  void Start() {
  }

  /// <summary>
  /// Does nothing while PUN is already connected. Otherwise it marks the client as connecting, and
  /// OnConnectedToMaster or OnDisconnected later clears isConnecting. The old error is cleared
  /// first so it no longer shows during the new attempt.
  /// </summary>
  public void Connect() {
    lastConnectionError = "";

    if (PhotonNetwork.IsConnected) {
    } else {
      isConnecting = true;
      isConnected = false;

      // Connect to photon service using the settings conifgured in the  photon serever settings asset
      PhotonNetwork.ConnectUsingSettings();

      // Set gameversion
      PhotonNetwork.GameVersion = this.gameVersion;
    }
  }

  // Update is called once per frame
  void Update() {
    // Removes from the front, where the oldest entries sit, because Add appends at the end.
    while (this.sentEvents.Count > 30) {
      this.sentEvents.RemoveAt(0);
    }

    while (this.receivedEvents.Count > 30) {
      this.receivedEvents.RemoveAt(0);
    }

    // If space pressed, send a test event
    if (Input.GetKeyDown(KeyCode.Space)) {
      // The test event goes through the normal send path, so it only leaves when
      // UpdatePlayerWithEvent's room and connection checks pass.
      UpdatePlayerWithEvent("PHOTON-TEST-" + Random.Range(1000, 9999).ToString());
    }

    if (isConnected) {
      idleSeconds = idleSeconds + Time.deltaTime;
      // The timer is reset before disconnecting so the countdown warning in OnGUI goes away.
      // OnDisconnected's switch only rewrites lastConnectionError for four listed causes, so this
      // message remains otherwise.
      if (idleSeconds > (maxIdleMinutes * 60)) {
        ResetIdleTimer();
        PhotonNetwork.Disconnect();
        lastConnectionError = "Disconnected because left idle for too long";
      }
    }
  }

  // Resets the last time the user performed any action
  public void ResetIdleTimer() {
    idleSeconds = 0f;
  }

  public override void OnConnectedToMaster() {
    AddLogMessage("PUN Basics Tutorial/Launcher: OnConnectedToMaster() was called by PUN");

    isConnecting = false;
    isConnected = true;

    // Joining the default lobby is what makes PUN deliver OnRoomListUpdate, which fills the room
    // list.
    PhotonNetwork.JoinLobby(null);

    // We don't need to join a specific room let's just wait
    // for callback OnRoomListUpdate called by PUN
  }

  /// <summary>
  /// Applies PUN's room changes to both collections. For example, a room "A" with 1 of 4 players is
  /// cached and listed. A later update showing 4 of 4 keeps it cached but drops it from the list,
  /// and a RemovedFromList update drops it from both. A room that is still not full keeps its place
  /// in the list.
  /// </summary>
  private void UpdateCachedRoomList(List<RoomInfo> roomList) {
    // RoomInfo is something we can get from the server
    for (int i = 0; i < roomList.Count; i++) {
      RoomInfo info = roomList[i];
      AddLogMessage("Dealing with updated room: " + info.Name);

      // If the updated room was removed from the list, remove from our cached list
      if (info.RemovedFromList) {
        // remove cached info about a room if we get a false /removed from list/ update.
        cachedRoomList.Remove(info.Name);
        if (orderedRoomNames.Contains(info.Name)) {
          AddLogMessage("Removing unused room " + info.Name);
          orderedRoomNames.Remove(info.Name);
        }
      }
      else {
        // Update our cached room with our revised one
        cachedRoomList[info.Name] = info;

        if (info.PlayerCount < info.MaxPlayers && !orderedRoomNames.Contains(info.Name)) {
          AddLogMessage("Adding not-yet-full room " + info.Name);
          orderedRoomNames.Add(info.Name);
        }
        else if (info.PlayerCount >= info.MaxPlayers && orderedRoomNames.Contains(info.Name)) {
          AddLogMessage("Removing full room " + info.Name);
          orderedRoomNames.Remove(info.Name);
        }
      }
    }
  }

  public override void OnRoomListUpdate(List<RoomInfo> roomList) {
    AddLogMessage("OnRoomListUpdate: " + roomList.Count.ToString());
    UpdateCachedRoomList(roomList);
  }

  /// <summary>
  /// Clears every connection and room flag whatever the cause, so OnGUI and PlayerSettings fall
  /// back to the connect screen. Causes outside the four cases leave lastConnectionError as it was.
  /// </summary>
  public override void OnDisconnected(DisconnectCause cause) {
    Debug.LogWarningFormat(
      "!!! PUN Basics Tutorial/Launcher: OnDisconnected() was called by PUN with reason {0}",
      cause
    );

    isConnecting = false;
    isConnected = false;

    isInRoom = false;
    isLeavingRoom = false;
    isJoiningRoom = false;

    switch (cause) {
      case DisconnectCause.MaxCcuReached:
        lastConnectionError = "Connection failed: Too many other players on the cloud service";
        break;

      case DisconnectCause.DisconnectByOperationLimit:
        lastConnectionError = "Connection failed: client reached operation limit";
        break;

      case DisconnectCause.ClientTimeout:
        lastConnectionError = "Connection failed: client has timed out";
        break;

      case DisconnectCause.ServerTimeout:
        lastConnectionError = "Connection failed: server has timed out";
        break;
    }
  }

  public override void OnJoinRandomFailed(short returnCode, string message) {
    AddLogMessage("PUN Basics Tutorial/Launcher:OnJoinRandomFailed() was called by PUN. No random room available.");
    // Clearing isJoiningRoom lets the lobby list draw again, because OnGUI requires it to be
    // false.
    isJoiningRoom = false;
  }

  public override void OnJoinRoomFailed(short returnCode, string message) {
    isJoiningRoom = false;
  }

  /// <summary>
  /// Clears isInRoom, sets isJoiningRoom, then asks PUN for a random room. OnJoinedRoom or
  /// OnJoinRandomFailed settles the flags afterwards.
  /// </summary>
  public void JoinRandomRoom() {
    isInRoom = false;
    isJoiningRoom = true;
    ResetIdleTimer();
    PhotonNetwork.JoinRandomRoom();
  }

  public override void OnJoinedRoom() {
    AddLogMessage("PUN Basics Tutorial/Launcher: OnJoinedRoom() called by PUN. Now this client is in a room.");

    isInRoom = true;
    isJoiningRoom = false;
  }

  public override void OnLeftRoom() {
    AddLogMessage("LEFT ROOM!");

    isLeavingRoom = false;
    isInRoom = false;

    // Starts the next match with empty event lists.
    ClearEventLogs();
  }

  /// <summary>
  /// Sets the local "approved" property to "false" before leaving, so the player will need approval
  /// again in the next room.
  /// </summary>
  public void LeaveRoom() {
    ResetIdleTimer();
    isLeavingRoom = true;
    UnapprovePlayer(PhotonNetwork.LocalPlayer);
    PhotonNetwork.LeaveRoom(true);
  }

  public override void OnPlayerEnteredRoom(Player newPlayer) {
    AddLogMessage("Player entered the room: " + newPlayer.NickName);
  }

  public override void OnPlayerLeftRoom(Player otherPlayer) {
    AddLogMessage("Player left room: " + otherPlayer.NickName);
    // Marks the departed player as unapproved and clears the logs, so the next opponent starts
    // with empty event lists.
    UnapprovePlayer(otherPlayer);
    ClearEventLogs();
  }

  public void ClearEventLogs() {
    sentEvents.Clear();
    receivedEvents.Clear();
  }

  /// <summary>
  /// For other players, only keys starting with "ringEvent_" are handled, and only while
  /// AllPlayersApproved holds. For the local player, only the "approved" key is read, to update
  /// localPlayerApproved. Any property change resets the idle timer.
  /// </summary>
  public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) {
    base.OnPlayerPropertiesUpdate(targetPlayer, changedProps);

    // Ignore self
    if (targetPlayer != PhotonNetwork.LocalPlayer) {
      // Check for any ring events
      foreach(string key in changedProps.Keys) {
        if (!key.StartsWith("ringEvent_") || !AllPlayersApproved()) {
          continue;
        }
        string value = (string) changedProps[key];

        AddLogMessage("Proccess event " + value + " from player " + targetPlayer.NickName);

        // The value is {eventName}_{randomVal}
        string[] value_parts = value.Split(new string[] { "_" }, System.StringSplitOptions.None);
        // For example, "abc.def_7" splits into "abc.def" and "7", and the emulator receives "abc"
        // and "7". A value with no "_", such as "PHOTON-TEST-1234", is not written but still
        // appears in receivedEvents.
        if (value_parts.Length > 1) {
          string[] event_name_parts = value_parts[0].Split(new string[] { "." }, System.StringSplitOptions.None);
          FileWrangler.instance.WriteToEmulator(event_name_parts[0], value_parts[1]);
        }

        receivedEvents.Add("(" + key + ") " + value);
      }
    } else {
      // We're overwriting ourself... check if we're approved

      if (changedProps.ContainsKey("approved")) {
        localPlayerApproved = ((string) changedProps["approved"]) == "true" ? true : false;
      }
    }

    ResetIdleTimer();
  }

  // We should only try sending events if the room is full
  public bool RoomIsFull() {
    if (PhotonNetwork.CurrentRoom != null) {
      if (PhotonNetwork.CurrentRoom.PlayerCount >= PhotonNetwork.CurrentRoom.MaxPlayers) {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Sending checks only room and connection state. Approval is checked on the receiving side in
  /// OnPlayerPropertiesUpdate. Each send adds another "ringEvent_" key to the local player's
  /// properties.
  /// </summary>
  public void UpdatePlayerWithEvent(string eventName) {
    if (
      RoomIsFull()
      && PhotonNetwork.LocalPlayer != null
      && isConnected
      && isInRoom
    ) {
      // Send with a random event ID so it's always
      // new data send to the client
      int innerId = Random.Range(ringEventIdMin, ringEventIdMax);
      string keyName = "ringEvent_" + innerId.ToString();
      Hashtable table = new Hashtable();
      table.Add(keyName, eventName);

      PhotonNetwork.LocalPlayer.SetCustomProperties(table, null, null);

      sentEvents.Add("(" + keyName + ") " + eventName);
      ResetIdleTimer();
    }
  }

  private void JoinRoomByName(string name) {
    ResetIdleTimer();
    isJoiningRoom = true;
    PhotonNetwork.JoinRoom(name);
  }

  /// <summary>
  /// The third argument is null, so the room goes into the default lobby. PUN then calls
  /// OnCreatedRoom, or OnCreateRoomFailed if the create fails.
  /// </summary>
  private void CreateRoomWithName(string name) {
    ResetIdleTimer();
    isJoiningRoom = true;
    PhotonNetwork.CreateRoom(
      name,
      new RoomOptions { MaxPlayers = maxPlayersPerRoom },
      null
    );
  }

  public override void OnCreatedRoom() {
    base.OnCreatedRoom();
    AddLogMessage("Created room - approving self");
    // The creator is the host, and no other player can approve the host, so it approves itself.
    ApprovePlayer(PhotonNetwork.LocalPlayer);
  }

  public override void OnCreateRoomFailed(short returnCode, string message) {
    base.OnCreateRoomFailed(returnCode, message);
    AddLogMessage("Create room error " + returnCode.ToString() + ": " + message);
    isJoiningRoom = false;
  }

  /// <summary>
  /// A player fails if the "approved" key is missing or holds anything other than "true". An empty
  /// player list yields true.
  /// </summary>
  public bool AllPlayersApproved() {
    foreach(Player player in PhotonNetwork.PlayerList) {
      if (!player.CustomProperties.ContainsKey("approved")) {
        return false;
      }

      if (((string) player.CustomProperties["approved"]) != "true") {
        return false;
      }
    }

    return true;
  }

  public void ApprovePlayer(Player player) {
    ResetIdleTimer();

    // The local flag is set at once instead of waiting for the property callback to report it.
    if (player == PhotonNetwork.LocalPlayer) {
      localPlayerApproved = true;
    }
    Hashtable table = new Hashtable();
    table.Add("approved", "true");
    player.SetCustomProperties(table, null, null);
  }

  public void UnapprovePlayer(Player player) {
    ResetIdleTimer();

    Hashtable table = new Hashtable();
    table.Add("approved", "false");
    player.SetCustomProperties(table, null, null);
  }

  /// <summary>
  /// Draws the host's waiting, approval and match views, or the guest's waiting and match views. It
  /// also draws the lobby list, the idle warning or last error, and the log panel, every GUI pass.
  /// </summary>
  void OnGUI() {
    if (isInRoom) {
      if (PhotonNetwork.LocalPlayer.IsMasterClient) {
        // There's two phases of GUI for the host:
        // 1) Waiting
        // 2) Seeing if the client is allowed
        if (!this.RoomIsFull()) {
          GUI.Label(new Rect(Screen.width * 0.5f, 0f, Screen.width * 0.5f, 20f), "Awaiting an opponent");
        } else {
          if (AllPlayersApproved()) {
            RenderNetworkInputsInGUI();
          }
          else {

            // Manual iterations so we don't have to deal with the C# iteration bug where you can't
            // modify an enumerable while iterating
            List<Player> playersToReject = new List<Player>();
            List<Player> playersToAccept = new List<Player>();
            int i = 0;

            foreach(Player player in PhotonNetwork.PlayerListOthers) {
              DrawGUIQuad(new Rect(Screen.width * 0.5f, i * 20, Screen.width * 0.5f, 19), new Color(0f, 0f, 0f, 0.3f));
              GUI.Label(new Rect(Screen.width * 0.5f, i * 20, Screen.width * 0.5f - 200, 20f), player.NickName + " wants to join you");


              if (GUI.Button(new Rect(Screen.width - 200, i * 20, 100, 20), "Allow")) {
                // We have to approve outside of the foreach since
                // approving mutates the collection
                playersToAccept.Add(player);
              }

              if (GUI.Button(new Rect(Screen.width - 100, i * 20, 100, 20), "Deny")) {
                // We have to reject outside of the foreach since
                // rejecting mutates the collection
                playersToReject.Add(player);
              }

              i++;
            }

            foreach(Player player in playersToAccept) {
              ApprovePlayer(player);
            }

            foreach(Player player in playersToReject) {
              // Asks the server to disconnect the denied player, which only the master client may
              // do.
              PhotonNetwork.CloseConnection(player);
            }
          }
        }
      } else {
        // We're waiting for confirmation since the host disabled us... or may retrigger the loading screen.
        if (!localPlayerApproved) {
          GUI.Label(new Rect(Screen.width * 0.5f, 0f, Screen.width * 0.5f, 20f), "Awaiting approval from host player");
        } else {
          RenderNetworkInputsInGUI();
        }
      }
    }

    // The lobby list only shows while connected, outside a room and not already joining one.
    if (isConnected && !isInRoom && !isJoiningRoom) {
      int rowIndex = 0;
      // For example, an 800-pixel-high screen gives floor(560 / 20) = 28 rows. With 60 open rooms,
      // maxPages is ceil(60 / 28) = 3, and page 1 shows indices 28 to 55.
      int rowsPerPage = Mathf.FloorToInt(
        Screen.height * 0.7f / 20f
      );

      int startIndex = rowsPerPage * pageListIndex;

      int maxPages = Mathf.CeilToInt((float) orderedRoomNames.Count / rowsPerPage);

      for (int i = startIndex; i < orderedRoomNames.Count && i < startIndex + rowsPerPage; i++) {
        string name = orderedRoomNames[i];
        // rowIndex only advances for rows that are drawn, so a skipped name leaves no gap.
        if (!cachedRoomList.ContainsKey(name)) {
          continue;
        }

        RoomInfo info = cachedRoomList[name];
        if (info == null) {
          continue;
        }

        DrawGUIQuad(new Rect(Screen.width * 0.5f, rowIndex * 20, Screen.width * 0.5f, 19), new Color(0f, 0f, 0f, 0.3f));
        GUI.Label(new Rect(Screen.width * 0.5f, rowIndex * 20, Screen.width * 0.5f - 100, 20f), name);

        if (GUI.Button(new Rect(Screen.width - 100, rowIndex * 20, 100, 20), "Join")) {
          JoinRoomByName(name);
          // Joining sets isJoiningRoom, so the remaining rows are not drawn in this pass.
          break;
        }

        rowIndex++;
      }

      if (pageListIndex > 0) {
        if (GUI.Button(new Rect(Screen.width * 0.5f, Screen.height * 0.7f, Screen.width * 0.25f, 20), "<<")) {
          pageListIndex--;
        }
      }

      if (pageListIndex < maxPages - 1) {
        if (GUI.Button(new Rect(Screen.width * 0.75f, Screen.height * 0.7f, Screen.width * 0.25f, 20), ">>")) {
          pageListIndex++;
        }
      }

      if (GUI.Button(new Rect(Screen.width * 0.5f, Screen.height * 0.7f + 40, Screen.width * 0.5f, 20), "Create match")) {
        // Room names take the form "Player (4821937)": the player's name plus a seven-digit random
        // number.
        CreateRoomWithName(PlayerSettings.instance.playerName + " (" + Random.Range(1000000, 9999999).ToString() + ")");
      }
    }

    // Despite its name, this value is a fraction of maxIdleMinutes, not a number of minutes.
    float monitoredIdleMinutes = overrideDisconnectWarningThreshold ? 0f : disconnectWarningThreshold;
    if (idleSeconds > (maxIdleMinutes * monitoredIdleMinutes * 60)) {
      float timeToDisconnect = ((maxIdleMinutes * 60) - idleSeconds);
      string timeToDisconnectStr = Mathf.CeilToInt(timeToDisconnect).ToString();
      string timeoutMessage = "No activity detected.\nDisconnecting in " + timeToDisconnectStr + " seconds";

      // Draw flashing red background
      if (timeToDisconnect % 2f > 1f) {
        DrawGUIQuad(new Rect(0, 60, Screen.width * 0.5f, 40), new Color(1f, 0f, 0f, 0.3f));
      }

      GUI.Label(new Rect(0, 60, Screen.width * 0.5f, 40f), timeoutMessage);

    } else {
      // Only show connection when warning isn't active
      GUI.Label(new Rect(0, 60, Screen.width * 0.5f, 40f), lastConnectionError);
    }

    string row = "";
    // Each message is put in front of the earlier ones, so the newest appears at the top.
    for (int i = 0; i < logMessages.Count; i++) {
      row = logMessages[i] + "\n" + row;
    }
    GUI.Label(new Rect(0, 100, Screen.width * 0.5f, Screen.height * 0.9f - 120), row);
  }

  /// <summary>
  /// Shows the first other player's name as the opponent, the sent events, and, when showLogs is
  /// set, the received events, each listed newest first.
  /// </summary>
  void RenderNetworkInputsInGUI() {
    string playerName = "???";

    // Assume we're only facing 1 enemy at a time (for now)
    if (PhotonNetwork.PlayerListOthers.Length > 0) {
      playerName = PhotonNetwork.PlayerListOthers[0].NickName;
    }
    GUI.Label(new Rect(Screen.width * 0.5f, 0, Screen.width * 0.5f, 20f), "Playing against " + playerName);

    string sentEventsContent = "";

    for (int i = 0; i < this.sentEvents.Count; i++) {
      sentEventsContent = sentEvents[i] + "\n" + sentEventsContent;
    }
    sentEventsContent = "You (" + PhotonNetwork.LocalPlayer.NickName + ") sent:\n\n" + sentEventsContent;

    GUI.Label(new Rect(Screen.width * 0.5f, 40, Screen.width * 0.25f, Screen.height * 0.8f - 40), sentEventsContent);


    if (showLogs) {
      string receivedEventsContent = "";
      for (int i = 0; i < this.receivedEvents.Count; i++) {
        receivedEventsContent = receivedEvents[i] + "\n" + receivedEventsContent;
      }
      receivedEventsContent = playerName + " sent:\n\n" + receivedEventsContent;

      GUI.Label(new Rect(Screen.width * 0.75f, 40, Screen.width * 0.25f, Screen.height * 0.8f - 40), receivedEventsContent);
    }
  }

  /// <summary>
  /// Writes the colour into the single pixel, uploads it with Apply, and makes it the background of
  /// the shared box style. GUI.Box then fills the rectangle with that colour, and later boxes using
  /// the skin also get it.
  /// </summary>
  public static void DrawGUIQuad(Rect position, Color color) {
    if (instance != null) {
      instance.backingTexture.SetPixel(0, 0, color);
      instance.backingTexture.Apply();
    }

    GUI.skin.box.normal.background = instance.backingTexture;
    GUI.Box(position, GUIContent.none);
  }

  public void AddLogMessage(string text) {
    Debug.Log(text);
    // Each message is prefixed with whole seconds since startup, so Time.time 12.7 gives "12:
    // text". Only the newest 30 messages are kept.
    logMessages.Add(((int) Time.time).ToString() + ": " + text);

    if (logMessages.Count > 30) {
      logMessages.RemoveAt(0);
    }
  }
}
