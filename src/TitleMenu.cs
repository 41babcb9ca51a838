/*
 * Shows the title, with the version from CommunicatorManager, and four buttons. Each button loads
 * a different scene by name, so those names must match scenes in the build.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TitleMenu : MonoBehaviour
{
  // Start is called before the first frame update
  void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

  /// <summary>
  /// Every rectangle is a fraction of the screen size, so the layout scales with the window.
  /// </summary>
  private void OnGUI() {
    GUI.Label(
      new Rect(
        Screen.width * 0.2f, Screen.height * 0.125f,
        Screen.width * 0.6f, Screen.height * 0.125f), "Magic Box VS Communicator, version " + CommunicatorManager.instance.versionId
    );

    if (GUI.Button(new Rect(Screen.width * 0.2f, Screen.height * 0.25f, Screen.width * 0.25f, Screen.height * 0.2f), "VS Play")) {
      SceneManager.LoadScene("PhotonLauncher");
    }

    if (GUI.Button(new Rect(Screen.width * 0.55f, Screen.height * 0.25f, Screen.width * 0.25f, Screen.height * 0.2f), "Twitch Integration")) {
      SceneManager.LoadScene("TwitchScene");
    }

    if (GUI.Button(new Rect(Screen.width * 0.2f, Screen.height * 0.55f, Screen.width * 0.25f, Screen.height * 0.2f), "USB Terminal")) {
      SceneManager.LoadScene("USBInterfaceScene");
    }

    if (GUI.Button(new Rect(Screen.width * 0.55f, Screen.height * 0.55f, Screen.width * 0.25f, Screen.height * 0.2f), "Web UI")) {
      SceneManager.LoadScene("WebInterfaceScene");
    }
  }
}
