/*
 * Plain data classes that XmlSerializer maps to and from the hub's SOAP messages; the IdSdi in a
 * send's reply is the value a later ElectronicInvoiceOutcomeFilter asks about.
 */
using System;

namespace InviaFatturaTest.com.solutiondocondemand.testfe
{
    // The hub's data types, in the service's default namespace (http://tempuri.org/).

    public class Auth
    {
        public string CustomerCode { get; set; }
        /// <summary>
        /// A byte array is written as base64 text in the XML.
        /// </summary>
        public byte[] Password { get; set; }
    }

    public class SendInvoice
    {
        public string Filename { get; set; }
        public bool ToSign { get; set; }
        /// <summary>
        /// Element names come from property names as written, so renaming or recasing paramInfo or
        /// paramEmail changes the XML the service sees.
        /// </summary>
        public Info paramInfo { get; set; }
        public SendEmail paramEmail { get; set; }
    }

    public class Info
    {
        public string IdUser { get; set; }
        public string FiscalCode { get; set; }
        public string Application { get; set; }
    }

    public class SendEmail
    {
        public bool Send { get; set; }
        public string[] Address { get; set; }
    }

    public class SendInvoiceResponse
    {
        public ResultCode ResultCode { get; set; }
        public string ResultMessage { get; set; }
        public long IdSdi { get; set; }
        public DateTime DateSdi { get; set; }
        public StatusEmail StatusEmail { get; set; }
    }

    public class ElectronicInvoiceOutcomeFilter
    {
        public long IdSdi { get; set; }
        public bool DataFullOutcomes { get; set; }
    }

    public class ElectronicInvoiceOutcomeResponse
    {
        public ResultCode ResultCode { get; set; }
        public string ResultMessage { get; set; }
        public ElectronicInvoiceOutcome[] ElectronicInvoiceOutcomes { get; set; }
    }

    public class ElectronicInvoiceOutcome
    {
        /// <summary>SDI message type: RC delivered, NS rejected, MC not delivered, and so on.</summary>
        public string TipoMessaggio { get; set; }
    }

    /// <summary>
    /// Enum values travel as their member names, not numbers, so renaming a member breaks reading
    /// replies that use the old name.
    /// </summary>
    public enum ResultCode
    {
        Success,
        Error
    }

    public enum StatusEmail
    {
        NotRequested,
        Sent,
        Error
    }
}
