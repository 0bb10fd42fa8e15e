/*
 * Sends each command over a serial port as a framed message and reads back one framed reply. The
 * frame is the bytes 2 and 1, the payload length as two bytes with the low byte first, the UTF-8
 * payload, an XOR checksum and the byte 3. A send is repeated up to three times until the device
 * answers with the byte 5. Init must run before Open, since it sets the port name, baud rate and
 * both timeouts.
 */
using System;
using System.Text;
using System.IO.Ports;

namespace MelsaNex.PCPOS
{
    public class SerialPortChannel : IChannel
    {
        private SerialPort serialPort = new SerialPort();

        public int BaudRate { get; set; }

        public SerialPortChannel()
        {
            serialPort.Parity = Parity.None;
            serialPort.StopBits = StopBits.One;
            serialPort.ReadBufferSize = 10 * 1024;
            // Two minutes until Init replaces it with the configured timeout.
            serialPort.WriteTimeout = 2 * 60 * 1000;
        }

        public bool Close()
        {
            // Returns false after closing, because IsOpen has just been cleared.
            serialPort.Close();
            IsOpen = false;
            return IsOpen;
        }

        public void DiscardInBuffer()
        {
            serialPort.DiscardInBuffer();
        }

        public void DiscardOutBuffer()
        {
            serialPort.DiscardOutBuffer();
        }

        public string GetResponse()
        {
            try
            {
                int length = 0;

                // Discards bytes until a 2 is directly followed by a 1. The loop ends only on that
                // pair or on a read timeout, which throws and yields an empty string.
                while (true)
                {
                    if (serialPort.ReadByte() == 2)
                    {
                        if (serialPort.ReadByte() == 1)
                        {
                            break;
                        }
                    }
                }

                length = serialPort.ReadByte();
                // Length is little-endian: the bytes 0x10 then 0x02 give 16 + 2*256 = 528 payload
                // bytes. No checksum or trailing byte is read after the payload.
                length += (serialPort.ReadByte() * 256);

                byte[] data = new byte[length];

                for (int i = 0; i < length; i++)
                {
                    data[i] = (byte)serialPort.ReadByte();
                }

                return Encoding.UTF8.GetString(data);
            }
            catch (Exception)
            {
                // Any failure, including a timeout, returns an empty string, which PosCommander
                // reports as ErrorCode 203.
                return "";
            }
        }

        public void Init(string[] para)
        {
            // A string array should be given as parameter for SerialPortChannel:
            // First item indicates the port name, for example COM1
            // Second item indicates connection BaudRate
            // Third item indicates connection TimeOut, must be numerical and set in seconds
            Port = para[0];
            BaudRate = int.Parse(para[1]);
            // Seconds are converted to milliseconds, so "30" gives 30000. A non-numeric value
            // throws FormatException.
            TimeOut = int.Parse(para[2]) * 1000;

            this.serialPort.BaudRate = this.BaudRate;
            this.serialPort.ReadTimeout = this.TimeOut;
            this.serialPort.WriteTimeout = this.TimeOut;

            this.serialPort.PortName = this.Port;
        }

        public bool IsOpen { get; set; }

        public bool Open()
        {
            // Throws if the port can't be opened; PosCommander's Open turns that into false.
            serialPort.Open();
            IsOpen = true;
            return IsOpen;
        }

        public string Port { get; set; }

        public int SendCommand(string command)
        {
            try
            {
                int attempts = 0;
                byte[] sendArray = new byte[6];

                while (attempts < 3)
                {
                    byte[] data = Encoding.UTF8.GetBytes(command);

                    byte checkSum = 0;

                    sendArray[0] = 2;
                    sendArray[1] = 1;

                    // A 300-byte payload gives 44 here and 1 in the next byte, since 1*256 + 44 =
                    // 300.
                    sendArray[2] = (byte)(data.Length % 256);
                    sendArray[3] = (byte)(data.Length / 256);

                    // The checksum XORs only the payload bytes; for the bytes 0x3C and 0x63 it is
                    // 0x5F.
                    foreach (byte b in data)
                    {
                        checkSum ^= b;
                    }

                    sendArray[4] = checkSum;
                    sendArray[5] = 3;

                    // Clears both buffers so bytes left over from an earlier exchange aren't taken
                    // as this attempt's reply.
                    serialPort.DiscardOutBuffer();
                    serialPort.DiscardInBuffer();

                    // Writes the four header bytes, then the payload, then the checksum and the
                    // closing byte.
                    serialPort.Write(sendArray, 0, 4);
                    serialPort.Write(data, 0, data.Length);
                    serialPort.Write(sendArray, 4, 2);

                    // Blocks up to ReadTimeout. A timeout throws and makes the method return -1.
                    byte reply = (byte)serialPort.ReadByte();

                    if (reply == 5)
                    {
                        System.Threading.Thread.Sleep(1000);
                        break;
                    }

                    attempts++;
                }

                // Three replies other than 5 give 1. PosCommander treats any non-zero result as
                // ErrorCode 202.
                if (attempts == 3)
                {
                    return 1;
                }

                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public int TimeOut { get; set; }
    }
}
