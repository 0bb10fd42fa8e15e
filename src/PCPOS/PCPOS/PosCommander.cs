using System;
using System.Linq;
using System.Configuration;
using System.Xml;
using System.Security;
using System.Runtime.InteropServices;

namespace MelsaNex.PCPOS
{
    public enum ChannelType
    {
        SerialPort = 1,
        Socket = 2
    }

    /// <summary>
    /// ClassInterfaceType.None exposes only ICSharpService members to COM clients.
    /// </summary>
    [Guid("0D53A3E8-E51A-49C7-944E-E72A2064F938")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICSharpEvents))]
    public class PosCommander : ICSharpService
    {
        #region nodesNames
        /// <summary>
        /// XPath paths from the document root of the device reply. NODE_ADDITIONAL reads back the
        /// data element that requests send.
        /// </summary>
        private const string NODE_ADDITIONAL = "cpml/data";
        private const string NODE_AMOUNT = "cpml/response/transdetails/amount";
        private const string NODE_DATETIME = "cpml/response/transdetails/datetime";
        private const string NODE_ENTRYTYPE = "cpml/response/transdetails/entrytype";
        private const string NODE_ERRORCODE = "cpml/response/status/errorcode";
        private const string NODE_MERCHANTID = "cpml/response/posinfo/merchant/id";
        private const string NODE_MERCHANTNAME = "cpml/response/posinfo/merchant/name";
        private const string NODE_PAN = "cpml/response/transdetails/pan";
        private const string NODE_RESPONSECODE = "cpml/response/transdetails/rescode";
        private const string NODE_RRN = "cpml/response/transdetails/rrn";
        private const string NODE_SERIALNO = "cpml/response/posinfo/serialnumber";
        private const string NODE_STAN = "cpml/response/transdetails/stan";
        private const string NODE_SUCCESS = "cpml/response/status/success";
        private const string NODE_SVC = "cpml/response/transdetails/svc";
        private const string NODE_TERMINALID = "cpml/response/posinfo/terminalid";
        private const string NODE_WARNINGCODE = "cpml/response/status/warningcode";
        #endregion

        private static PosCommander _instance;
        #region Properties
        int BaudRate = 38400;
        private static object objectLock = new object();
        /// <summary>
        /// Singleton design pattern
        /// </summary>
        public static PosCommander Instance
        {
            get
            {
                // The lock covers only creation of the instance; every caller of Instance then
                // shares the same channel.
                lock (objectLock)
                {
                    if (_instance == null)
                    {
                        _instance = new PosCommander();
                    }
                    return _instance;
                }
            }
        }

       /// <summary>
       /// Each Init overload replaces this, and every command uses whichever channel the latest
       /// Init created, whether or not it opened. Before any Init it is null.
       /// </summary>
       public IChannel channel
        {
            get; set;
        }
        #endregion

        /// <summary>
        /// Public, so instances other than Instance can exist, each with its own channel.
        /// </summary>
        public PosCommander()
        {
        }

        /// <summary>
        /// Sends balance inquiry command.
        /// </summary>
        /// <param name="additionalData">Any data should be attached as additional data in the request.</param>
        /// <param name="print">
        /// If set to true, the POS prints receipt of the request on back-side of the request slip.
        /// Otherwise does not print.
        /// </param>
        public ICSharpServiceResponse BalanceInquiry(string additionalData, bool print)
        {
            // Ticks are 100 ns units, so dividing by 1000 changes the seed every 0.1 ms. The
            // unchecked int cast keeps only the low 32 bits. Next yields 100000 to 999998, because
            // the upper bound is exclusive.
            Random random = new Random((int)(DateTime.Now.Ticks / 1000));
            int responseId = random.Next(100000, 999999);

            // additionalData is escaped so that &, < and > cannot break the request XML. The
            // response element names the sections the device is asked to fill.
            string xmlCommand = string.Format("<cpml><data>{0}</data>" +
                "<command><balance><print>{1}</print></balance>" +               
                "<response><respid>{2}</respid><status/><transdetails/><posinfo/></response>" +
                "</command></cpml>", SecurityElement.Escape(additionalData), print ? "yes" : "no", responseId);

            return SendCommandAndGetResponse(xmlCommand);
        }

        /// <summary>
        ///  Sends bill payment command.
        /// </summary>
        /// <param name="additionalData">Any data should be attached as additional data in the request.</param>
        /// <param name="billId">
        /// Bill identification number. This value could be read from either a barcode 
        /// or in the magnetic stripe on back-side of the paper bill. The value should be just digits (0-9).
        /// </param>
        /// <param name="paymentId">
        /// Payment identification number. This value could be read from either a barcode 
        /// or in the magnetic stripe on back-side of the paper bill.  The value should be just digits (0-9).
        /// </param>
        /// <param name="print">
        /// If set to true, the POS prints receipt of the request on back-side of the request slip.
        /// Otherwise does not print.
        /// </param>
        public ICSharpServiceResponse BillPayment(string additionalData, string billId, string paymentId, bool print)
        {
            Random random = new Random((int)(DateTime.Now.Ticks / 1000));
            int responseId = random.Next(100000, 999999);
            // billId and paymentId are specified as digits only and go into the XML as given;
            // additionalData is escaped.
            string xmlCommand = string.Format("<cpml><data>{0}</data>" +
                "<command><billpayment><billid>{1}</billid><paymentid>{2}</paymentid><print>{3}</print></billpayment>" +              
                "<response><respid>{4}</respid><status/><transdetails/><posinfo/></response>" +
                "</command></cpml>", SecurityElement.Escape(additionalData), billId, paymentId, print ? "yes" : "no", responseId);

            return SendCommandAndGetResponse(xmlCommand);
        }

        /// <summary>
        /// Closes current opened channel
        /// </summary>
        /// <returns>True if operation done successfully. Otherwise return false &lt;see cref="bool"/></returns>
        private bool Close()
        {
            try
            {
                // Returns true also when the channel was already closed. An exception from Close
                // is reported as false rather than thrown.
                if (channel.IsOpen)
                {
                    channel.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets node data from an xml string.
        /// </summary>
        /// <param name="ResponseXML">Xml string hold data</param>
        /// <param name="node">Node name holds data</param>
        /// <returns>Returns that node data</returns>
        private string GetNodeInfo(string ResponseXML, string node)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                // A null resolver stops the parser fetching any DTD or entity the reply refers to.
                xdoc.XmlResolver = null;
                xdoc.LoadXml(ResponseXML);

                // When the path matches nothing, the indexer yields null, and the exception from
                // InnerText is caught below, giving "".
                if (xdoc.SelectNodes(node)[0].InnerText != null)
                    return xdoc.SelectNodes(node)[0].InnerText;
                else
                    return "";
            }
            catch (Exception ex)
            {
                // Malformed XML is rethrown so that ParseResponse returns null and the caller
                // reports ResponseCanNotBeParsed. Any other failure reads as an empty value.
                if (ex is XmlException)
                    throw ex;

                return "";
            }
        }

        /// <summary>
        /// Sends a request to POS to gets POS information such as terminal ID.
        /// </summary>
        /// <returns></returns>
        public Response GetPosInfo()
        {
            // Unlike the other commands, this uses a four-digit id (1000 to 9998), sends no data
            // element and asks only for status and posinfo.
            Random random = new Random((int)(DateTime.Now.Ticks / 1000));

            string xmlCommand = string.Format("<cpml><command>" +
                "<response><respid>{0}</respid><status/><posinfo/></response>" +
                "</command></cpml>", random.Next(1000, 9999));

            return SendCommandAndGetResponse(xmlCommand);
        }

        /// <summary>
        /// Inits POS by using App.config file
        /// </summary>
        /// <returns>Returns True if POS works normally, otherwise returns false &lt;see cref="bool"/></returns>
        public bool Init()
        {           
            // Reads the .config that belongs to this assembly's own file, not to the host
            // executable. A missing key makes the indexer return null, so Init throws.
            var configFile = ConfigurationManager.OpenExeConfiguration(this.GetType().Assembly.Location);

            // Any ChannelType value other than SerialPort (case-insensitive) selects the socket
            // channel.
            if (configFile.AppSettings.Settings["ChannelType"].Value.ToUpper() == "SERIALPORT")
            {
                channel = new SerialPortChannel();
                channel.Init(new string[] { configFile.AppSettings.Settings["SerialPort_Com"].Value, 
                    configFile.AppSettings.Settings["SerialPort_BaudRate"].Value,
                    configFile.AppSettings.Settings["SerialPort_Timeout"].Value });
            }
            else
            {
                channel = new SocketChannel();
                channel.Init(new string[] { configFile.AppSettings.Settings["Socket_IP"].Value ,
                                    configFile.AppSettings.Settings["Socket_Timeout"].Value });
            }

            // Init only probes the connection. Each command opens and closes the channel again in
            // SendCommandAndGetResponse.
            var isOpen = Open();
            Close();
            return isOpen;
        }

        /// <summary>
        /// Inits POS by using sockets
        /// </summary>
        /// <param name="host">POS IP</param>
        /// <param name="timeOut">POS request timeout, per second</param>
        /// <returns>Returns True if POS works normally, otherwise returns false &lt;see cref="bool"/></returns>
        public bool Init(string host, int timeOut)
        {
            channel = new SocketChannel();
            channel.Init(new string[] { host, timeOut.ToString()});
            var isOpen = Open();
            Close();
            return isOpen;
        }

        /// <summary>
        /// Inits POS by using serial port
        /// </summary>
        /// <param name="portName">Port name to connect to, like 'COM1'</param>
        /// <param name="baudRate">Port baud rate</param>
        /// <param name="timeOut">POS request timeout, per second</param>
        /// <returns>Returns True if POS works normally, otherwise returns false &lt;see cref="bool"/></returns>
        public bool Init(string portName, string baudRate, int timeOut)
        {
            channel = new SerialPortChannel();            
            channel.Init(new string[] { portName, baudRate, timeOut.ToString() });
            var isOpen = Open();
            Close();
            return isOpen;
        }
        /// <summary>
        /// Sends a request to POS to gets last transaction made by PC-POS
        /// </summary>       
        /// <returns></returns>
        public ICSharpServiceResponse LastPcPosTransaction()
        {
            // This command is the single character "R", not XML, but its reply is parsed like the
            // others.
            string xmlCommand = "R";
            return SendCommandAndGetResponse(xmlCommand);
        }
        /// <summary>
        /// Sends a request to POS to gets last transaction made by any POS software
        /// </summary>              
        /// <returns></returns>
        public ICSharpServiceResponse LastTransaction()
        {
            Random random = new Random((int)(DateTime.Now.Ticks / 1000));
            int responseId = random.Next(1000, 9999);
            string xmlCommand = string.Format("<cpml><command><lasttrans/>" +
                "<response><respid>{0}</respid><status/><transdetails/><posinfo/></response>" +
                "</command></cpml>", responseId);
            return SendCommandAndGetResponse(xmlCommand);
        }

        /// <summary>
        /// Tries to open a channel communicates with POS
        /// </summary>
        /// <returns>True if channel opens successfully, otherwise return false &lt;see cref="bool"/></returns>
        private bool Open()
        {
            try
            {
                // Connection failures such as a busy port or a refused connection become false,
                // which SendCommandAndGetResponse reports as ConnectionError.
                if (!channel.IsOpen)
                {
                   channel.Open();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Prases an xml response string to a response object.
        /// </summary>
        /// <param name="ResponseXML">Xml string to prase.</param>
        /// <returns>
        /// Returns an instance of Response class if data prased successfully, 
        /// otherwise returns Null &lt;see cref="Response"/></returns>
        private Response ParseResponse(string ResponseXML)
        {
            // Every GetNodeInfo call parses the whole reply again. Any exception, including
            // int.Parse on a non-numeric errorcode or warningcode, makes this return null.
            Response response = null;
            try
            {
                response = new Response();

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_ADDITIONAL)))
                {
                    response.AdditionalData = GetNodeInfo(ResponseXML, NODE_ADDITIONAL);
                }

                // Only the exact text "yes" counts as success.
                response.Success = GetNodeInfo(ResponseXML, NODE_SUCCESS) == "yes";

                if (!response.Success)
                {
                    if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_ERRORCODE)))
                    {
                        response.ErrorCode = int.Parse(GetNodeInfo(ResponseXML, NODE_ERRORCODE));
                    }
                    else
                    {
                        // A failed status with no errorcode gets 205, so ErrorCode is never left 0
                        // on a parsed failure.
                        response.ErrorCode = (int)ErrorCodesEnum.RecievedDataIsNotSucceedButErrorCodeNotProvidedToo;
                    }
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_WARNINGCODE)))
                {
                    response.WarningCode = int.Parse(GetNodeInfo(ResponseXML, NODE_WARNINGCODE));
                }

                response.PosInformation = new PosInfo();

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_TERMINALID)))
                {
                    response.PosInformation.TerminalId = GetNodeInfo(ResponseXML, NODE_TERMINALID);
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_MERCHANTNAME)))
                {
                    response.PosInformation.MerchantName = GetNodeInfo(ResponseXML, NODE_MERCHANTNAME);
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_SERIALNO)))
                {
                    response.PosInformation.SerialNumber = GetNodeInfo(ResponseXML, NODE_SERIALNO);
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_MERCHANTID)))
                {
                    response.PosInformation.MerchantId = GetNodeInfo(ResponseXML, NODE_MERCHANTID);
                }

                // Without a rescode, TransactionInfo stays null and Success keeps the status
                // value.
                if (string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_RESPONSECODE)))
                    return response;

                // A rescode forces Success to true even if status said otherwise, and an ErrorCode
                // set above is kept.
                response.Success = true;
                response.TransactionInfo = new Transaction();

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_RESPONSECODE)))
                {
                    response.TransactionInfo.ResponseCode = GetNodeInfo(ResponseXML, NODE_RESPONSECODE);
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_SVC)))
                {
                    response.TransactionInfo.SVC = GetNodeInfo(ResponseXML, NODE_SVC);
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_PAN)))
                {
                    response.TransactionInfo.PAN = GetNodeInfo(ResponseXML, NODE_PAN);
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_AMOUNT)))
                {
                    response.TransactionInfo.Amount = GetNodeInfo(ResponseXML, NODE_AMOUNT);
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_DATETIME)))
                {
                    response.TransactionInfo.DateTime = GetNodeInfo(ResponseXML, NODE_DATETIME);
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_STAN)))
                {
                    response.TransactionInfo.Stan = GetNodeInfo(ResponseXML, NODE_STAN);
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_RRN)))
                {
                    response.TransactionInfo.RRN = GetNodeInfo(ResponseXML, NODE_RRN);
                }

                if (!string.IsNullOrEmpty(GetNodeInfo(ResponseXML, NODE_ENTRYTYPE)))
                {
                    response.TransactionInfo.EntryType = GetNodeInfo(ResponseXML, NODE_ENTRYTYPE);
                }
            }
            catch (Exception)
            {
                response = null;
            }

            return response;
        }

        /// <summary>
        /// Sends a request to POS to print a barcode on the back-side of last transaction slip
        /// </summary>
        /// <param name="barcode">Barcode value. Only number 0-9 is acceptable.</param>
        /// <param name="lang">Specify language of printed text.</param>
        /// <returns></returns>
        public Response PrintBarcode(string barcode, Language lang)
        {
            Random random = new Random((int)(DateTime.Now.Ticks / 1000));
            int responseId = random.Next(100000, 999999);

            // The barcode text is not escaped and is specified as digits 0-9. Only status is
            // requested back.
            string xmlCommand = string.Format("<cpml>" +
                "<command><print><lang>{0}</lang><barcode>yes</barcode><text>{1}</text></print>" +              
                "<response><respid>{2}</respid><status /></response></command></cpml>", lang.ToString(), barcode, responseId);

            return SendCommandAndGetResponse(xmlCommand);
        }

        /// <summary>
        /// Sends a request to POS to print desired text on the back-side of last transaction slip
        /// </summary>
        /// <param name="text">Text to print</param>
        /// <param name="lang">Specify language of printed text.</param>
        /// <returns></returns>
        public Response PrintText(string text, Language lang)
        {
            Random random = new Random((int)(DateTime.Now.Ticks / 1000));
            int responseId = random.Next(100000, 999999);
            string xmlCommand = string.Format("<cpml>" +
                "<command><print><lang>{0}</lang><barcode>no</barcode><text>{1}</text></print>" +              
                "<response><respid>{2}</respid><status /></response></command></cpml>", lang.ToString(), SecurityElement.Escape(text), responseId);
            return SendCommandAndGetResponse(xmlCommand);
        }

        /// <summary>
        /// Sends a purchase request to POS.
        /// </summary>
        /// <param name="additionalData">Any data should be attached as additional data in the request.</param>
        /// <param name="amount">Transaction amount. Only number 0-9 is acceptable</param>
        /// <param name="print"> If set to true, the POS prints receipt of the request on back-side of the request slip.
        /// Otherwise does not print.</param>
        /// <param name="carId">Sets to Vehicle Id (Plate). This is an optional value.</param>
        /// <param name="carOwner">Sets to car holder name. This is an optional value</param>
        /// <param name="subject">Bill subject. This is an optional value</param>
        /// <returns></returns>
        public ICSharpServiceResponse Purchase(string additionalData, string amount, bool print, string carId, string carOwner, string subject)
        {
            Random random = new Random((int)(DateTime.Now.Ticks / 1000));
            int responseId = random.Next(100000, 999999);

            // amount is inserted as given (digits only). SecurityElement.Escape returns null for
            // null, and string.Format writes null as empty, so an omitted optional field becomes
            // an empty element.
            string xmlCommand = string.Format("<cpml><data>{0}</data>" +                
                "<command><purchase><amount>{1}</amount><carid>{2}</carid><carholdername>{3}</carholdername>" +
                "<billsubject>{4}</billsubject><print>{5}</print></purchase>" +
                "<response><respid>{6}</respid><status/><posinfo/><transdetails/></response>" +
                "</command></cpml>", SecurityElement.Escape(additionalData), amount, SecurityElement.Escape(carId),
                SecurityElement.Escape(carOwner), SecurityElement.Escape(subject), print ? "yes" : "no", responseId);

            return SendCommandAndGetResponse(xmlCommand);
        }

        /// <summary>
        /// Sents a command to POS and gets response, then check response string and returns it as a response object if
        /// response string is valid.
        /// </summary>
        /// <param name="command">
        /// Command string to send in xml format. 
        /// All request methods do not accept a xml command but build xml command according to starter paramters.
        /// </param>
        /// <returns>returns information of POS with additional data about transaction &lt;see cref="Response"/></returns>
        private Response SendCommandAndGetResponse(string command)
        {
            // Never returns null. Each failure produces Success false with a local code: 201 no
            // connection, 202 send failed, 203 empty reply, 204 unparsable reply.
            Response response = null;

            if (Open())
            {
                // Only 0 means sent. The serial channel returns 1 after three unacknowledged
                // attempts and -1 on an exception.
                if (channel.SendCommand(command) == 0)
                {
                    string responseXml = channel.GetResponse();
                    // Both channels return "" when reading fails or times out, so an empty string
                    // is reported as ResponseIsNull.
                    if (!string.IsNullOrEmpty(responseXml))
                    {
                        response = ParseResponse(responseXml);
                        if (response == null)
                        {
                            response = new Response();
                            response.Success = false;
                            response.ErrorCode = (int)ErrorCodesEnum.ResponseCanNotBeParsed;
                        }
                    }
                    else
                    {
                        response = new Response();
                        response.Success = false;
                        response.ErrorCode = (int)ErrorCodesEnum.ResponseIsNull;
                    }
                }
                else
                {
                    response = new Response();
                    response.Success = false;
                    response.ErrorCode = (int)ErrorCodesEnum.SendDataError;
                }

                // The channel is closed after every attempt that opened it, whatever the outcome.
                Close();
                return response;
            }
            else
            {
                response = new Response();
                response.Success = false;
                response.ErrorCode = (int)ErrorCodesEnum.ConnectionError;
                return response;
            }
        }
    }
}
