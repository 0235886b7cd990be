/*
 * Sends HTTP GET and POST requests with HttpWebRequest and returns the response body as UTF-8
 * text. The public send methods never throw: on any exception they put its message in msg and
 * return "-1", and on success msg is empty, so callers tell failure apart by msg. The shorter
 * overloads fill in defaults (no headers, JSON content type) and end in the full overloads, which
 * build the request, get the response and read it through one shared helper. The file also holds
 * content-type strings and an absolute-address check.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;

namespace Evvonex.Base.Utils
{
    public static class WebContentType
    {
        private static string Utf8 { get; } = "charset=utf-8";
        public static string Josn { get; } = "application/json;" + Utf8;
        public static string Urlencoded { get; } = "application/x-www-form-urlencoded;" + Utf8;
        public static string Xml { get; } = "application/xml;" + Utf8;
    }

    public static class BfWebUtil
    {
        const string ERRSTR = "-1";

        public static string SendHttpGetRequest(out string msg, string url)
        {
            return SendHttpGetRequest(out msg, url, null);
        }

        public static string SendHttpGetRequest(out string msg, string url, WebHeaderCollection headers)
        {
            try
            {
                msg = string.Empty;
                return ReadResponse(CreateGetHttpResponse(url, headers));
            }
            catch (Exception e)
            {
                msg = e.Message;
                return ERRSTR;
            }
        }

        public static string SendHttpPostRequest(out string msg, string url, string input)
        {
            return SendHttpPostRequest(out msg, url, input, WebContentType.Josn);
        }

        public static string SendHttpPostRequest(out string msg, string url, string input, string contentType)
        {
            return SendHttpPostRequest(out msg, url, input, contentType, null);
        }

        public static string SendHttpPostRequest(out string msg, string url, string input, string contentType, WebHeaderCollection headers)
        {
            try
            {
                msg = string.Empty;
                return ReadResponse(CreatePostHttpResponse(url, input, contentType, headers));
            }
            catch (Exception e)
            {
                msg = e.Message;
                return ERRSTR;
            }
        }

        public static bool IsUrl(string url)
        {
            try
            {
                if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private static HttpWebResponse CreatePostHttpResponse(string url, string input, string contentType, WebHeaderCollection headers)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = contentType;
            // The length starts at zero so that an empty or null body sends no request stream at
            // all. It is then set from the UTF-8 byte count, not the character count, so "é"
            // counts as 2.
            request.ContentLength = 0;

            byte[] postData = null;
            if (!string.IsNullOrEmpty(input))
            {
                postData = Encoding.UTF8.GetBytes(input);
                request.ContentLength = postData.Length;
            }

            if (headers != null && headers.Count > 0)
            {
                // Headers are copied one key at a time into the request's existing collection
                // rather than replacing it.
                foreach (var key in headers.AllKeys)
                {
                    request.Headers[key] = headers[key];
                }
            }

            // The body is written only after all headers are set, because HttpWebRequest does not
            // allow header changes once the request stream is opened.
            if (request.ContentLength > 0)
            {
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(postData, 0, postData.Length);
                }
            }

            return request.GetResponse() as HttpWebResponse;
        }

        public static HttpWebResponse CreateGetHttpResponse(string url, WebHeaderCollection headers)
        {
            HttpWebRequest request = null;
            // For https addresses this assigns the static ServicePointManager callback, which
            // applies to every later request in the process, not only this one.
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                request = WebRequest.Create(url) as HttpWebRequest;

            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }

            request.Method = "GET";
            if (headers != null && headers.Count > 0)
            {
                // Unlike the POST path, the caller's collection replaces the request's headers
                // outright.
                request.Headers = headers;
            }
            return request.GetResponse() as HttpWebResponse;
        }

        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a certificate only when the platform found no policy errors.
            return errors == SslPolicyErrors.None;
        }

        private static string ReadResponse(HttpWebResponse webresponse)
        {
            // Always decodes as UTF-8, whatever charset the response declares.
            using (Stream respStream = webresponse.GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(respStream, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
