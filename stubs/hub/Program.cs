// Stand-in for the SOAP hub (SolutionDOC_Hub.asmx), a remote server that can't be reached from
// here. It serves the same contract through SoapCore and keeps what it receives in memory.
using System.IO.Compression;
using System.ServiceModel;
using System.Xml;
using InviaFatturaTest.com.solutiondocondemand.testfe;
using SoapCore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSoapCore();
builder.Services.AddSingleton<Hub>();
var app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<Hub>("/SolutionDOC_Hub.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.Run();

[ServiceContract(Namespace = "http://tempuri.org/")]
public class Hub
{
    private readonly Dictionary<string, MemoryStream> file = new();
    private readonly Dictionary<long, string> esiti = new();
    private int progressivo;
    private long ultimoIdSdi;

    [OperationContract]
    public string GetNomeFileZipFatturaPA(string customerCode, byte[] password)
    {
        lock (this)
        {
            string nome = $"IT{customerCode}_{++progressivo:D5}.zip";
            file[nome] = new MemoryStream();
            return nome;
        }
    }

    [OperationContract]
    public string UploadFileFatturaPA(string customerCode, byte[] password, string fileName, byte[] chunk, long offset)
    {
        lock (this)
        {
            if (!file.TryGetValue(fileName, out MemoryStream contenuto))
                return $"Error: file {fileName} was never issued";
            if (offset > contenuto.Length)
                return $"Error: offset {offset} is past the {contenuto.Length} bytes received";
            contenuto.Position = offset;
            contenuto.Write(chunk);
            return $"OK: {contenuto.Length} bytes";
        }
    }

    [OperationContract]
    public SendInvoiceResponse SendElectronicInvoice(Auth auth, SendInvoice invoice)
    {
        lock (this)
        {
            string tipo = "RC";
            try
            {
                byte[] dati = file[invoice.Filename].ToArray();
                // An intact zip, written in one go, ends with its 22-byte end of central directory.
                if (dati.Length < 22 || BitConverter.ToUInt32(dati, dati.Length - 22) != 0x06054b50)
                    throw new InvalidDataException("the zip does not end with its central directory");
                using var zip = new ZipArchive(new MemoryStream(dati));
                if (zip.Entries.Count == 0)
                    throw new InvalidDataException("the zip has no entries");
                foreach (ZipArchiveEntry voce in zip.Entries)
                {
                    try
                    {
                        using XmlReader xml = XmlReader.Create(voce.Open());
                        while (xml.Read()) { }
                    }
                    catch (XmlException)
                    {
                        tipo = "NS";
                    }
                }
            }
            catch (Exception ex) when (ex is KeyNotFoundException || ex is InvalidDataException)
            {
                return new SendInvoiceResponse { ResultCode = ResultCode.Error, ResultMessage = $"{invoice.Filename} not sent: {ex.Message}" };
            }
            esiti[++ultimoIdSdi] = tipo;
            bool email = invoice.paramEmail?.Send == true;
            return new SendInvoiceResponse
            {
                ResultCode = ResultCode.Success,
                IdSdi = ultimoIdSdi,
                DateSdi = DateTime.Now,
                StatusEmail = !email ? StatusEmail.NotRequested : invoice.paramEmail.Address?.Length > 0 ? StatusEmail.Sent : StatusEmail.Error
            };
        }
    }

    [OperationContract]
    public ElectronicInvoiceOutcomeResponse GetElectronicInvoiceOutcomes(Auth auth, ElectronicInvoiceOutcomeFilter filter)
    {
        lock (this)
        {
            if (!esiti.TryGetValue(filter.IdSdi, out string tipo))
                return new ElectronicInvoiceOutcomeResponse { ResultCode = ResultCode.Error, ResultMessage = $"IdSdi {filter.IdSdi} unknown" };
            return new ElectronicInvoiceOutcomeResponse
            {
                ResultCode = ResultCode.Success,
                ElectronicInvoiceOutcomes = new[] { new ElectronicInvoiceOutcome { TipoMessaggio = tipo } }
            };
        }
    }
}
