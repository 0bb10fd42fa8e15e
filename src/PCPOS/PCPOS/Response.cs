/*
 * Carries the outcome of every PosCommander request. It is either parsed from the device's XML
 * reply or built locally with Success false and an ErrorCode from ErrorCodesEnum when connecting,
 * sending, reading or parsing fails. Locally built results leave PosInformation and
 * TransactionInfo null.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace MelsaNex.PCPOS
{
    [Guid("DA29A667-512A-4A99-AA69-A0F2A57F028C")]
    public interface ICSharpServiceResponse
    {
        /// <summary>
        /// Text of cpml/data in the reply; null when that node is empty or absent.
        /// </summary>
        string AdditionalData { get; set; }
        /// <summary>
        /// Set only on failure: 201 when the channel can't open, 202 when sending fails, 203 when
        /// no reply arrives, 204 when the reply can't be parsed, 205 when the reply reports failure
        /// without a code. Otherwise it holds the device's errorcode value, and it stays 0 on
        /// success.
        /// </summary>
        int ErrorCode { get; set; }
        /// <summary>
        /// Gets pos information such as Terminal id.
        /// </summary>
        ICSharpServicePosInfo PosInformation { get; set; }
        /// <summary>
        /// Taken from status/success equal to yes, but forced to true whenever the reply carries a
        /// non-empty response code.
        /// </summary>
        bool Success { get; set; }

        /// <summary>
        /// Gets transaction info.
        /// </summary>
        ICSharpServiceTransaction TransactionInfo { get; set; }
        /// <summary>
        /// Parsed from status/warningcode; 0 when that node is empty.
        /// </summary>
        int WarningCode { get; set; }
    }

    [Guid("80BE13E3-7401-4EA7-A184-287AA71A3CEE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICSharpEvents))]
    public class Response : ICSharpServiceResponse
    {
        private string additionalData;
        private int errorCode;
        /// <summary>
        /// Set to a new PosInfo on every parsed reply, even when no posinfo fields are present.
        /// </summary>
        private ICSharpServicePosInfo posInformation;
        private bool success;
        /// <summary>
        /// Null unless the reply has a non-empty transdetails/rescode node.
        /// </summary>
        private ICSharpServiceTransaction transactionInfo;
        private int warningCode;

        public string AdditionalData
        {
            get
            {
                return this.additionalData;
            }
            set
            {
                this.additionalData = value;
            }
        }

        public int ErrorCode
        {
            get
            {
                return this.errorCode;
            }
            set
            {
                this.errorCode = value;
            }
        }

        public ICSharpServicePosInfo PosInformation
        {
            get
            {
                return this.posInformation;
            }
            set
            {
                this.posInformation = value;
            }
        }

        public bool Success
        {
            get
            {
                return this.success;
            }
            set
            {
                this.success = value;
            }
        }

        public ICSharpServiceTransaction TransactionInfo
        {
            get
            {
                return this.transactionInfo;
            }
            set
            {
                this.transactionInfo = value;
            }
        }

        public int WarningCode
        {
            get
            {
                return this.warningCode;
            }
            set
            {
                this.warningCode = value;
            }
        }
    }
}
