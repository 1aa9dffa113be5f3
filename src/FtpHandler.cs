/*
 * Uploads a local file to an FTP URL or downloads an FTP URL to a local path with the given user
 * name and password, reporting the outcome as 1 for success or 0 for failure instead of throwing.
 * Both transfer methods return 0 with no network call when any argument is null or empty. They
 * pass any caught exception's message to Log, which appends one error line to a file resolved
 * against the current working directory. Log discards its own errors, so a failed log write never
 * reaches the transfer's caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DorvaTor
{
    public static class FtpHandler
    {
        public static int EnviarArquivoFTP(string arquivo, string url, string usuario, string senha)
        {
            // A null or empty argument returns 0 without writing anything to the log.
            if (string.IsNullOrEmpty(arquivo) || string.IsNullOrEmpty(url) || string.IsNullOrEmpty(usuario) || string.IsNullOrEmpty(senha))
                return 0;
            
            try
            {
                var ftpRequest = WebRequest.Create(url);
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.Credentials = new NetworkCredential(usuario, senha);

                // The whole file is read into memory first so ContentLength can be set to its
                // exact byte count; a missing file throws here and is logged.
                var buffer = File.ReadAllBytes(arquivo);

                ftpRequest.ContentLength = buffer.Length;

                using (var stream = ftpRequest.GetRequestStream())
                    stream.Write(buffer, 0, buffer.Length);

                // The upload is only confirmed once GetResponse returns without throwing; only
                // then is 1 returned.
                using (var ftpResponse = (FtpWebResponse) ftpRequest.GetResponse())
                    return 1;
            }
            catch (Exception e)
            {
                Log(e.Message, arquivo, url, nameof(EnviarArquivoFTP));
                return 0;
            }
        }

        public static int BaixarArquivoFTP(string url, string arquivo, string usuario, string senha)
        {
            if (string.IsNullOrEmpty(arquivo) || string.IsNullOrEmpty(url) || string.IsNullOrEmpty(usuario) || string.IsNullOrEmpty(senha))
                return 0;
            
            try
            {
                var ftpRequest = (FtpWebRequest)WebRequest.Create(url);
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpRequest.Credentials = new NetworkCredential(usuario, senha);
                
                // The local file is created or truncated when the streams open, before the null
                // check on the response stream.
                using (var ftpResponse = (FtpWebResponse)ftpRequest.GetResponse())
                using (var responseStream = ftpResponse.GetResponseStream())
                using (var fileStream = new FileStream(arquivo, FileMode.Create))
                    if (responseStream != null)
                    {
                        responseStream.CopyTo(fileStream);
                        return 1;
                    }
                    else
                    {
                        Log("Resposta do stream nula", arquivo, url, nameof(BaixarArquivoFTP));
                        return 0;
                    }
            }
            catch(Exception e)
            {
                Log(e.Message, arquivo, url, nameof(BaixarArquivoFTP));
                return 0;
            }
        }
        
        public static void Log(string message, string arquivo, string url, string method)
        {
            try
            {
                const string fileName = "dorvator.log";

                // An existing log is appended to and a missing one created; each line carries a
                // local timestamp such as 05/03/2024 14:07:09.
                using (FileStream fs = File.Exists(fileName) ? new FileStream(fileName, FileMode.Append, FileAccess.Write) : File.Create(fileName))
                using(var writer = new StreamWriter(fs, Encoding.UTF8))
                    writer.WriteLine($"[ERROR][METHOD: {method}][{DateTime.Now:dd/MM/yyyy HH:mm:ss}][Message: {message}][File: {arquivo}][URL: {url}]");
            }
            catch
            {
                // ignored
            }
        }
    }
}
