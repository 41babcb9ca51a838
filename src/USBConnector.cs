/*
 * Reads commands from a serial device and turns them into emulator writes. OnGUI lists
 * SerialPort.GetPortNames as buttons, and ConnectPort creates the chosen port. Update then retries
 * AttemptOpenActivePort every reattemptConnectDelay seconds until the port is open, and after that
 * calls CheckPortInput each frame, which splits the text into commands for ParseInput. Several
 * connectors can run at once: each registers in the static instances list, which places its GUI
 * rows, and all share the static inputLog shown in statusTextMesh.
 */
using System.IO.Ports;
using System.Collections.Generic;
using UnityEngine;

public class USBConnector : MonoBehaviour
{
    public SerialPort activePort;
    public List<string> availablePorts = new List<string>();
    public bool connected = false;
    public int baud = 152000;
    public float reattemptConnectTime = 0;
    public float reattemptConnectDelay = 1;

    /// <summary>
    /// Keeps the unterminated end of earlier reads, so a command split across two reads is parsed
    /// once it is complete.
    /// </summary>
    public string trailingInput = "";

    public List<USBCommandToMagicCommand> commands = new List<USBCommandToMagicCommand>();

    /// <summary>
    /// When true, ParseInput matches each command's UP/DOWN-swapped form instead of usbCommand.
    /// </summary>
    public bool invertInputs = true;
    private int logCounter = 0;

    public static List<USBConnector> instances = new List<USBConnector>();
    public int instanceIndex = 0;

    public static int menuRowHeight = 50;

    public static List<string> inputLog = new List<string>();
    public TextMesh statusTextMesh;
    public float refreshPortCheckTime = 0;
    public float refreshPortCheckDuration = 3;

    public bool portCanReceivePings = false;

    /// <summary>
    /// A connector registers only once, so instanceIndex is its registration position; a second
    /// connector gets 1 and draws one double row lower.
    /// </summary>
    void Awake()
    {
        if (!instances.Contains(this))
        {
            instances.Add(this);
            instanceIndex = instances.IndexOf(this);
        }
    }

    void Start()
    {
        RefreshPortNames();
    }

    void Update()
    {
        if(activePort != null)
        {
            if(!connected)
            {
                reattemptConnectTime += Time.deltaTime;
                if(reattemptConnectTime >= reattemptConnectDelay)
                {
                    reattemptConnectTime = 0;
                    AttemptOpenActivePort();
                }
            }
            else
            {
                CheckPortInput();
                
                if(portCanReceivePings)
                {
                }
            }
        }
        else
        {

        }
    }
    public void CheckPortInput()
    {
        string incoming = "";
        try
        {
            // A failed read counts as a lost device. The port is closed, ignoring errors, then set
            // to null and the port list emptied, so polling stops and OnGUI offers only Check
            // ports.
            incoming = activePort.ReadExisting();
        }
        catch
        {
            LogInput("Lost connection!!");
            if(activePort != null)
            {
                try
                {
                    activePort.Close();
                }
                catch
                {
                }
            }
            activePort = null;
            connected = false;
            availablePorts.Clear();
            incoming = "";
        }
        if(incoming.Length > 0)
        {
            Debug.Log("Port input: " + incoming);

            // Commands end with "/" or "<end>". For example, trailingInput "" plus "UP1/DOW"
            // parses "UP1" and keeps "DOW", and a later "N1/" completes "DOWN1".
            string[] allInputs = (trailingInput + incoming).Split(new string[]{"/", "<end>"}, System.StringSplitOptions.None);

            trailingInput = allInputs[allInputs.Length - 1];
            for(int i = 0; i < allInputs.Length - 1; i++)
            {
                ParseInput(allInputs[i].Replace("\n", "").Replace("\r",""));
            }
        }
    }

    public void ReceiveEvent(string eventId)
    {
        // The part after the first underscore is read without a check, so eventId must contain
        // one; only ids with "?" are forwarded to the port.
        string[] splitEventId = eventId.Split(new string[]{"_"}, System.StringSplitOptions.None);
        string eventValue = splitEventId[1];

        Debug.Log("Parsing data from emu: " + eventValue);

        if(eventId.Contains("?"))
        {
            Debug.Log("It's a snap!");
            FireSnapToPort(eventId);
        }

    }

    public void FireSnapToPort(string eventId)
    {
        if(activePort != null && connected)
        {
            activePort.Write(eventId);
        }
    }

    public void ParseInput(string input)
    {
        Debug.Log("Parsing rot input: " + input);

        // "isLedStrip" marks the port as able to receive pings and writes "b" to the emulator; the
        // same input is still compared against commands below.
        if(input.StartsWith("isLedStrip"))
        {
            portCanReceivePings = true;
            LogInput("isLedStrip");

            FileWrangler.instance.WriteToEmulator("terminal_" + Random.Range(10000,99999).ToString(), "b");
        }


        // Expects the form "rot:<id>,<amount>". "rot:2,-3" writes "2n" and "rot:2,5" writes "2m";
        // a zero, unparseable or missing amount writes nothing.
        if(input.StartsWith("rot:"))
        {
            string valueString = input.Substring("rot:".Length);
            string[] valueComponents = valueString.Split(new string[]{","}, System.StringSplitOptions.RemoveEmptyEntries);
            Debug.Log("    rot components: " + string.Join(" ||| ", valueComponents));

            if(valueComponents.Length > 1)
            {
                int adjustment = 0;
                int.TryParse(valueComponents[1], out adjustment);

                if(adjustment != 0)
                {
                    string strToWrite = valueComponents[0] + (adjustment > 0 ? "m" : "n");
                    LogInput("rotator -->" + strToWrite);

                    FileWrangler.instance.WriteToEmulator("terminal_" + Random.Range(10000,99999).ToString(), strToWrite);

                }

            }

        }
        else
        {
            // Every matching entry is written, and the log shows usbCommand even when its inverted
            // form matched.
            foreach(USBCommandToMagicCommand command in commands)
            {
                string commandToCheck = invertInputs ? command.InvertedCommand() : command.usbCommand;
                if(commandToCheck == input)
                {
                    LogInput(command.usbCommand + " -->" + command.magicCommand);

                    FileWrangler.instance.WriteToEmulator("terminal_" + Random.Range(10000,99999).ToString(), command.magicCommand);
                }
            }



        }
    }

    /// <summary>
    /// Each line carries the connector's index and its own counter. Past 20 lines the oldest is
    /// dropped, and the text is rebuilt newest first.
    /// </summary>
    public void LogInput(string inputText)
    {
        logCounter++;
        inputLog.Add(instances.IndexOf(this) + " " + logCounter.ToString() + ": " + inputText);
        if(inputLog.Count > 20)
        {
            inputLog.RemoveAt(0);
        }

        string strToShow = "";
        for(int i = 0; i < inputLog.Count; i++)
        {
            strToShow = inputLog[i] + "\n" + strToShow;
        }
        statusTextMesh.text = strToShow;
    }




    /// <summary>
    /// Each connector's band starts at menuRowHeight * 2 * instanceIndex, with port buttons on its
    /// first row and Check ports on its second, or a single Check ports button when no ports are
    /// known. Once connected, only the hint label is drawn.
    /// </summary>
    void OnGUI()
    {
        if(!connected)
        {
            if(FileWrangler.instance.shouldShowUI)
            {
                int count = availablePorts.Count;
                if(count > 0)
                {
                    // This is integer division: a 1000-pixel screen with three ports gives 980 / 3
                    // = 326 per button.
                    float buttonWidth = (Screen.width - 20) / count;
                    for(int i = 0; i < count; i++)
                    {
                        if(GUI.Button(new Rect(10 + (i * buttonWidth) + 5, menuRowHeight * 2 * instanceIndex, buttonWidth - 10, menuRowHeight), availablePorts[i]))
                        {
                            ConnectPort(availablePorts[i]);
                        }
                    }

                    if(GUI.Button(new Rect(10, menuRowHeight * 2 * instanceIndex + menuRowHeight, Screen.width - 20, 20), "Check ports"))
                    {
                        RefreshPortNames();
                    }
                }
                else
                {
                    if(GUI.Button(new Rect(10, menuRowHeight * 2 * instanceIndex, Screen.width - 20, menuRowHeight), "Check ports"))
                    {
                        RefreshPortNames();
                    }
                }


                if(GUI.Button(new Rect(10, Screen.height * 0.5f + 160, 200, 40), "Invert switches: " + invertInputs.ToString())) 
                {
                    invertInputs = !invertInputs;
                }
            }
        }

        GUI.Label(new Rect(0, 0, 100, 20), "F8 to hide/show");
    }
    
    public void ConnectPort(string portName)
    {
        Debug.Log("Connecting to port " + portName + " baud " + baud.ToString());
        // The "\\.\" prefix is the Windows device path form of the port name.
        activePort = new SerialPort("\\\\.\\" + portName, baud);
        AttemptOpenActivePort();
    }

    /// <summary>
    /// Does nothing if the port is already open; connected is set only when Open leaves the port
    /// open.
    /// </summary>
    public void AttemptOpenActivePort()
    {
        if(!activePort.IsOpen)
        {
            activePort.Open();
            activePort.ReadTimeout = 100;
            activePort.Handshake = Handshake.None;

            if(activePort.IsOpen)
            {
                Debug.Log("Port is open");
                connected = true;
                LogInput("Connected");
            }
            else
            {
                Debug.Log("Port is not open yet");
            }
        }   
    }

    public void RefreshPortNames()
    {
        availablePorts.Clear();

        Debug.Log("Checking serial ports:");
        string[] openPorts = SerialPort.GetPortNames();
        Debug.Log(openPorts.Length.ToString() + " ports found");
        foreach(string port in openPorts)
        {
            Debug.Log("    " + port);
            availablePorts.Add(port);
        }
    }
}
