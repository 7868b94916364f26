using System.IO.Ports;

/// <summary>
/// Holds the serial port of the vibration device that VibemanManager_20210716's scan left open,
/// for every script that sends it a vibration message.
/// </summary>
public static class VibemanState
{
    public static SerialPort vibe_port;

    public static void SelialPort_Close()
    {
        if (vibe_port.IsOpen)
        {
            vibe_port.Close();
        }
        vibe_port.Dispose();
        vibe_port = null;
    }

    /// <summary>
    /// Sends one line; skipped while no device is open.
    /// </summary>
    public static void Write_Messeage(string msg)
    {
        if (vibe_port != null && vibe_port.IsOpen)
        {
            vibe_port.WriteLine(msg);
        }
    }
}
