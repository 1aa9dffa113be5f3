/*
 * Gives each test class one FTP server by creating the served and local folders under a new temp
 * directory and reserving a port. It then launches the server process and blocks until that port
 * accepts connections. Dispose stops the process and removes the whole temp tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DorvaTor.Tests
{
    // Starts Debian's pyftpdlib on loopback on a free port, serving Pasta; Local holds the tests' own files.
    public sealed class FtpServerFixture : IDisposable
    {
        public const string Usuario = "dorvator";
        public const string Senha = "segredo";

        private readonly string raiz = Directory.CreateTempSubdirectory("dorvator").FullName;
        public string Pasta => Path.Combine(raiz, "ftp");
        public string Local => Path.Combine(raiz, "local");
        public string Url { get; }
        private readonly Process servidor;

        public FtpServerFixture()
        {
            Directory.CreateDirectory(Pasta);
            Directory.CreateDirectory(Local);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var porta = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Binding to port 0 lets the OS pick a free port, and the listener is stopped so the
            // server can bind it.
            listener.Stop();

            servidor = Process.Start("/usr/bin/python3",
                $"-m pyftpdlib -i 127.0.0.1 -p {porta} -w -u {Usuario} -P {Senha} -d {Pasta}");
            Url = $"ftp://127.0.0.1:{porta}/";

            // Polls every 100 ms. The exception filter lets the SocketException escape once 100
            // retries have failed or the server process has exited, so a broken server fails the
            // fixture instead of hanging it.
            for (var tentativa = 0; ; tentativa++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", porta))
                        return;
                }
                catch (SocketException) when (tentativa < 100 && !servidor.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Waiting for exit after Kill lets the process release the served folder before it is
            // deleted.
            servidor.Kill();
            servidor.WaitForExit();
            servidor.Dispose();
            Directory.Delete(raiz, true);
        }
    }
}
