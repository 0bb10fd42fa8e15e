// A stand-in for the bank card POS terminal that PCPOS drives: not the device, a plain program that
// lets PCPOS run here. It answers each cpml request from what the request holds, on 127.0.0.1:16028
// (one request to a connection) and, given a tty path, in SerialPortChannel's framing on that tty.
// Its terminal, merchant, card and starting balance are the settings in App.config.
// Its error codes: 100 the request is not cpml, 101 an amount or id is not digits, 102 no transaction yet.
using System;
using System.Configuration;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace MelsaNex.PCPOS.Stubs
{
    static class Program
    {
        const int NotCpml = 100, NotDigits = 101, NoTransaction = 102;
        const string LastTransactionRequest =
            "<cpml><command><lasttrans/><response><status/><transdetails/><posinfo/></response></command></cpml>";

        static readonly object gate = new object();
        static long balance = long.Parse(ConfigurationManager.AppSettings["Balance"]);
        static int stan;
        static XElement last;

        static void Main(string[] args)
        {
            if (args.Length > 0)
                new Thread(() => ServeSerial(args[0])) { IsBackground = true }.Start();

            var listener = new TcpListener(IPAddress.Loopback, 16028);
            listener.Start();
            Console.WriteLine("POS terminal stand-in on 127.0.0.1:16028" + (args.Length > 0 ? " and " + args[0] : ""));
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var request = new StringBuilder();
                    var buffer = new byte[20 * 1024];
                    int read;
                    while (!IsWhole(request.ToString()) && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        request.Append(Encoding.UTF8.GetString(buffer, 0, read));
                    if (request.Length == 0)
                        continue;
                    var reply = Encoding.UTF8.GetBytes(Answer(request.ToString()));
                    stream.Write(reply, 0, reply.Length);
                }
            }
        }

        static bool IsWhole(string request)
        {
            return request == "R" || request.TrimEnd().EndsWith("</cpml>");
        }

        // In: 0x02 0x01, length low, length high, data, XOR of the data, 0x03. Out: 0x05, then 0x02 0x01, length low, length high, data.
        static void ServeSerial(string tty)
        {
            var port = new SerialPort(tty, 38400);
            port.Open();
            while (true)
            {
                if (port.ReadByte() != 2 || port.ReadByte() != 1)
                    continue;
                int length = port.ReadByte() + port.ReadByte() * 256;
                var data = new byte[length];
                for (int i = 0; i < length; i++)
                    data[i] = (byte)port.ReadByte();
                int checkSum = port.ReadByte();
                port.ReadByte();
                if (data.Aggregate(0, (x, b) => x ^ b) != checkSum)
                    continue;
                var reply = Encoding.UTF8.GetBytes(Answer(Encoding.UTF8.GetString(data)));
                var frame = new byte[] { 5, 2, 1, (byte)(reply.Length % 256), (byte)(reply.Length / 256) };
                port.Write(frame, 0, frame.Length);
                port.Write(reply, 0, reply.Length);
            }
        }

        static string Answer(string request)
        {
            XElement cpml = null;
            try
            {
                cpml = XElement.Parse(request == "R" ? LastTransactionRequest : request);
            }
            catch (XmlException)
            {
            }
            var command = cpml != null && cpml.Name == "cpml" ? cpml.Element("command") : null;
            var template = command?.Element("response");
            if (template == null)
                return Reply(null, new XElement("response", new XElement("status")), NotCpml, null);

            var job = command.Elements().FirstOrDefault(e => e.Name != "response");
            int error = 0;
            XElement transaction = null;
            lock (gate)
            {
                switch (job?.Name.LocalName)
                {
                    case null:
                        break;
                    case "purchase":
                        long amount;
                        if (!long.TryParse((string)job.Element("amount"), NumberStyles.None, CultureInfo.InvariantCulture, out amount))
                            error = NotDigits;
                        else
                        {
                            balance -= amount;
                            transaction = Approve(amount.ToString());
                        }
                        break;
                    case "balance":
                        transaction = Approve(balance.ToString());
                        break;
                    case "billpayment":
                        if (!IsDigits((string)job.Element("billid")) || !IsDigits((string)job.Element("paymentid")))
                            error = NotDigits;
                        else
                            transaction = Approve(null);
                        break;
                    case "lasttrans":
                        transaction = last;
                        if (last == null)
                            error = NoTransaction;
                        break;
                    case "print":
                        Console.WriteLine("print ({0}, {1}): {2}", (string)job.Element("lang"),
                            (string)job.Element("barcode") == "yes" ? "barcode" : "text", (string)job.Element("text"));
                        break;
                    default:
                        error = NotCpml;
                        break;
                }
            }
            return Reply(cpml.Element("data"), template, error, transaction);
        }

        static bool IsDigits(string value)
        {
            return !string.IsNullOrEmpty(value) && value.All(char.IsDigit);
        }

        static XElement Approve(string amount)
        {
            var now = DateTime.Now;
            var card = ConfigurationManager.AppSettings["CardNumber"];
            stan++;
            return last = new XElement("transdetails",
                new XElement("rescode", "00"),
                amount == null ? null : new XElement("amount", amount),
                new XElement("pan", card.Substring(0, 6) + new string('*', card.Length - 10) + card.Substring(card.Length - 4)),
                new XElement("stan", stan.ToString("D6")),
                new XElement("rrn", now.ToString("yyMMddHH") + stan.ToString("D4")),
                new XElement("datetime", now.ToString("yyyy/MM/dd HH:mm:ss")),
                new XElement("entrytype", "swipe"));
        }

        // The request's <response> template, its <status>, <transdetails> and <posinfo> filled in.
        static string Reply(XElement data, XElement template, int error, XElement transaction)
        {
            var settings = ConfigurationManager.AppSettings;
            var response = new XElement(template);
            response.Element("status")?.Add(new XElement("success", error == 0 ? "yes" : "no"),
                error == 0 ? null : new XElement("errorcode", error));
            if (error == 0 && transaction != null)
                response.Element("transdetails")?.Add(transaction.Elements());
            response.Element("posinfo")?.Add(new XElement("terminalid", settings["TerminalId"]),
                new XElement("merchant", new XElement("id", settings["MerchantId"]), new XElement("name", settings["MerchantName"])),
                new XElement("serialnumber", settings["SerialNumber"]));
            return new XElement("cpml", data, response).ToString(SaveOptions.DisableFormatting);
        }
    }
}
