/*
 * Each test starts from its own temp folder holding an SQLite table of three rows with idsdi 0 and
 * no outcome. It runs the program's command-line jobs in a fresh application domain that closes
 * and counts message boxes, then reads the rows back. Invia, the shared send step, writes the
 * document, runs the six-argument job and returns the IdSdi stored for its row; the five- and
 * four-argument jobs then look that IdSdi up.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Xunit;

namespace InviaFatturaTest.Tests
{
    /// <summary>
    /// The three jobs through Program.Main, against the hub stand-in and an SQLite file read
    /// through the OLE DB stand-in; message boxes are closed as they open.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own database file; the
        /// trailing slash lets file names be appended directly.
        /// </summary>
        private readonly string cartella = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";
        private readonly string conn;

        public ProgramTests()
        {
            Directory.CreateDirectory(cartella);
            conn = "Provider=Microsoft.ACE.OLEDB.12.0;Data+Source=" + cartella + "fatture.db";
            Sql("create table fatture(id integer, idsdi integer, esitosdi text)");
            for (int id = 1; id <= 3; id++)
            {
                Sql("insert into fatture values($id, 0, null)", id);
            }
        }

        private object Sql(string sql, int id = 0)
        {
            using (SqliteConnection con = new SqliteConnection("Data Source=" + cartella + "fatture.db"))
            {
                con.Open();
                SqliteCommand command = new SqliteCommand(sql, con);
                command.Parameters.AddWithValue("$id", id);
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// From now on, closes in the calling domain every form that opens, counting them.
        /// </summary>
        private static void ChiudiFinestre()
        {
            AppDomain.CurrentDomain.SetData("finestre", 0);
            // A Windows Forms timer ticks through the message loop of its own thread, which
            // includes the modal loop of an open message box.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Copied first, since closing a form removes it from OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    form.Close();
                    AppDomain.CurrentDomain.SetData("finestre", (int)AppDomain.CurrentDomain.GetData("finestre") + 1);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// A domain of its own for one run of the program, where message boxes are closed as they
        /// open: under Mono the first hub call leaves appSettings empty for the rest of a domain,
        /// and the program's SQLite is not usable from the test's domain after another domain's run.
        /// </summary>
        private static AppDomain Dominio()
        {
            // Copying the setup gives the new domain the same base directory and configuration
            // file.
            AppDomain dominio = AppDomain.CreateDomain("InviaFatturaTest", null, AppDomain.CurrentDomain.SetupInformation);
            dominio.DoCallBack(ChiudiFinestre);
            return dominio;
        }

        /// <summary>Runs Program.Main with these arguments; returns how many message boxes it showed.</summary>
        private static int Main(params string[] args)
        {
            AppDomain dominio = Dominio();
            dominio.ExecuteAssembly(typeof(UniTestDev).Assembly.Location, args);
            return (int)dominio.GetData("finestre");
        }

        private static void InviaNomeMaiCaricato()
        {
            UniTestDev test = new UniTestDev("CLIENTE", "segreta", ConfigurationManager.AppSettings["urlHub"]);
            test.SendElectronicInvoice("ITCLIENTE_mai.zip", (string)AppDomain.CurrentDomain.GetData("conn"), "update+fatture+set+idsdi=#+where+id=1");
        }

        private long Invia(int id, byte[] documento, string tabella = "fatture")
        {
            File.WriteAllBytes(cartella + "fattura.xml", documento);
            // The '#' in the last argument is where the IdSdi lands, as the select below reads it
            // back.
            Main("CLIENTE", "segreta", cartella, conn, cartella.TrimEnd('/') + "\\fattura.xml", "update+" + tabella + "+set+idsdi=#+where+id=" + id);
            return (long)Sql("select idsdi from fatture where id = $id", id);
        }

        private static readonly byte[] Xml = Encoding.UTF8.GetBytes("<FatturaElettronica/>");

        [Fact]
        public void SeiArgomentiInviaLaFatturaEScriveIdSdi()
        {
            Assert.True(Invia(1, Xml) > 0);
        }

        [Fact]
        public void CinqueArgomentiScrivonoIlTipoMessaggio()
        {
            long idsdi = Invia(1, Xml);

            Main("CLIENTE", "segreta", idsdi.ToString(), conn, "update+fatture+set+esitosdi='#'+where+idsdi=" + idsdi);

            Assert.Equal("RC", Sql("select esitosdi from fatture where id = $id", 1));
        }

        [Fact]
        public void QuattroArgomentiAggiornanoOgniRigaInviata()
        {
            Sql("update fatture set idsdi = $id where id = 1", 999999999);
            Invia(2, Xml);
            Invia(3, Encoding.UTF8.GetBytes("non xml"));

            Main("CLIENTE", "segreta", conn, "fatture");

            Assert.Equal(DBNull.Value, Sql("select esitosdi from fatture where id = $id", 1));
            Assert.Equal("RC", Sql("select esitosdi from fatture where id = $id", 2));
            Assert.Equal("NS", Sql("select esitosdi from fatture where id = $id", 3));
        }

        [Fact]
        public void UnIdSdiNonScrittoNonPassaPerUnSuccesso()
        {
            Assert.ThrowsAny<Exception>(() => Invia(1, Xml, "nonesiste"));
        }

        [Fact]
        public void ChiamataErrataMostraUnMessaggio()
        {
            Assert.Equal(1, Main("CLIENTE", "segreta"));
        }

        [Fact]
        public void UnDocumentoDiMoltiPezziArrivaIntegro()
        {
            byte[] casuale = new byte[200000];
            new Random(7).NextBytes(casuale);

            Assert.True(Invia(1, casuale) > 0);
        }

        [Fact]
        public void UnInvioRifiutatoScriveMenoUnoESollevaEccezione()
        {
            AppDomain dominio = Dominio();
            dominio.SetData("conn", conn);

            Assert.ThrowsAny<Exception>(() => dominio.DoCallBack(InviaNomeMaiCaricato));

            Assert.Equal(-1L, Sql("select idsdi from fatture where id = $id", 1));
        }

        [Fact]
        public void UnCaricamentoSempreRifiutatoSiArrende()
        {
            File.WriteAllText(cartella + "ITCLIENTE_mai.zip", "pezzo");
            UniTestDev test = new UniTestDev("CLIENTE", "segreta", ConfigurationManager.AppSettings["urlHub"]);

            Exception ex = Assert.ThrowsAny<Exception>(() => test.UploadFileFatturaPA(cartella + "ITCLIENTE_mai.zip"));

            Assert.Contains("too many retries", ex.Message);
        }
    }
}
