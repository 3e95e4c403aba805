using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace BadaLib
{
    public class Bada
    {
        private const string LOG_FILE = "BadaLib.log";
        private const string CRLF = "\r\n";
        private static string _logPath = "";

        public static int DownloadFile(string url, string pathFile, string logPath)
        {
            // Returns 1 only when a non-empty body was written and the file exists afterwards. An
            // exception or an empty body returns 0.
            int iEsito = 0;
            // The log folder is kept in a static field, so each call replaces it for all later log
            // writes.
            _logPath = logPath;

            // Must run before the request. It sets the process-wide protocol to TLS 1.2 only, for
            // every later connection.
            AbilitaProtocolli();

            WebClient loWebClient = new WebClient();


            try
            {
                // Crea la directory di destinazione se non esiste
                string lsDirectory = Path.GetDirectoryName(pathFile);
                // A bare file name has no directory part, so the file is written to the current
                // directory.
                if (!String.IsNullOrEmpty(lsDirectory))
                {
                    Directory.CreateDirectory(lsDirectory);
                }

                // scarica il file
                byte[] loData = loWebClient.DownloadData(url);

                // lo scrive nel path di destinazione
                if (loData != null && loData.Length > 0)
                {
                    // An empty body leaves any existing file untouched. Delete does nothing when
                    // the file is absent.
                    File.Delete(pathFile);
                    File.WriteAllBytes(pathFile, loData);

                    // se il file esiste ritorna esito positivo
                    if (File.Exists(pathFile))
                    {
                        iEsito = 1;
                        Logga(String.Format("DownloadFile : File scaricato in {0}", pathFile));
                    }
                }
            }
            catch (Exception ex)
            {
                Logga("ERRORE DownloadFile: " + ex.Message);
            }
            finally
            {
                try
                {
                    loWebClient.Dispose();
                    loWebClient = null;
                }
                catch { }
            }

            return iEsito;
        }

        /// <summary>
        /// Scarica il contenuto URL come stringa
        ///
        /// Parametri:
        /// url : indirizzo URL del contenuto da scaricare come stringa
        /// resString : stringa elabotata in param di ritorno
        /// logPath : path di creazione del file di log
        ///
        /// Output: 1 in caso di esito positivo, 0 in caso di esito non positivo  
        /// </summary>
        public static int DownloadContentString(string url, [MarshalAs(UnmanagedType.AnsiBStr)] ref string resString, string logPath)
        {
            int iEsito = 0;
            // Cleared first so the caller gets an empty string whenever 0 is returned.
            resString = "";
            _logPath = logPath;

            AbilitaProtocolli();

            WebClient loWebClient = new WebClient();

            try
            {
                resString = loWebClient.DownloadString(url);
                iEsito = 1;
                Logga(String.Format("DownloadContentString : Contenuto scaricato: {0}", resString));
            }
            catch (Exception ex)
            {
                resString = "";
                Logga("ERRORE DownloadContentString: " + ex.Message);
            }
            finally
            {
                try
                {
                    loWebClient.Dispose();
                    loWebClient = null;
                }
                catch { }
            }

            return iEsito;
        }

        private static void Logga(string log)
        {
            try
            {
                // An empty or whitespace path turns logging off. Write errors are swallowed, so
                // logging never makes a download fail.
                if (!String.IsNullOrWhiteSpace(_logPath))
                {
                    Directory.CreateDirectory(_logPath);
                    File.AppendAllText(Path.Combine(_logPath, LOG_FILE), log + CRLF);
                }
            }
            catch { }
        }

        private static void AbilitaProtocolli()
        {
            try
            {
                // serve per il protocollo TLS 1.2
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
    			Logga("ERRORE AbilitaProtocolli: " + ex.Message);
			}
		}
    }
}
