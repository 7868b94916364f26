using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The rules the link rests on: '#'-ended blocks arrive whole, "Close" ends the connection.</summary>
public class ServerTests
{
    class Probe : Server
    {
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
        /// <summary>
        /// Port 0 leaves the choice of port to the system, and the real port is read back from the
        /// listener.
        /// </summary>
        public Probe() { ipAddress = "127.0.0.1"; port = 0; }
        public int Port => ((IPEndPoint)m_Server.LocalEndpoint).Port;
        public void Start() => StartServer();
        public string Player() => ClientIPAddress();
        protected override void ServerLog(string msg, Color color) => Received.Add(msg);
    }

    class Inline : SynchronizationContext
    {
        /// <summary>
        /// The callback runs synchronously on the thread that posts it.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => d(state);
    }

    static void Send(NetworkStream stream, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
        // The pause lets each write arrive on its own, so blocks reach the server split across
        // reads.
        Thread.Sleep(200);
    }

    [Fact]
    public void BlocksArriveWholeAndCloseEndsTheConnection()
    {
        // This is set first so that any callback the server posts to the current context runs
        // immediately.
        SynchronizationContext.SetSynchronizationContext(new Inline());
        var server = new Probe();
        server.Start();
        using (var client = new TcpClient("127.0.0.1", server.Port))
        {
            NetworkStream stream = client.GetStream();
            Send(stream, "Time@1.5@");
            Send(stream, "0.5@#Mouse Pos@3@");
            Assert.True(server.Received.TryTake(out string first, 2000));
            Assert.Equal("Time@1.5@0.5@#", first);
            Assert.Equal("127.0.0.1", server.Player());

            // "4@!sub#" completes the held block, and "Close" follows in the same write.
            Send(stream, "4@!sub#Close");
            Assert.True(server.Received.TryTake(out string second, 2000));
            Assert.Equal("Mouse Pos@3@4@!sub#", second);
            // After Close, the client address reads "None".
            Assert.Equal("None", server.Player());
            // A read returning 0 means the server has closed its end.
            Assert.Equal(0, stream.Read(new byte[1], 0, 1));
        }
    }
}
