using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Evvonex.Base.Utils
{
    /// <summary>
    /// ftp utils
    /// </summary>
    public class BfFtpUtils
    {
        /// <summary>
        /// 1 MiB copy buffer, allocated once per transfer.
        /// </summary>
        private const int BUF_SIZE = 1048576;
        private const string FTP_URL_FMT = "ftp://{0}:{1}";
        private const string DOWN_URL_FMT = "ftp://{0}:{1}@{2}:{3}/{4}";
        private const string FtpUrlFmt = @"(ftp://)?(?<host>[\w-\.]+)(:(?<port>\d+))?";
        private readonly NetworkCredential ftpCredential;
        private static readonly Regex s_UrlReg = new Regex(FtpUrlFmt, RegexOptions.Compiled);
        public BfFtpUtils(string url, string user, string pwd)
        {
            // The match is unanchored, so the first host-like run in url is taken; with no match
            // the host is empty.
            Match m = s_UrlReg.Match(url);
            string host = m.Groups["host"].Value;
            if (!int.TryParse(m.Groups["port"].Value, out int fptport))
            {
                fptport = 21;
            }
            BfUriBuilder uriBuilder = new BfUriBuilder
            {
                Scheme = "ftp",
                Host = host,
                Port = fptport
            };
            FtpUrl = uriBuilder.Uri;
            ftpCredential = new NetworkCredential(user, pwd);
        }

        public Uri FtpUrl { get; }

        private FtpWebRequest CreateFtpRequest(string path)
        {
            // The path is resolved against FtpUrl by relative-URI rules; an absolute URI here
            // would replace the base, host included.
            FtpWebRequest result = (FtpWebRequest)WebRequest.Create(new Uri(FtpUrl, path));
            result.UseBinary = true;
            // KeepAlive false closes the control connection after each request, and UseBinary
            // stops line endings in file contents from being converted.
            result.KeepAlive = false;
            result.Credentials = ftpCredential;
            return result;
        }
        public string BuildFtpUrl(string path)
        {
            // User and password are escaped so characters such as '@' or ':' cannot break the
            // authority part; path is inserted unescaped.
            return string.Format(DOWN_URL_FMT, Uri.EscapeDataString(ftpCredential.UserName), Uri.EscapeDataString(ftpCredential.Password), FtpUrl.Host, FtpUrl.Port, path);
        }
        public void Upload(string filefullpath, FileInfo file)
        {
            FtpWebRequest request = CreateFtpRequest(filefullpath);
            request.Method = "STOR";
            // The upload length is announced from the local file before any data is sent.
            request.ContentLength = file.Length;
            using (FileStream contentStream = file.OpenRead())
            {
                using (Stream ftpStream = request.GetRequestStream())
                {
                    byte[] buffer = new byte[BUF_SIZE];
                    // Copies until Read returns 0, writing only the bytes actually read, so the
                    // last short chunk is not padded.
                    for (int size = contentStream.Read(buffer, 0, buffer.Length); size > 0; size = contentStream.Read(buffer, 0, buffer.Length))
                    {
                        ftpStream.Write(buffer, 0, size);
                    }
                }
            }
        }

        public void DownLoad(string filefullpath, FileInfo file)
        {
            FtpWebRequest request = CreateFtpRequest(filefullpath);
            request.Method = "RETR";
            // The local file is created or truncated before the request is sent, so a failed
            // download leaves it empty or partial.
            using (FileStream contentStream = file.Create())
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream ftpStream = response.GetResponseStream())
                    {
                        byte[] buffer = new byte[BUF_SIZE];
                        for (int size = ftpStream.Read(buffer, 0, buffer.Length); size > 0; size = ftpStream.Read(buffer, 0, buffer.Length))
                        {
                            contentStream.Write(buffer, 0, size);
                        }
                    }
                }
            }
        }
        public void RemoteDelete(string filefullpath)
        {
            FtpWebRequest request = CreateFtpRequest(filefullpath);
            request.Method = "DELE";
            // GetResponse sends the command and throws WebException on an error reply; the
            // response itself is only disposed.
            using (WebResponse response = request.GetResponse()) { response.Close(); }
        }
        public long RemoteFileSize(string filefullpath)
        {
            FtpWebRequest request = CreateFtpRequest(filefullpath);
            request.Method = "SIZE";
            using (WebResponse response = request.GetResponse())
            {
                // The size from the SIZE reply is exposed as ContentLength.
                return response.ContentLength;
            }
        }

        public void RemoteMakeDir(string path)
        {
            FtpWebRequest request = CreateFtpRequest(path);
            request.Method = "MKD";
            using (WebResponse response = request.GetResponse()) { response.Close(); }
        }

        public bool RemoteDirExists(string path)
        {
            // With a trailing slash the request changes into the folder first, which fails only
            // when the folder is missing, so an empty folder counts as existing.
            FtpWebRequest request = CreateFtpRequest(path.TrimEnd('/') + "/");
            request.Method = "NLST";
            try
            {
                using (WebResponse response = request.GetResponse()) { response.Close(); }
                return true;
            }
            catch (WebException)
            {
                // Any WebException counts as missing, login or connection failures included; other
                // exceptions propagate.
                return false;
            }
        }

        public string[] RemoteFileList(string path)
        {
            try
            {
                FtpWebRequest request = CreateFtpRequest(path);
                request.Method = "NLST";
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string line = reader.ReadLine();
                        while (line != null)
                        {
                            // NLST returns one name per line; names are kept exactly as the server
                            // sends them.
                            list.Add(line);
                            line = reader.ReadLine();
                        }
                    }
                }
                return list.ToArray();
            }
            catch
            {
                // Any failure gives an empty array, so a missing folder and an empty one look the
                // same.
                return new string[0];
            }
        }
    }
}
