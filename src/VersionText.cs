using System.Reflection;
using UnityEngine;

public class VersionText : MonoBehaviour
{
    public TextMesh text;

    // Start is called before the first frame update
    void Start()
    {
        string versionString = "Version " + Versioning.GetVersionNumber();
        text.text = versionString;
    }

    // Update is called once per frame
    void Update()
    {

    }
}

public class Versioning
{
    public static string GetVersionNumber()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        string runTimeVersion = assembly.GetName().Version.ToString();
        return runTimeVersion;
    }
}
