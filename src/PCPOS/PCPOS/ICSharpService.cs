using System;
using System.Runtime.InteropServices;

namespace MelsaNex.PCPOS
{
    /// <summary>
    /// Error codes
    /// </summary>
    public enum ErrorCodesEnum
    {
        /// <summary>
        /// Channel connection and P2P connection error
        /// </summary>
        ConnectionError = 201,
        /// <summary>
        /// An error occurs on sending data
        /// </summary>
        SendDataError = 202,
        /// <summary>
        /// Response is null
        /// </summary>
        ResponseIsNull = 203,
        /// <summary>
        /// Program can not pars received response as a response object
        /// </summary>
        ResponseCanNotBeParsed = 204,
        /// <summary>
        /// Received data has no an error code but the result is not successful
        /// </summary>
        RecievedDataIsNotSucceedButErrorCodeNotProvidedToo = 205
    }

    /// <summary>
    /// ToString() of these members is written into the lang element of print commands, so renaming
    /// en or fa changes what is sent to the device.
    /// </summary>
    public enum Language
    {
        en = 1,
        fa = 2
    }

    /// <summary>
    /// COM clients bind to this interface through its Guid, so the Guid must stay fixed once
    /// registered.
    /// </summary>
    [Guid("EAA4976A-45C3-4BC5-BC0B-E474F4C3C83F")]
    public interface ICSharpService
    {
        ICSharpServiceResponse BalanceInquiry(string additionalData, bool print);

        ICSharpServiceResponse BillPayment(string additionalData, string billId
            , string paymentId, bool print);

        /// <summary>
        /// Each overload replaces the channel and returns only whether it could be opened; the
        /// channel is closed again before returning.
        /// </summary>
        bool Init();
        bool Init(string host, int timeOut);
        bool Init(string portName, string baudRate, int timeOut);

        ICSharpServiceResponse LastPcPosTransaction();
        ICSharpServiceResponse LastTransaction();

        Response GetPosInfo();
        Response PrintBarcode(string barcode, Language lang);
        Response PrintText(string text, Language lang);

        ICSharpServiceResponse Purchase(string additionalData, string amount
            , bool print, string carId, string carOwner, string subject);
    }
}
