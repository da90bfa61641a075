/*
 * Wraps the hub web-service client for one customer code and password, which are fixed at
 * construction and sent with every call. The six-argument flow calls GetNomeFileZipFatturaPA, then
 * UploadFileFatturaPA to push the zip in offset-tagged chunks whose size adapts to measured speed,
 * then SendElectronicInvoice, which writes the returned id into the caller's SQL through a '#'
 * placeholder. GetElectronicInvoice asks for one id's outcome and writes its message type through
 * the same placeholder. All database writes open their own OleDb connection, with '+' in both
 * connection string and query turned into spaces.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;
using System.IO;
using InviaFatturaTest.com.solutiondocondemand.testfe;


namespace InviaFatturaTest
{
    class UniTestDev
    {
        private readonly string codiceCliente;
        /// <summary>
        /// Encoded with Encoding.Default, so the bytes depend on the machine's default code page;
        /// they are sent unchanged on every hub call.
        /// </summary>
        private readonly byte[] password;

        private SolutionDOC_Hub hub;
        private readonly string urlHub;

        public UniTestDev(string codcli, string pass, string url)
        {
            codiceCliente = codcli;
            password = System.Text.Encoding.Default.GetBytes(pass);
            hub = new SolutionDOC_Hub();
            hub.Url = url;
        }

        

        internal string GetNomeFileZipFatturaPA()
        {
            try
            {
                return hub.GetNomeFileZipFatturaPA(this.codiceCliente, this.password);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {

            }
        }


        internal void UploadFileFatturaPA(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    throw new Exception(string.Format("Impossibile trovare il file [{0}]", path));
                }
                // retry is never reset after a success, so the 50 allowed failures are shared by
                // the whole upload, not counted per chunk.
                int maxRetry = 50;
                int retry = 0;
                // Every 15 chunks the timer restarts after chunk index 0 and the size is
                // recalculated after index 1, so each measurement roughly covers the upload of one
                // chunk.
                int UPLOAD_CHUNK_INTERVAL = 15;
                long pos = 0;
                int chunksCounter = 0;
                DateTime uploadChunkStartTime = DateTime.Now;
                int chunkSize = 16 * 1024;
                long length = new FileInfo(path).Length;
                byte[] chunk = new byte[chunkSize];
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    fs.Position = pos;
                    int bytesToSend;
                    do
                    {
                        bytesToSend = fs.Read(chunk, 0, chunkSize);
                        // A short read means the end of the file: the buffer is cut to the bytes
                        // read so no stale tail is sent, and a read of zero leaves an empty chunk
                        // that ends the loop at the next check.
                        if (bytesToSend != chunk.Length)
                        {
                            chunkSize = bytesToSend;
                            byte[] chunkTmp = new byte[bytesToSend];
                            Array.Copy(chunk, chunkTmp, bytesToSend);
                            chunk = chunkTmp;
                        }
                        if (chunk.Length == 0)
                        {
                            break;
                        }
                        try
                        {
                            // pos is the chunk's byte offset in the file, letting the hub place
                            // each piece; it advances only after a successful call.
                            string ret = hub.UploadFileFatturaPA(this.codiceCliente, this.password, Path.GetFileName(path), chunk, pos);
                            // The hub reports failure as text starting with "error" in any case;
                            // that reply is turned into an exception so the retry path below
                            // handles it.
                            if (ret.ToLower().StartsWith("error", StringComparison.Ordinal))
                            {
                                throw new Exception(ret);
                            }
                            int mod = chunksCounter % UPLOAD_CHUNK_INTERVAL;
                            if (mod == 0)
                                uploadChunkStartTime = DateTime.Now;
                            else if (mod == 1)
                            {
                                // Algoritmo di calcolo della dimensione corretta dei blocchi di Upload automatico
                                //in base alla velocità INTERNET del cliente
                                chunkSize = CalcAndGetChunkSize(chunkSize, uploadChunkStartTime);
                                // The new buffer takes effect from the next read; chunkSize sent
                                // to the calculation is the size of the chunk just uploaded.
                                chunk = new byte[chunkSize];
                            }
                            pos += bytesToSend;
                        }
                        catch (Exception ex)
                        {
                            // Rewinds by the bytes just read so the same range is read and sent
                            // again; the 51st failure (retry already 50) closes the file and
                            // throws with the last error.
                            fs.Position -= bytesToSend;
                            if (retry++ >= maxRetry)
                            {
                                fs.Close();
                                throw new Exception(string.Format("Error occurred during upload, too many retries. \n{0}", ex.ToString()));
                            }
                        }
                        // Failed attempts also advance the counter, which shifts when the timing
                        // and resize steps fall.
                        chunksCounter++;
                    } while (bytesToSend > 0);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Sizes the next chunk to what the link moved in about 800 ms, clamped to 4096..30240
        /// bytes: 16384 bytes in 2000 ms gives 8.192 bytes/ms, times 800 is 6553; in 400 ms it
        /// would be 32768, cut to 30240. A zero duration gives infinity, which clamps to 30240.
        /// </summary>
        private int CalcAndGetChunkSize(int chunkSize, DateTime startTime)
        {
            try
            {
                long maxChunkSize;
                try
                {
                    maxChunkSize = 30240;
                }
                catch (Exception ex)
                {
                    maxChunkSize = 4096;
                }
                double duration = DateTime.Now.Subtract(startTime).TotalMilliseconds;
                double bytePerMillisecond = chunkSize / duration;
                double desiredChunkSize = bytePerMillisecond * 800;
                chunkSize = (int)Math.Min(maxChunkSize, Math.Max(4096, desiredChunkSize));
                return chunkSize;
            }
            catch (Exception ee)
            {
                throw ee;
            }
        }


        internal void GetElectronicInvoice(long idsdi, string connectiondb, string stringasql)
        {
            try
            {
                Auth auth = new Auth()
                {
                    CustomerCode = codiceCliente,
                    Password = password
                };

                ElectronicInvoiceOutcomeFilter filter = new ElectronicInvoiceOutcomeFilter()
                {
                    IdSdi = idsdi,
                    DataFullOutcomes = true // false per avere i dati riassuntivi dell'esito
                };

                // DataFullOutcomes set to true asks for the full outcome data rather than the
                // summary.
                ElectronicInvoiceOutcomeResponse ret = hub.GetElectronicInvoiceOutcomes(auth, filter);

                if (ret.ResultCode == ResultCode.Success)
                {
                    //AGGIORNAMENTO
                    string tipo="";

                    try
                    {
                        // Takes the first outcome's message type; any exception here, such as a
                        // null or empty outcome list, falls back to "AT".
                        tipo= ret.ElectronicInvoiceOutcomes[0].TipoMessaggio.ToString();
                    }
                    catch
                    {
                        tipo="AT";           
                    }

                    string query = stringasql.Replace("#", tipo);
                  
                  
                    // '#' is filled before '+' becomes a space, and the query's own '+' characters
                    // are also turned into spaces.
                    query = query.Replace("+", " ");

                    string conn = connectiondb.Replace("+", " ");
                    try
                    {
                        using (OleDbConnection con = new OleDbConnection(conn))
                        {

                            OleDbCommand command = new OleDbCommand(query, con);
                            con.Open();
                            command.ExecuteNonQuery();
                            con.Close();
                        }
                    }
                    catch
                    {
                        // Database errors are shown, then rethrown, so the caller does not see
                        // success when the row was never updated.
                        string mexERR = "Errore stringa Database: query=" + query + "--- conn=" + conn;
                        MessageBox.Show(mexERR);
                        throw;
                    }            
                    
                    
                }
                else
                {
                    // A non-success result becomes an exception whose text is the hub's messages
                    // joined with ", ", e.g. "msg1, msg2".
                    throw new Exception(string.Join(", ", ret.ResultMessage));
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {

            }
        }


        /// <summary>
        /// Submits the uploaded file by name with signing and an e-mail notice requested, then
        /// records the outcome in the database: the hub's id on success or -1 on failure, via the
        /// '#' placeholder in stringasql.
        /// </summary>
        internal void SendElectronicInvoice(string nomeFile, string connectiondb, string stringasql)
        {
            try
            {
                Auth auth = new Auth();
                auth.CustomerCode = codiceCliente;
                auth.Password = password;

                SendInvoice invioFattura = new SendInvoice()
                {
                    Filename = nomeFile,
                    ToSign = true,
                    paramInfo = new Info()
                    {
                        IdUser = "123",
                        FiscalCode = "RSSMRA80A01G224W",
                        Application = "CLIENT TEST v1.0.0"
                    },
                    paramEmail = new SendEmail
                    {
                        Send = true,
                        Address = new string[] { "assistenza@fornitore.example" }
                    }
                };
              
                SendInvoiceResponse ret = hub.SendElectronicInvoice(auth, invioFattura);

                string msg = string.Empty;

                if (ret.ResultCode == ResultCode.Success)
                {
                    string query = stringasql.Replace("+", " ");

                    // The format-then-strip sequence leaves just ret.IdSdi as text: 12345 becomes
                    // "IdSdi[12345]" and then "12345".
                    string idsdi=string.Format("IdSdi[{0}]", ret.IdSdi);
                    idsdi=idsdi.Replace("IdSdi[","");
                    idsdi=idsdi.Replace("]","");

                    
                    // The replacement runs after '+' has been turned into spaces, so the id text
                    // is inserted unchanged.
                    query = query.Replace("#", idsdi);

                    string conn=connectiondb.Replace("+", " ");

                    try
                    {
                        using (OleDbConnection con = new OleDbConnection(conn))
                        {

                            OleDbCommand command = new OleDbCommand(query, con);
                            con.Open();
                            command.ExecuteNonQuery();
                            con.Close();
                        }
                    }
                    catch
                    {
                        string mexERR = "Errore stringa Database: query="+query + "--- conn=" + conn;
                        MessageBox.Show(mexERR);
                        throw;
                    }

                    // The confirmation is shown only after the database update succeeded; a failed
                    // update has already rethrown.
                    msg = string.Format("IdSdi[{0}] Data[{1}]", ret.IdSdi, ret.DateSdi);
                    
                    MessageBox.Show("INVIATA --- " + msg);

                    // An e-mail error is only reported; the send still counts as done and no
                    // exception follows.
                    if (ret.StatusEmail == StatusEmail.Error)
                    {
                        MessageBox.Show("STATUS EMAIL ERROR");
                    }
                }
                else
                {
                    string query = stringasql.Replace("+", " ");
                    
                    // On failure the placeholder becomes -1; a database error here is shown but
                    // not rethrown, so the exception below always carries the hub's messages
                    // instead.
                    query = query.Replace("#", "-1");
                    string conn = connectiondb.Replace("+", " ");

                    try
                    {
                        using (OleDbConnection con = new OleDbConnection(conn))
                        {

                            OleDbCommand command = new OleDbCommand(query, con);
                            con.Open();
                            command.ExecuteNonQuery();
                            con.Close();
                        }
                    }
                    catch
                    {
                        string mexERR = "Errore stringa Database: query=" + query + "--- conn=" + conn;
                        MessageBox.Show(mexERR);
                    }
                    throw new Exception(string.Join(", ", ret.ResultMessage));
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the hub and database ones above, shows this box and is
                // rethrown to Main, whose six-argument branch has no handler around the call.
                MessageBox.Show("Errore invio");
                throw;
            }
            finally
            {

            }
        }

    }

}
