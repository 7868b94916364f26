using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// TCP server for one player. StartServer binds ipAddress:port; each received text is handed to
/// ServerLog(msg, color) on the main thread, cut after its last '#' so no block arrives split.
/// "Close" from the player ends that connection; a player that just goes away stays the linked
/// one (its address is still known to the link check) until another player connects.
/// </summary>
public class Server : MonoBehaviour
{
    protected string ipAddress;
    [SerializeField] protected int port = 50000;

    protected TcpListener m_Server;
    protected TcpClient m_Client;
    private string clientAddress;
    private SynchronizationContext main_thread;
    private readonly object sendLock = new object();

    protected virtual void StartServer()
    {
        main_thread = SynchronizationContext.Current;
        m_Server = new TcpListener(IPAddress.Parse(ipAddress), port);
        m_Server.Start();
        ServerLog("Server started on " + ipAddress + ":" + port);
        var listener = m_Server;
        new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
    }

    private void AcceptLoop(TcpListener listener)
    {
        try
        {
            // One player at a time: the next one is taken once the last one's connection ends.
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                clientAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                m_Client = client;
                main_thread.Post(_ => ServerLog("Client connected: " + ClientIPAddress()), null);
                ReceiveLoop(client);
            }
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
        {
            // The listener was stopped by CloseServer.
        }
    }

    private void ReceiveLoop(TcpClient client)
    {
        string rest = ReadBlocks(client, blocks => main_thread.Post(_ => ServerLog(blocks, Color.green), null), tail => tail == "Close");
        if (rest == "Close")
        {
            main_thread.Post(_ => { if (m_Client == client) CloseClientConnection(); }, null);
        }
    }

    /// <summary>
    /// Reads the connection until it ends or its unended text is one that stop accepts (returned
    /// then); each read hands on the text up to its last '#', so no block arrives split.
    /// </summary>
    internal static string ReadBlocks(TcpClient client, Action<string> deliver, Func<string, bool> stop)
    {
        var decoder = Encoding.UTF8.GetDecoder();
        var buffer = new byte[8192];
        var chars = new char[8192];
        var text = new StringBuilder();
        try
        {
            NetworkStream stream = client.GetStream();
            int n;
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                text.Append(chars, 0, decoder.GetChars(buffer, 0, n, chars, 0));
                string all = text.ToString();
                int end = all.LastIndexOf('#') + 1;
                text.Remove(0, end);
                if (end > 0)
                {
                    deliver(all.Substring(0, end));
                }
                if (stop(text.ToString()))
                {
                    break;
                }
            }
        }
        catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is InvalidOperationException)
        {
            // The connection was closed from this side.
        }
        return text.ToString();
    }

    /// <summary>
    /// Sends to the linked player; with nobody linked the message is dropped.
    /// </summary>
    protected virtual void SendMessageToClient(string msg)
    {
        string failure = Write(m_Client, sendLock, msg);
        if (failure != null)
        {
            ServerLog("Send failed: " + failure);
        }
    }

    /// <summary>
    /// Writes the text to a connected client, one writer at a time; null when it was written or
    /// nobody is connected, else why it failed.
    /// </summary>
    internal static string Write(TcpClient client, object gate, string msg)
    {
        if (client == null || !client.Connected)
        {
            return null;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(msg);
        try
        {
            lock (gate)
            {
                client.GetStream().Write(bytes, 0, bytes.Length);
            }
            return null;
        }
        catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is InvalidOperationException)
        {
            return e.Message;
        }
    }

    protected virtual void CloseClientConnection()
    {
        if (m_Client != null)
        {
            m_Client.Close();
            m_Client = null;
            ServerLog("Client connection closed");
        }
    }

    protected virtual void CloseServer()
    {
        CloseClientConnection();
        if (m_Server != null)
        {
            m_Server.Stop();
            m_Server = null;
            ServerLog("Server closed");
        }
    }

    /// <summary>
    /// The linked player's address, kept from when it connected; "None" with no player.
    /// </summary>
    protected virtual string ClientIPAddress()
    {
        return m_Client == null ? "None" : clientAddress;
    }

    protected virtual void ServerLog(string msg)
    {
        Debug.Log("[Server] " + msg);
    }

    /// <summary>
    /// Received text, on the main thread; subclasses read the blocks.
    /// </summary>
    protected virtual void ServerLog(string msg, Color color)
    {
    }

    private void OnDestroy()
    {
        CloseServer();
    }
}
