/*
 * Runs one of three command-line modes chosen by argument count, each talking to the hub at the
 * urlHub app setting through a UniTestDev built from customer code and password. Six arguments zip
 * one document under a name the hub supplies, upload that zip, then send it and record the
 * returned id through the caller's SQL. Five arguments fetch the outcome for one given idsdi and
 * write it through the caller's SQL. Four arguments read every positive idsdi from a table and
 * fetch and store each outcome in turn; any other count only shows an error box.
 */
using InviaFatturaTest.com.solutiondocondemand.testfe;
using System;
using System.Configuration;
using System.Data.OleDb;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace InviaFatturaTest
{
    class Program
    {
        static void Main(string[] args)
        {
          

            if (args.Length == 6)
            {
                string codicecliente = args[0];
                string passwd = args[1];
                // percorsoTemp is joined directly to the zip name, so it must already end with a
                // folder separator (for example "C:\tmp\"); a null value becomes an empty string,
                // which puts the zip in the working folder.
                string percorsoTemp = args[2] == null ? "" : args[2];
                string connectiondb = args[3];
                string pathdoc = args[4];
                string stringasql = args[5];
                //------------------------------------------------

                string filename = pathdoc.Substring(pathdoc.LastIndexOf('\\') + 1);
                // Splits pathdoc at its last backslash: "C:\docs\inv.xml" gives path "C:\docs\"
                // and filename "inv.xml"; pathdoc must contain a backslash, or Remove(-1) throws.
                string path =pathdoc.Remove(pathdoc.LastIndexOf('\\'))+"\\";

                string url = ConfigurationManager.AppSettings["urlHub"];
                UniTestDev test = new UniTestDev(codicecliente, passwd, url);

                // The hub chooses the zip name, so this call must come before the zip is created,
                // and the same percorsoTemp + nomefile is reused for the upload and passed to the
                // send.
                string nomefile = test.GetNomeFileZipFatturaPA();

               //-----------------------------------------
                using (FileStream zipToOpen = new FileStream(percorsoTemp + nomefile, FileMode.Create))
                {
                    // Both usings close before the upload, so the zip is complete on disk when it
                    // is read back in chunks.
                    using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                    {
                        // The entry keeps only the bare file name, with no folders inside the
                        // archive.
                        archive.CreateEntryFromFile(path+filename, filename);
                    }
                }

               //------------------------------------------
                test.UploadFileFatturaPA(percorsoTemp + nomefile);

               //------------------------------------------ SendElectronicInvoice
                test.SendElectronicInvoice(nomefile,connectiondb, stringasql);
            }
            else if (args.Length == 5)
            {   
                //è stato premuto ESITI
                string codicecliente = args[0];
                string passwd = args[1];
                long idsdi = Convert.ToInt64(args[2]);
                string connectiondb = args[3];
                string stringasql= args[4];
                //-------------------------------------------------

                string url = ConfigurationManager.AppSettings["urlHub"];
                UniTestDev test = new UniTestDev(codicecliente, passwd, url);

                test.GetElectronicInvoice(idsdi, connectiondb, stringasql);
            }
            else if (args.Length == 4)
            {   //è stato premuto AGIORNA
               //inizializzazioni
                string codicecliente = args[0];
                string passwd = args[1];
                string connectiondb=args[2];
                string tab=args[3];

                //-------------------------------------------------
                string stringasql="update "+tab+ " set esitosdi='#' where idsdi=@";

                //string query cercidsdi dalla tabella
                string stringasql2="select  idsdi  from "+tab+" where idsdi > 0";

                //prendo gli idsdi dalla tabella e rilancio GetElectronicInvoice for each
                string url = ConfigurationManager.AppSettings["urlHub"];

                //-------------------

                //valorizzo l'array
                string conn = connectiondb.Replace("+", " ");
                
                try
                {
                    using (OleDbConnection con = new OleDbConnection(conn))
                    {

                        OleDbCommand command = new OleDbCommand(stringasql2, con);
                        con.Open();
                        OleDbDataReader rdr = command.ExecuteReader();
                        while (rdr.Read())
                        {
                            // A fresh UniTestDev, with its own hub client, is built for every row.
                            UniTestDev test = new UniTestDev(codicecliente, passwd, url);
                            long idsdi = Convert.ToInt64(rdr["IDSDI"]);
                            // Each update opens its own second connection while this reader is
                            // still open on the first.
                            // A failed row is reported with its own error and the loop goes on.
                            try
                            {
                                test.GetElectronicInvoice(idsdi, connectiondb, stringasql.Replace("@", idsdi.ToString()));
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Errore IdSdi[" + idsdi + "]: " + ex.Message);
                            }
 
                        }
                        con.Close();
                    }
                }
                catch
                {
                    string mexERR = "Errore stringa Database: query=" + stringasql2 + "--- conn=" + conn;
                    MessageBox.Show(mexERR);
                }
              
            }
            else
                MessageBox.Show("Chiamata al metodo errata");
        }


    }
}
