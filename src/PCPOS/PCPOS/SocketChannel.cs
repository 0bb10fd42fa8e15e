/*
 * Talks to the POS over TCP at the configured host on port 16028. Commands are sent as plain UTF-8
 * bytes with no framing, and the reply is whatever a single receive returns. Each Open creates a
 * new socket, so every request makes its own connection.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace MelsaNex.PCPOS
{
    public class SocketChannel : IChannel
    {
        private byte[] buffer;
        private string host;
        private bool isOpen;
        private int port = 16028;
        private Socket socket;
        private int timeOut;

        public bool Close()
        {
            this.socket.Close();
            this.IsOpen = false;
            return this.IsOpen;
        }

        /// <summary>
        /// Both discard methods do nothing, because there is no buffer to clear on this channel.
        /// </summary>
        public void DiscardInBuffer()
        {
        }

        public void DiscardOutBuffer()
        {
        }

        public string GetResponse()
        {
            try
            {
                byte[] data = new byte[20 * 1024];

                // The result contains only the bytes that arrived in this one Receive call, at
                // most 20480.
                int received = socket.Receive(data);

                return Encoding.UTF8.GetString(data, 0, received);

            }
            catch (Exception)
            {
                // A timeout or socket error returns an empty string, which PosCommander reports as
                // ErrorCode 203.
                return "";
            }
        }

        public void Init(string[] para)
        {
            host = para[0];
            // Seconds are converted to milliseconds: the default of 60 from InitSocket becomes
            // 60000.
            timeOut = int.Parse(para[1]) * 1000;
        }

        public bool IsOpen
        {
            get
            {
                return this.isOpen;
            }
            set
            {
                this.isOpen = value;
            }
        }

        public bool Open()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            // The same timeout applies to sending and receiving; a value of 0 means the socket
            // waits without limit.
            socket.ReceiveTimeout = socket.SendTimeout = this.timeOut;
            // Throws when the host can't be reached, which PosCommander reports as ErrorCode 201.
            socket.Connect(host, this.port);
            this.IsOpen = true;
            return this.IsOpen;
        }

        public int SendCommand(string command)
        {
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(command);
                this.socket.Send(data, 0, data.Length, SocketFlags.None);

            }
            catch (Exception)
            {
                return -1;
            }

            return 0;
        }
    }
}
