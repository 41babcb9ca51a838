using System.Reflection;
using UnityEngine;

public class VersionText : MonoBehaviour
{
    public TextMesh text;

    // Start is called before the first frame update
    void Start()
    {
        text.text = "Version " + Versioning.GetVersionNumber();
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
        return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
