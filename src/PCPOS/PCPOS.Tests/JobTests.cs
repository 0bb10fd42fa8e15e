using System.Diagnostics;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelsaNex.PCPOS.Tests
{
    // The jobs over the socket, called as a caller does: through ActiviX (JSON) or PosCommander.Instance.
    public class JobTests
    {
        /// <summary>
        /// A status block that reports success, joined with PosInfo or a transdetails block to
        /// build whole replies.
        /// </summary>
        const string Ok = "<status><success>yes</success></status>";
        /// <summary>
        /// Terminal details whose values the tests look for again in the JSON and in
        /// PosInformation, for example TerminalId 10293847.
        /// </summary>
        const string PosInfo = "<posinfo><terminalid>10293847</terminalid><merchant><id>117504</id>" +
            "<name>Shop</name></merchant><serialnumber>SN-9</serialnumber></posinfo>";

        /// <summary>
        /// Builds a whole terminal reply: the echoed data element first, then the response element
        /// holding the given nodes; data is an empty string when the request carried none.
        /// </summary>
        static string Answer(string data, string response)
        {
            return "<cpml>" + data + "<response>" + response + "</response></cpml>";
        }

        static Terminal Connected(string reply)
        {
            // The Terminal gives this same reply to every request, whatever it asks, so each test
            // checks the recorded request text on its own.
            var terminal = new Terminal(request => reply);
            // Init's own connection sends nothing and so is not recorded, which makes Requests[0]
            // the first job sent afterwards.
            Assert.True(PosCommander.Instance.Init("127.0.0.1", 5));
            return terminal;
        }

        [Fact]
        public void InitSocketAnswersWhetherTheTerminalCanBeReached()
        {
            // With no Terminal listening yet the connection fails, so InitSocket answers false.
            Assert.False(new ActiviX().InitSocket("127.0.0.1", 5));
            using (var terminal = new Terminal(request => null))
            {
                // Reaching the port is enough for true, and the empty Requests shows that
                // InitSocket sent no request.
                Assert.True(new ActiviX().InitSocket("127.0.0.1", 5));
                Assert.Empty(terminal.Requests);
            }
        }

        [Fact]
        public void InitBySettingFileConnectsAsTheSettingsFileSays()
        {
            using (var terminal = new Terminal(request => Answer("", Ok + PosInfo)))
            {
                Assert.True(new ActiviX().InitBySettingFile());
                // A second ActiviX object reaches the terminal too, so the connection set up by
                // InitBySettingFile is not kept per instance.
                Assert.Contains("\"TerminalId\":\"10293847\"", new ActiviX().GetPosInfo());
                // Only GetPosInfo's request is recorded, showing that InitBySettingFile sent no
                // data.
                Assert.Single(terminal.Requests);
            }
        }

        [Fact]
        public void PurchaseSendsItsValuesAndAnswersEveryNode()
        {
            using (var terminal = Connected(Answer("<data>ref-1</data>", Ok + PosInfo +
                "<transdetails><rescode>00</rescode><amount>12000</amount><pan>603799******7890</pan><stan>000007</stan>" +
                "<rrn>261210000007</rrn><datetime>2026/12/10 10:00:00</datetime><entrytype>swipe</entrytype><svc>42</svc></transdetails>")))
            {
                // The arguments in order are the data to echo back, the amount, whether to print,
                // the car id, the card holder name and the bill subject.
                string json = new ActiviX().Purchase("ref-1", "12000", true, "12A345", "Owner", "Fuel");

                // The values appear in the request in argument order, and true becomes
                // <print>yes</print>.
                Assert.Contains("<cpml><data>ref-1</data><command><purchase><amount>12000</amount><carid>12A345</carid>" +
                    "<carholdername>Owner</carholdername><billsubject>Fuel</billsubject><print>yes</print></purchase>", terminal.Requests[0]);
                // Every node of the reply lands in the JSON. The data becomes AdditionalData, and
                // the status gives Success, ErrorCode and WarningCode, which are 0 when the
                // terminal sends none. The posinfo gives the merchant and terminal fields, and the
                // transdetails the transaction fields.
                foreach (var expected in new[] { "\"AdditionalData\":\"ref-1\"", "\"ErrorCode\":0", "\"Success\":true", "\"WarningCode\":0",
                    "\"MerchantId\":\"117504\"", "\"SerialNumber\":\"SN-9\"", "\"TerminalId\":\"10293847\"", "\"MerchantName\":\"Shop\"",
                    "\"Amount\":\"12000\"", "\"DateTime\":\"2026/12/10 10:00:00\"", "\"PAN\":\"603799******7890\"", "\"ResponseCode\":\"00\"",
                    "\"RRN\":\"261210000007\"", "\"Stan\":\"000007\"", "\"SVC\":\"42\"", "\"EntryType\":\"swipe\"" })
                    Assert.Contains(expected, json);

                // Characters that are special in XML must be escaped in every text value, not only
                // in the data.
                PosCommander.Instance.Purchase("a<b>&c", "1000", false, "<1>", "Tom & Co", "R&D");
                Assert.Contains("<cpml><data>a&lt;b&gt;&amp;c</data><command><purchase><amount>1000</amount><carid>&lt;1&gt;</carid>" +
                    "<carholdername>Tom &amp; Co</carholdername><billsubject>R&amp;D</billsubject>", terminal.Requests[1]);
            }
        }

        [Fact]
        public void BalanceInquiryAnswersTheBalance()
        {
            // Non-Latin text must pass both ways: written into the request and read back from the
            // echoed data.
            using (var terminal = Connected(Answer("<data>مانده</data>", Ok + "<transdetails><rescode>00</rescode><amount>4988000</amount></transdetails>")))
            {
                var response = PosCommander.Instance.BalanceInquiry("مانده", false);

                // false becomes <print>no</print>, and the balance command carries no amount.
                Assert.Contains("<data>مانده</data><command><balance><print>no</print></balance>", terminal.Requests[0]);
                Assert.True(response.Success);
                Assert.Equal("مانده", response.AdditionalData);
                // The balance comes back as the transaction amount, here 4988000.
                Assert.Equal("4988000", response.TransactionInfo.Amount);

                PosCommander.Instance.BalanceInquiry("a<b>&c", false);
                Assert.Contains("<data>a&lt;b&gt;&amp;c</data>", terminal.Requests[1]);
            }
        }

        [Fact]
        public void BillPaymentSendsTheBillAndPaymentIds()
        {
            using (var terminal = Connected(Answer("<data>bill</data>", Ok + "<transdetails><rescode>00</rescode><stan>000008</stan></transdetails>")))
            {
                // The arguments are the data, the bill id, the payment id and whether to print.
                string json = new ActiviX().BillPayment("bill", "1234567890123", "51000123", true);

                Assert.Contains("<billpayment><billid>1234567890123</billid><paymentid>51000123</paymentid><print>yes</print></billpayment>",
                    terminal.Requests[0]);
                Assert.Contains("\"Success\":true", json);
                Assert.Contains("\"Stan\":\"000008\"", json);

                PosCommander.Instance.BillPayment("a<b>&c", "1", "2", false);
                Assert.Contains("<data>a&lt;b&gt;&amp;c</data>", terminal.Requests[1]);
            }
        }

        [Fact]
        public void LastPcPosTransactionSendsTheBareR()
        {
            using (var terminal = Connected(Answer("", Ok + "<transdetails><rescode>00</rescode><stan>000009</stan></transdetails>")))
            {
                // This job is not a cpml command: the whole request must be the single character
                // R, hence Equal rather than Contains.
                var response = PosCommander.Instance.LastPcPosTransaction();

                Assert.Equal("R", terminal.Requests[0]);
                Assert.Equal("000009", response.TransactionInfo.Stan);
            }
        }

        [Fact]
        public void LastTransactionAsksForLasttrans()
        {
            using (var terminal = Connected(Answer("", Ok + "<transdetails><rescode>00</rescode><rrn>261210000010</rrn></transdetails>")))
            {
                // Unlike LastPcPosTransaction, GetLastTransaction sends a cpml lasttrans command.
                string json = new ActiviX().GetLastTransaction();

                Assert.Contains("<command><lasttrans/>", terminal.Requests[0]);
                Assert.Contains("\"RRN\":\"261210000010\"", json);
            }
        }

        [Fact]
        public void GetPosInfoAsksForPosinfoOnly()
        {
            using (var terminal = Connected(Answer("", Ok + PosInfo)))
            {
                var response = PosCommander.Instance.GetPosInfo();

                // The response template asks for status and posinfo only, and no transdetails is
                // requested.
                Assert.Contains("<status/><posinfo/></response>", terminal.Requests[0]);
                Assert.DoesNotContain("transdetails", terminal.Requests[0]);
                Assert.True(response.Success);
                Assert.Equal("SN-9", response.PosInformation.SerialNumber);
                // With no transdetails in the reply, TransactionInfo stays null rather than an
                // empty object.
                Assert.Null(response.TransactionInfo);
            }
        }

        [Fact]
        public void PrintBarcodeAndPrintTextSendWhatToPrint()
        {
            using (var terminal = Connected(Answer("", Ok)))
            {
                // PrintBarcode sends barcode yes with the language code fa, while PrintText below
                // sends barcode no.
                Assert.Contains("\"Success\":true", new ActiviX().PrintBarcode("6219861", Language.fa));
                Assert.True(PosCommander.Instance.PrintText("Thank you", Language.en).Success);

                Assert.Contains("<print><lang>fa</lang><barcode>yes</barcode><text>6219861</text></print>", terminal.Requests[0]);
                Assert.Contains("<print><lang>en</lang><barcode>no</barcode><text>Thank you</text></print>", terminal.Requests[1]);

                // Print text is escaped like the other values, so & and <b> reach the terminal as
                // entities.
                PosCommander.Instance.PrintText("Salt & <b>", Language.en);
                Assert.Contains("<text>Salt &amp; &lt;b&gt;</text>", terminal.Requests[2]);
            }
        }

        [Fact]
        public void AJobBeforeAnyConnectIsAConnectionError()
        {
            // A new PosCommander, not Instance, has never been initialized, so its job fails with
            // ConnectionError; the connection other tests left in Instance does not serve it.
            Assert.Equal((int)ErrorCodesEnum.ConnectionError, new PosCommander().Purchase("", "1000", false, "", "", "").ErrorCode);
        }

        [Fact]
        public void NoAnswerIsResponseIsNull()
        {
            // The Terminal closes without writing when its answer is null, and the job reports
            // ResponseIsNull.
            using (Connected(null))
                Assert.Equal((int)ErrorCodesEnum.ResponseIsNull, PosCommander.Instance.LastTransaction().ErrorCode);

            // This Terminal holds each request for 5 seconds, and its single serving thread is
            // blocked meanwhile.
            using (new Terminal(request => { Thread.Sleep(5000); return null; }))
            {
                // The second argument bounds the wait: with 1, the job must give up between 0.9
                // and 4 seconds, well before the 5-second answer.
                Assert.True(PosCommander.Instance.Init("127.0.0.1", 1));
                var watch = Stopwatch.StartNew();
                Assert.Equal((int)ErrorCodesEnum.ResponseIsNull, PosCommander.Instance.LastTransaction().ErrorCode);
                Assert.InRange(watch.ElapsedMilliseconds, 900, 4000);
            }
        }

        [Fact]
        public void AnAnswerThatIsNotXmlCanNotBeParsed()
        {
            // The reply is cut off, so it is not well-formed XML.
            using (Connected("<cpml><response>"))
            {
                var response = PosCommander.Instance.GetPosInfo();
                Assert.False(response.Success);
                Assert.Equal((int)ErrorCodesEnum.ResponseCanNotBeParsed, response.ErrorCode);
            }
        }

        [Fact]
        public void AFailureAnswersTheTerminalsCodesOr205()
        {
            // A status of success no with no errorcode gives the library's own error code instead
            // of 0.
            using (Connected(Answer("", "<status><success>no</success></status>")))
                Assert.Equal((int)ErrorCodesEnum.RecievedDataIsNotSucceedButErrorCodeNotProvidedToo, PosCommander.Instance.GetPosInfo().ErrorCode);

            // An errorcode and a warningcode from the terminal are both passed through unchanged,
            // here 55 and 7.
            using (Connected(Answer("", "<status><success>no</success><errorcode>55</errorcode><warningcode>7</warningcode></status>")))
            {
                var response = PosCommander.Instance.GetPosInfo();
                Assert.False(response.Success);
                Assert.Equal(55, response.ErrorCode);
                Assert.Equal(7, response.WarningCode);
            }
        }
    }
}
