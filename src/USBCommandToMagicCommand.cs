/*
 * Maps a command string received over USB to a magic command.
 */
using System.IO.Ports;
using UnityEngine;

[System.Serializable]
public class USBCommandToMagicCommand
{
    public string name = "";
    public string usbCommand = "";
    public string magicCommand = "";

    /// <summary>
    /// Swaps a leading "UP" and "DOWN" and keeps the rest, so "UP3" gives "DOWN3"; other strings
    /// come back unchanged.
    /// </summary>
    public string InvertedCommand() {
        if (usbCommand.StartsWith("UP")) {
            return "DOWN" + usbCommand.Substring("UP".Length);
        } else if (usbCommand.StartsWith("DOWN")) {
            return "UP" + usbCommand.Substring("DOWN".Length);
        } else {
            return usbCommand;
        }
    }

}
