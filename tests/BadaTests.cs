/*
 * Tests Bada against a local HttpListener: the constructor picks a free loopback port, starts the
 * listener and serves requests on a background task until Dispose closes it. xUnit builds a new
 * instance per test, so each test gets its own server and a fresh temp folder as log path. Tests
 * then check return codes, files, returned text and log contents.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BadaLib.Tests
{
    public class BadaTests : IDisposable
    {
        private const string TESTO = "Ciao da BadaLib";
        private readonly HttpListener _loServer = new HttpListener();
        private readonly string _lsUrl;
        private readonly string _lsCartella = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public BadaTests()
        {
            // porta libera su 127.0.0.1
            TcpListener loPorta = new TcpListener(IPAddress.Loopback, 0);
            loPorta.Start();
            _lsUrl = String.Format("http://127.0.0.1:{0}/", ((IPEndPoint)loPorta.LocalEndpoint).Port);
            loPorta.Stop();

            _loServer.Prefixes.Add(_lsUrl);
            _loServer.Start();
            Task.Run(() => Servi());
        }

        // risponde con TESTO su /testo.txt, 404 altrove; termina quando il server viene chiuso
        private void Servi()
        {
            while (true)
            {
                // GetContext blocks until a request arrives; once Dispose closes the listener it
                // throws, which is what ends the loop.
                HttpListenerContext loContesto = _loServer.GetContext();
                if (loContesto.Request.Url.AbsolutePath == "/testo.txt")
                {
                    byte[] loDati = Encoding.UTF8.GetBytes(TESTO);
                    loContesto.Response.OutputStream.Write(loDati, 0, loDati.Length);
                }
                else
                {
                    // Any other path, such as manca.txt in the error test, gets a 404 with an
                    // empty body.
                    loContesto.Response.StatusCode = 404;
                }
                loContesto.Response.Close();
            }
        }

        private string Log()
        {
            return File.ReadAllText(Path.Combine(_lsCartella, "BadaLib.log"));
        }

        public void Dispose()
        {
            _loServer.Close();
        }

        [Fact]
        public void DownloadFile_ScriveIlFileInUnaCartellaNuova()
        {
            string lsFile = Path.Combine(_lsCartella, "nuova", "testo.txt");

            // The nuova subfolder does not exist yet, so a result of 1 here also shows the method
            // created it.
            Assert.Equal(1, Bada.DownloadFile(_lsUrl + "testo.txt", lsFile, _lsCartella));
            Assert.Equal(TESTO, File.ReadAllText(lsFile));
            Assert.Contains("DownloadFile : File scaricato in " + lsFile, Log());
        }

        [Fact]
        public void DownloadContentString_RitornaIlTesto()
        {
            string lsTesto = null;

            Assert.Equal(1, Bada.DownloadContentString(_lsUrl + "testo.txt", ref lsTesto, _lsCartella));
            Assert.Equal(TESTO, lsTesto);
            // SecurityProtocol is process-wide static state, so this checks the value left by the
            // call.
            Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);
        }

        [Fact]
        public void Errori_RitornanoZeroELoggano()
        {
            string lsTesto = "vecchio";
            string lsLogCorrente = Path.Combine(Environment.CurrentDirectory, "BadaLib.log");

            Assert.Equal(0, Bada.DownloadFile(_lsUrl + "manca.txt", Path.Combine(_lsCartella, "manca.txt"), _lsCartella));
            Assert.Equal(0, Bada.DownloadContentString(_lsUrl + "manca.txt", ref lsTesto, _lsCartella));
            // On failure the ref argument is overwritten with an empty string, not left as
            // vecchio.
            Assert.Equal("", lsTesto);
            string lsLog = Log();
            Assert.Contains("ERRORE DownloadFile: ", lsLog);
            Assert.Contains("ERRORE DownloadContentString: ", lsLog);

            // senza logPath non scrive log
            Assert.Equal(0, Bada.DownloadContentString(_lsUrl + "manca.txt", ref lsTesto, ""));
            Assert.False(File.Exists(lsLogCorrente));
        }
    }
}
