/*
 * Tests the serial path against a linked pair of ports. The library sends a framed request on one
 * end, and the test reads it on the other end and writes the terminal's side by hand. Each job
 * runs in a task because it blocks until the test has answered.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace MelsaNex.PCPOS.Tests
{
    // Over the serial line that stubs/serial-line.sh makes: the library opens $PCPOS_PC_END,
    // the test plays the terminal on $PCPOS_POS_END.
    public class SerialTests
    {
        /// <summary>
        /// Opens the terminal end at 38400 baud; the 10-second read timeout makes a missing frame
        /// fail the test instead of hanging it.
        /// </summary>
        static SerialPort TerminalEnd()
        {
            var posEnd = Environment.GetEnvironmentVariable("PCPOS_POS_END");
            Assert.True(posEnd != null, "run the tests through stubs/serial-line.sh");
            var port = new SerialPort(posEnd, 38400) { ReadTimeout = 10000 };
            port.Open();
            return port;
        }

        // Reads one frame: 0x02 0x01, length low, length high, the data, the XOR of the data, 0x03.
        static string ReadFrame(SerialPort port)
        {
            Assert.Equal(2, port.ReadByte());
            Assert.Equal(1, port.ReadByte());
            // C# evaluates left to right, so the low length byte is read first: 300 bytes arrive
            // as 44 then 1, since 44 + 1 × 256 = 300.
            var data = new byte[port.ReadByte() + port.ReadByte() * 256];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)port.ReadByte();
            // The checksum byte must equal the XOR of all data bytes, starting from 0.
            Assert.Equal(data.Aggregate(0, (x, b) => x ^ b), port.ReadByte());
            Assert.Equal(3, port.ReadByte());
            return Encoding.UTF8.GetString(data);
        }

        [Fact]
        public async Task InitAndACommandGoThroughTheFraming()
        {
            using (var terminal = TerminalEnd())
            {
                // A port that does not exist makes Init answer false.
                Assert.False(new ActiviX().Init("/dev/no-such-port", 1));
                Assert.True(new ActiviX().Init(Environment.GetEnvironmentVariable("PCPOS_PC_END"), 60));
                var json = Task.Run(() => new ActiviX().GetPosInfo());

                Assert.Contains("<status/><posinfo/></response>", ReadFrame(terminal));
                // The length is taken from the UTF-8 bytes, not the string, because the Persian
                // name takes more bytes than characters.
                var reply = Encoding.UTF8.GetBytes("<cpml><response><status><success>yes</success></status>" +
                    "<posinfo><terminalid>10293847</terminalid><merchant><name>فروشگاه</name></merchant></posinfo></response></cpml>");
                // The terminal's framing differs from the request's: it has a leading 0x05, then
                // 0x02 0x01 and the length, and no checksum or closing 0x03.
                terminal.Write(new byte[] { 5, 2, 1, (byte)(reply.Length % 256), (byte)(reply.Length / 256) }, 0, 5);
                terminal.Write(reply, 0, reply.Length);

                string answer = await json;
                Assert.Contains("\"TerminalId\":\"10293847\"", answer);
                Assert.Contains("\"MerchantName\":\"فروشگاه\"", answer);
                Assert.Contains("\"Success\":true", answer);
            }
        }

        [Fact]
        public async Task ATerminalThatNeverAcknowledgesIsASendDataError()
        {
            using (var terminal = TerminalEnd())
            {
                Assert.True(PosCommander.Instance.Init(Environment.GetEnvironmentVariable("PCPOS_PC_END"), "38400", 60));
                var response = Task.Run(() => PosCommander.Instance.Purchase("", "1000", false, "", "", ""));

                // The library must send the same frame three times, each answered with 0x15, and
                // then end the job with SendDataError.
                for (int i = 0; i < 3; i++)
                {
                    Assert.Contains("<amount>1000</amount>", ReadFrame(terminal));
                    terminal.Write(new byte[] { 0x15 }, 0, 1);
                }

                Assert.Equal((int)ErrorCodesEnum.SendDataError, (await response).ErrorCode);
            }
        }
    }
}
