/*
 * Runs the USB screen against a pseudo serial port: socat makes a linked pair of terminals, the
 * connector opens one end and the test writes to and reads from the other. Device input must
 * become recv files, an incomplete token must wait for the rest, and a snap send file must reach
 * the device.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class USBTests : SceneTest
{
    [Fact]
    public void PortInputBecomesEmulatorFilesAndSnapEventsGoBackToTheDevice()
    {
        string device = Path.Combine(folder, "device");
        string other = Path.Combine(folder, "other");
        // raw,echo=0 passes bytes unchanged, so one end reads exactly what the other wrote.
        Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + device + " pty,raw,echo=0,link=" + other);
        while (!File.Exists(device) || !File.Exists(other)) Thread.Sleep(20);
        // The code opens "\\.\" + the port name, which names this link in the working folder.
        File.CreateSymbolicLink(Path.Combine(folder, "\\\\.\\usbtest"), device);
        try
        {
            Scenes.Build("USBInterfaceScene");
            Frames();
            USBConnector usb = USBConnector.instances.Single();
            usb.ConnectPort("usbtest");
            Assert.True(usb.connected);
            Assert.EndsWith("Connected\n", usb.statusTextMesh.text);

            using var end = new FileStream(other, FileMode.Open, FileAccess.ReadWrite);
            end.Write("rot:2,-3/UP1<end>isLed"u8);
            end.Flush();
            FramesUntil(() => Received().Length == 2);
            // The text after the last complete token is held until more arrives.
            Assert.Equal("isLed", usb.trailingInput);
            Assert.Equal(new[] { "1D!", "2n!" }, Received().OrderBy(r => r));

            end.Write("Strip/"u8);
            end.Flush();
            // The next bytes complete isLedStrip/, after which the port accepts pings and b! is
            // written.
            FramesUntil(() => usb.portCanReceivePings);
            Assert.Contains("b!", Received());

            Send("snap", "?");
            Frames();
            var buffer = new byte[64];
            // A single read returns what the connector sent for the snap send file.
            Assert.Equal("snap_?", System.Text.Encoding.ASCII.GetString(buffer, 0, end.Read(buffer, 0, buffer.Length)));

            usb.connected = false;
            Frames();
            Click("Invert switches: True");
            Assert.False(usb.invertInputs);
        }
        finally
        {
            // Killing socat in finally ends the pair even when an assertion fails.
            socat.Kill();
        }
    }
}
