/*
 * A typed SOAP client for four hub operations: each method puts its arguments, in declared order,
 * into an object array and passes it with the operation's name to the inherited Invoke. It then
 * casts element 0 of the reply, the return value, to its own result type.
 */
using System.Web.Services;
using System.Web.Services.Protocols;

namespace InviaFatturaTest.com.solutiondocondemand.testfe
{
    /// <summary>
    /// Client of the hub's SOAP service (document/literal); the address is set through Url.
    /// </summary>
    [WebServiceBinding(Name = "SolutionDOC_HubSoap", Namespace = "http://tempuri.org/")]
    public class SolutionDOC_Hub : SoapHttpClientProtocol
    {
        [SoapDocumentMethod]
        public string GetNomeFileZipFatturaPA(string customerCode, byte[] password)
        {
            return (string)Invoke("GetNomeFileZipFatturaPA", new object[] { customerCode, password })[0];
        }

        [SoapDocumentMethod]
        public string UploadFileFatturaPA(string customerCode, byte[] password, string fileName, byte[] chunk, long offset)
        {
            // Invoke matches the array against this method's parameters by position, so the five
            // values must follow the signature's order.
            return (string)Invoke("UploadFileFatturaPA", new object[] { customerCode, password, fileName, chunk, offset })[0];
        }

        [SoapDocumentMethod]
        public SendInvoiceResponse SendElectronicInvoice(Auth auth, SendInvoice invoice)
        {
            return (SendInvoiceResponse)Invoke("SendElectronicInvoice", new object[] { auth, invoice })[0];
        }

        [SoapDocumentMethod]
        public ElectronicInvoiceOutcomeResponse GetElectronicInvoiceOutcomes(Auth auth, ElectronicInvoiceOutcomeFilter filter)
        {
            return (ElectronicInvoiceOutcomeResponse)Invoke("GetElectronicInvoiceOutcomes", new object[] { auth, filter })[0];
        }
    }
}
