/*
 * Holds the terminal identity read from a POS reply. ParseResponse creates one for every reply it
 * parses, and sets each field only when its node has text, so absent fields stay null.
 */
using System;
using System.Runtime.InteropServices;

namespace MelsaNex.PCPOS
{
    [Guid("546F061D-E18D-41A6-839D-5779EF99EB6A")]
    public interface ICSharpServicePosInfo
    {
        /// <summary>
        /// Filled from cpml/response/posinfo/merchant/id.
        /// </summary>
        string MerchantId { get; set; }

        /// <summary>
        /// Filled from cpml/response/posinfo/serialnumber.
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Filled from cpml/response/posinfo/terminalid.
        /// </summary>
        string TerminalId { get; set; }

        /// <summary>
        /// Filled from cpml/response/posinfo/merchant/name.
        /// </summary>
        string MerchantName { get; set; }
    }

    [Guid("6DEF5C68-F04D-49C8-9F3A-4EF03CAAC1A4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICSharpEvents))]
    public class PosInfo : ICSharpServicePosInfo
    {
        private string merchantId;

        private string serialNumber;

        private string terminalId;

        private string merchantName;

        public string MerchantId
        {
            get
            {
                return this.merchantId;
            }
            set
            {
                this.merchantId = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return this.serialNumber;
            }
            set
            {
                this.serialNumber = value;
            }
        }

        public string TerminalId
        {
            get
            {
                return this.terminalId;
            }
            set
            {
                this.terminalId = value;
            }
        }

        public string MerchantName
        {
            get
            {
                return this.merchantName;
            }
            set
            {
                this.merchantName = value;
            }
        }
    }
}
