using System;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>
/// TCP client of the observer's Server. StartClient connects to ipAddress:port; each received
/// text reaches ClientLog(msg, color) on the main thread, cut after its last '#'.
/// OnClientStarted and OnClientClosed run on the main thread when the link comes up and goes down.
/// </summary>
public class Client : MonoBehaviour
{
    protected string ipAddress;
    [SerializeField] protected int port = 50000;

    protected TcpClient m_Client;
    protected Action OnClientStarted;
    protected Action OnClientClosed;
    private SynchronizationContext main_thread;
    private readonly object sendLock = new object();

    protected virtual void StartClient()
    {
        main_thread = SynchronizationContext.Current;
        string host = ipAddress;
        var client = new TcpClient { NoDelay = true };
        m_Client = client;
        ClientLog("Connecting to " + host + ":" + port);
        new Thread(() =>
        {
            try
            {
                client.Connect(host, port);
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException || e is ObjectDisposedException)
            {
                main_thread.Post(_ => ClientLog("Connection failed: " + e.Message), null);
                return;
            }
            main_thread.Post(_ =>
            {
                ClientLog("Connected");
                OnClientStarted?.Invoke();
            }, null);
            ReceiveLoop(client);
        }) { IsBackground = true }.Start();
    }

    private void ReceiveLoop(TcpClient client)
    {
        Server.ReadBlocks(client, blocks => main_thread.Post(_ => ClientLog(blocks, Color.green), null), tail => false);
        main_thread.Post(_ =>
        {
            client.Close();
            ClientLog("Disconnected");
            OnClientClosed?.Invoke();
        }, null);
    }

    /// <summary>
    /// Sends to the observer; before the link is up the message is dropped.
    /// </summary>
    protected virtual void SendMessageToServer(string msg)
    {
        string failure = Server.Write(m_Client, sendLock, msg);
        if (failure != null)
        {
            ClientLog("Send failed: " + failure);
        }
    }

    protected virtual void ClientLog(string msg)
    {
        Debug.Log("[Client] " + msg);
    }

    /// <summary>
    /// Received text, on the main thread; subclasses read the blocks.
    /// </summary>
    protected virtual void ClientLog(string msg, Color color)
    {
    }

    private void OnDestroy()
    {
        m_Client?.Close();
    }
}
