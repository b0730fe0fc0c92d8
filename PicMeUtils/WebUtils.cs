using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace PicMeUtils
{
    /// <summary>
    /// Downloads, uploads and calls to the PicMe service.
    /// </summary>
    public static class WebUtils
    {
        /// <summary>
        /// Progress of an upload: bytesSent counts every transfer of the batch so far.
        /// </summary>
        public delegate void WebStatusUpdate(int totalBytesToTransfer, int totalBytesCompleted, int totalBytesInCurrentTransfer,
            int completeBytesInCurrentTransfer, int bytesSent);

        private const int ChunkSize = 16384;

        /// <summary>
        /// The bytes at an http or file URL, or null when they cannot be had.
        /// </summary>
        public static byte[] GetBytesFromUrl(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                    return client.DownloadData(url);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool PostBytesToURL(byte[] bytes, string url)
        {
            bool cancel = false;
            return PostBytesToURL(bytes, url, bytes.Length, 0, null, ref cancel);
        }

        /// <summary>
        /// POSTs the raw bytes to url in chunks, reporting each one; countNow is what earlier
        /// transfers of the batch have sent. True when the server answers 200; false on failure
        /// or when cancel is seen set between chunks.
        /// </summary>
        public static bool PostBytesToURL(byte[] bytes, string url, int totalBytes, int countNow,
            WebStatusUpdate statusDelegate, ref bool cancel)
        {
            HttpWebRequest request = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                request.ContentLength = bytes.Length;
                request.AllowWriteStreamBuffering = false;
                using (Stream stream = request.GetRequestStream())
                {
                    for (int sent = 0; sent < bytes.Length; )
                    {
                        if (cancel)
                        {
                            request.Abort();
                            return false;
                        }
                        int n = Math.Min(ChunkSize, bytes.Length - sent);
                        stream.Write(bytes, sent, n);
                        sent += n;
                        if (statusDelegate != null)
                            statusDelegate(totalBytes, countNow, bytes.Length, sent, countNow + sent);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Calls func on the PicMe service: a POST to url?func=func whose form-urlencoded body
        /// holds every argument, plus authEmail and authPW when they are not null. Arguments are
        /// always encoded, as a form body must be, so encode changes nothing.
        /// </summary>
        public static WebResponse MakeRequest(string url, string func, SortedList<string, string> args,
            string email, string password, bool encode)
        {
            StringBuilder body = new StringBuilder();
            if (args != null)
                foreach (KeyValuePair<string, string> arg in args)
                    AddField(body, arg.Key, arg.Value);
            if (email != null) AddField(body, "authEmail", email);
            if (password != null) AddField(body, "authPW", password);
            byte[] data = Encoding.UTF8.GetBytes(body.ToString());

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "?func=" + WebUtility.UrlEncode(func));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            return request.GetResponse();
        }

        private static void AddField(StringBuilder body, string name, string value)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(WebUtility.UrlEncode(name)).Append('=').Append(WebUtility.UrlEncode(value));
        }
    }
}
