/*
 * Carries the transaction details from a reply's cpml/response/transdetails node. ParseResponse
 * creates one only when the rescode node has text, and sets each field only when its own node is
 * non-empty. Every value is kept as the string the device sent, with no conversion, so callers
 * must parse amounts and dates themselves.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace MelsaNex.PCPOS
{
    [Guid("713134C8-BB98-466E-9543-113241EA174A")]
    public interface ICSharpServiceTransaction
    {
        /// <summary>
        /// Gets Response transaction amount.
        /// </summary>
        string Amount { get; set; }
        /// <summary>
        /// Gets transaction date time.
        /// </summary>
        string DateTime { get; set; }
        /// <summary>
        /// Gets card number.
        /// </summary>
        string PAN { get; set; }
        /// <summary>
        /// Gets Response code.
        /// </summary>
        string ResponseCode { get; set; }
        /// <summary>
        /// Gets Retrieved Reference Number of the transaction.
        /// </summary>
        string RRN { get; set; }
        /// <summary>
        /// Gets System Trace Audit Number of the transaction.
        /// </summary>
        string Stan { get; set; }
        /// <summary>
        /// Filled from transdetails/svc.
        /// </summary>
        string SVC { get; set; }
        /// <summary>
        /// Filled from transdetails/entrytype.
        /// </summary>
        string EntryType { get; set; }
    }
    [Guid("8A24D752-74B2-4FD6-9261-8A8DD2649DC1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICSharpEvents))]
    public class Transaction : ICSharpServiceTransaction
    {
        private string amount;
        private string dateTime;
        private string pan;
        private string responseCode;
        private string rrn;
        private string stan;
        private string svc;
        private string entrytype;

        /// <summary>
        /// Filled from transdetails/amount and left as text, so a reply's leading zeros or
        /// formatting are kept.
        /// </summary>
        public string Amount
        {
            get
            {
                return this.amount;
            }
            set
            {
                this.amount = value;
            }
        }

        /// <summary>
        /// Filled from transdetails/datetime as raw text, not a DateTime value.
        /// </summary>
        public string DateTime
        {
            get
            {
                return this.dateTime;
            }
            set
            {
                this.dateTime = value;
            }
        }
        /// <summary>
        /// Filled from transdetails/pan exactly as the device sends it.
        /// </summary>
        public string PAN
        {
            get
            {
                return this.pan;
            }
            set
            {
                this.pan = value;
            }
        }
        /// <summary>
        /// Filled from transdetails/rescode. Its presence is what makes ParseResponse create this
        /// object and set Success to true.
        /// </summary>
        public string ResponseCode
        {
            get
            {
                return this.responseCode;
            }
            set
            {
                this.responseCode = value;
            }
        }
        /// <summary>
        /// Filled from transdetails/rrn.
        /// </summary>
        public string RRN
        {
            get
            {
                return this.rrn;
            }
            set
            {
                this.rrn = value;
            }
        }
        /// <summary>
        /// Filled from transdetails/stan.
        /// </summary>
        public string Stan
        {
            get
            {
                return this.stan;
            }
            set
            {
                this.stan = value;
            }
        }
        /// <summary>
        /// Backed by the svc field, which is null when the reply omits it.
        /// </summary>
        public string SVC
        {
            get
            {
                return this.svc;
            }
            set
            {
                this.svc = value;
            }
        }
        /// <summary>
        /// Backed by the entrytype field, which is null when the reply omits it.
        /// </summary>
        public string EntryType
        {
            get
            {
                return this.entrytype;
            }
            set
            {
                this.entrytype = value;
            }
        }
    }
}
