/*
 * Serves one connection at a time on a single background thread, so a slow answer delays every
 * later request. Dispose stops the listener, which makes the blocked accept throw and ends that
 * thread through the catch.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MelsaNex.PCPOS.Tests
{
    /// <summary>
    /// Plays the terminal on 127.0.0.1:16028: records each request and answers it with what answer gives
    /// for it (null: closes without answering). A connection that sends nothing, as Init's, is just closed.
    /// </summary>
    sealed class Terminal : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 16028);
        public readonly List<string> Requests = new List<string>();

        public Terminal(Func<string, string> answer)
        {
            // Lets the next test's Terminal bind port 16028 again right after this one is stopped.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() => Serve(answer)) { IsBackground = true }.Start();
        }

        void Serve(Func<string, string> answer)
        {
            try
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var buffer = new byte[20 * 1024];
                        // A request is taken as whatever one Read returns, at most 20 KB, and a
                        // connection that sends nothing reads 0 and goes unrecorded.
                        int read = client.GetStream().Read(buffer, 0, buffer.Length);
                        if (read == 0)
                            continue;
                        var request = Encoding.UTF8.GetString(buffer, 0, read);
                        // Requests is filled on this thread while the test reads it on its own
                        // thread.
                        lock (Requests)
                            Requests.Add(request);
                        var reply = answer(request);
                        if (reply == null)
                            continue;
                        var bytes = Encoding.UTF8.GetBytes(reply);
                        client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception)
            {
                // the listener is stopped
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
