/*
 * Tests FtpHandler's upload, download and logging against a live FTP server that the whole class
 * shares through FtpServerFixture. Transfers are checked byte for byte. Failures are checked
 * through the 0 return value and the lines written to dorvator.log. Each test relies on that log
 * file being absent when it starts.
 */
using System.IO;
using Xunit;
using static DorvaTor.Tests.FtpServerFixture;

namespace DorvaTor.Tests
{
    public class FtpHandlerTests : IClassFixture<FtpServerFixture>
    {
        /// <summary>
        /// This is a relative path, so it resolves against the test run's working directory, and
        /// the tests read FtpHandler's log from there.
        /// </summary>
        private const string LogFile = "dorvator.log";
        private readonly FtpServerFixture ftp;

        public FtpHandlerTests(FtpServerFixture ftp)
        {
            this.ftp = ftp;
            // xUnit builds a new instance for each test, so deleting the file here gives every
            // test an empty log. File.Delete does nothing when the file is absent.
            File.Delete(LogFile);
        }

        [Fact]
        public void EnviarArquivoFTP_LeavesTheSameBytesOnTheServer()
        {
            var arquivo = Path.Combine(ftp.Local, "envio.bin");
            // The bytes include 0, 255 and a CR LF pair, so any text-mode conversion or truncation
            // during transfer would make the byte comparison fail.
            File.WriteAllBytes(arquivo, new byte[] { 0, 1, 2, 255, 13, 10 });

            // A return of 1 means success, and the upload is confirmed by reading the server's
            // Pasta folder directly.
            Assert.Equal(1, FtpHandler.EnviarArquivoFTP(arquivo, ftp.Url + "envio.bin", Usuario, Senha));
            Assert.Equal(File.ReadAllBytes(arquivo), File.ReadAllBytes(Path.Combine(ftp.Pasta, "envio.bin")));
        }

        [Fact]
        public void BaixarArquivoFTP_SavesTheSameBytesLocally()
        {
            var conteudo = new byte[] { 9, 8, 7, 0, 10, 13 };
            File.WriteAllBytes(Path.Combine(ftp.Pasta, "baixa.bin"), conteudo);
            var arquivo = Path.Combine(ftp.Local, "baixa.bin");

            Assert.Equal(1, FtpHandler.BaixarArquivoFTP(ftp.Url + "baixa.bin", arquivo, Usuario, Senha));
            Assert.Equal(conteudo, File.ReadAllBytes(arquivo));
        }

        [Fact]
        public void Log_CreatesTheFileThenAppendsLines()
        {
            FtpHandler.Log("primeira", "a.txt", "ftp://h/a.txt", "Metodo");
            FtpHandler.Log("segunda", "b.txt", "ftp://h/b.txt", "Metodo");

            var linhas = File.ReadAllLines(LogFile);
            Assert.Equal(2, linhas.Length);
            // Only the first line is checked in full: the level, method and a timestamp shaped
            // 00/00/0000 00:00:00, then the message, file and URL, each in its own brackets.
            Assert.Matches(@"^\[ERROR\]\[METHOD: Metodo\]\[\d{2}/\d{2}/\d{4} \d{2}:\d{2}:\d{2}\]\[Message: primeira\]\[File: a\.txt\]\[URL: ftp://h/a\.txt\]$", linhas[0]);
        }

        [Fact]
        public void EmptyArgument_ReturnsZeroAndLogsNothing()
        {
            // An empty password or an empty local path must give 0 and write no log line.
            Assert.Equal(0, FtpHandler.EnviarArquivoFTP("x", ftp.Url + "x", Usuario, ""));
            Assert.Equal(0, FtpHandler.BaixarArquivoFTP(ftp.Url + "x", "", Usuario, Senha));
            Assert.False(File.Exists(LogFile));
        }

        [Fact]
        public void WrongPassword_ReturnsZeroAndLogsMethodAndUrl()
        {
            var arquivo = Path.Combine(ftp.Local, "senha.bin");
            File.WriteAllText(arquivo, "x");
            var url = ftp.Url + "senha.bin";

            Assert.Equal(0, FtpHandler.EnviarArquivoFTP(arquivo, url, Usuario, "errada"));
            // Assert.Single requires exactly one log line for the failed upload.
            var linha = Assert.Single(File.ReadAllLines(LogFile));
            Assert.Contains("[METHOD: EnviarArquivoFTP]", linha);
            Assert.EndsWith($"[URL: {url}]", linha);
        }

        [Fact]
        public void MissingRemoteFile_ReturnsZeroLeavesNoLocalFileAndLogs()
        {
            var arquivo = Path.Combine(ftp.Local, "ausente.bin");

            Assert.Equal(0, FtpHandler.BaixarArquivoFTP(ftp.Url + "ausente.bin", arquivo, Usuario, Senha));
            // A failed download must not leave an empty or partial local file behind.
            Assert.False(File.Exists(arquivo));
            Assert.Contains("[METHOD: BaixarArquivoFTP]", Assert.Single(File.ReadAllLines(LogFile)));
        }
    }
}
