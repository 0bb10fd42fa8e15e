/*
 * Exposes the POS operations as methods that return JSON text. Each call forwards to the shared
 * PosCommander.Instance and serializes the returned response object with JavaScriptSerializer,
 * nested PosInformation and TransactionInfo included. The Init methods return the commander's bool
 * unchanged. Every method uses the same singleton, so an Init call must come first: it stores the
 * channel that later operations open and close. Without it the commander's Open fails, and the
 * operation returns JSON with Success false and ErrorCode 201.
 */
namespace MelsaNex.PCPOS
{
    public class ActiviX
    {
        /// <summary>
        /// Print defaults to true here, while BillPayment and Purchase require it to be passed.
        /// </summary>
        public string BalanceInquiry(string AdditionalData, bool Print = true)
        {          
            ICSharpServiceResponse response = PosCommander.Instance.BalanceInquiry(AdditionalData, Print);
            // A new serializer is made per call. Nested objects the commander left null appear as
            // null in the JSON, for example TransactionInfo when the reply has no response code.
            System.Web.Script.Serialization.JavaScriptSerializer Serializer
                = new System.Web.Script.Serialization.JavaScriptSerializer();
            return Serializer.Serialize(response);
        }

        public string BillPayment(string AdditionalData, string billId, string paymentId, bool Print)
        {
            ICSharpServiceResponse response = PosCommander.Instance.BillPayment(AdditionalData, billId, paymentId, Print);
            System.Web.Script.Serialization.JavaScriptSerializer Serializer
                = new System.Web.Script.Serialization.JavaScriptSerializer();
            return Serializer.Serialize(response);
        }

        public string GetLastPcPosTransaction()
        {
            // The commander sends the bare string R for this request rather than an XML command.
            ICSharpServiceResponse response = PosCommander.Instance.LastPcPosTransaction();
            System.Web.Script.Serialization.JavaScriptSerializer Serializer
                = new System.Web.Script.Serialization.JavaScriptSerializer();
            return Serializer.Serialize(response);
        }
        public string GetLastTransaction()
        {
            ICSharpServiceResponse response = PosCommander.Instance.LastTransaction();
            System.Web.Script.Serialization.JavaScriptSerializer Serializer
                = new System.Web.Script.Serialization.JavaScriptSerializer();
            return Serializer.Serialize(response);
        }

        public string GetPosInfo()
        {
            Response response = PosCommander.Instance.GetPosInfo();
            System.Web.Script.Serialization.JavaScriptSerializer Serializer
                = new System.Web.Script.Serialization.JavaScriptSerializer();
            return Serializer.Serialize(response);
        }

        /// <summary>
        /// Argument order differs from the commander: timeOut, in seconds, comes second here and
        /// third there. A non-numeric baudRate makes the channel's int.Parse throw, and that
        /// exception reaches the caller.
        /// </summary>
        public bool Init(string Com, int timeOut, string baudRate = "38400")
        {
            return PosCommander.Instance.Init(Com, baudRate, timeOut);
        }
        public bool InitBySettingFile()
        {
            // Reads ChannelType and the channel settings from the assembly's configuration file.
            // Any ChannelType other than SerialPort, compared without regard to case, selects the
            // socket channel.
            return PosCommander.Instance.Init();
        }
        public bool InitSocket(string host, int timeOut = 60)
        {
            return PosCommander.Instance.Init(host, timeOut);
        }

        public string PrintBarcode(string barcode, Language lang)
        {
            Response response = PosCommander.Instance.PrintBarcode(barcode, lang);
            System.Web.Script.Serialization.JavaScriptSerializer Serializer
                = new System.Web.Script.Serialization.JavaScriptSerializer();
            return Serializer.Serialize(response);
        }

        public string PrintText(string text, Language lang)
        {
            Response response = PosCommander.Instance.PrintText(text, lang);
            System.Web.Script.Serialization.JavaScriptSerializer Serializer
                = new System.Web.Script.Serialization.JavaScriptSerializer();
            return Serializer.Serialize(response);
        }

        public string Purchase(string AdditionalData, string Amount, bool Print, string carId, string carOwner, string subject)
        {
            ICSharpServiceResponse response = PosCommander.Instance.Purchase(AdditionalData, Amount, Print, carId, carOwner, subject);
            System.Web.Script.Serialization.JavaScriptSerializer Serializer
                = new System.Web.Script.Serialization.JavaScriptSerializer();
            return Serializer.Serialize(response);
        }
    }
}
