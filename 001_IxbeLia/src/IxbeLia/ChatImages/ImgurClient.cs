/*
 * Sends and fetches pictures over HTTP. Send builds a multipart body by hand, streams it in 64 KiB
 * chunks while reporting progress and polling for cancellation, and reads the link, id and delete
 * hash from Imgur's JSON reply. Delete removes an upload by its delete hash. Download fetches any
 * URL into memory under a byte cap. All three turn a WebException into an
 * InvalidOperationException whose message comes from Describe.
 */
using System; // Action, Func, Uri
using System.IO; // Stream
using System.Net; // HttpWebRequest
using System.Text; // Encoding
using IxbeLia.Core;
using Newtonsoft.Json.Linq;

namespace IxbeLia.ChatImages
{
    // The one place the chat images touch the network: uploading a picture to Imgur, deleting one,
    // and downloading the ones people post back. Plain HttpWebRequest.
    internal static class ImgurClient
    {
        /// <summary>
        /// Sent in the Authorization header as "Client-ID &lt;value&gt;" on both upload and delete.
        /// </summary>
        private const string ClientId = "YOUR_IMGUR_CLIENT_ID";
        /// <summary>Where pictures are uploaded.</summary>
        [Setting("ImgurApiUrl")] public static string ApiUrl = "https://api.imgur.com/3/image";

        // A browser signature; downloads from imgur.com use the same one.
        internal const string UserAgent = "Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:128.0) Gecko/20100101 Firefox/128.0";

        /// <summary>
        /// Runs before the class is first used, so every request here can negotiate TLS 1.2. OR-ing
        /// the flag keeps whatever protocols were already enabled.
        /// </summary>
        static ImgurClient()
        {
            // TLS 1.2 has to be asked for explicitly on .NET Framework
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol |
                                                   SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Send's result, filled from the "data" object of Imgur's reply.
        /// </summary>
        internal sealed class Upload
        {
            public string Link;         // https://i.imgur.com/<id><ext>
            public string Id;
            public string DeleteHash;   // what Delete takes
        }

        public static Upload Send(byte[] data, string fileName, string contentType,
                                  Action<float> progress, Func<bool> cancelled)
        {
            // A fresh GUID for each upload makes it unlikely that the boundary text also occurs
            // inside the picture bytes.
            string boundary = "----IxbeLia" + Guid.NewGuid().ToString("N");

            // multipart/form-data by hand: the one part is the picture.
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\n" +
                "Content-Disposition: form-data; name=\"image\"; filename=\"" + fileName.Replace("\"", "") + "\"\r\n" +
                "Content-Type: " + contentType + "\r\n\r\n");
            // The leading CRLF ends the picture part, and the trailing "--" after the boundary
            // closes the whole body.
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(ApiUrl);
            request.Method      = "POST";
            request.UserAgent   = UserAgent;
            request.Headers["Authorization"] = "Client-ID " + ClientId;
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            // With write buffering off, this must equal exactly the bytes written below: head,
            // every data chunk, then tail.
            request.ContentLength = head.Length + data.Length + tail.Length;
            request.Timeout     = 120000;
            request.ReadWriteTimeout = 120000;
            request.AllowWriteStreamBuffering = false;   // POST buffers by default: one more copy in RAM

            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(head, 0, head.Length);

                    // A 150 KiB picture goes out as 64, 64 and 22 KiB, with progress reported as
                    // about 0.43, 0.85 and 1.0. Cancellation is checked before each chunk.
                    for (int sent = 0; sent < data.Length;)
                    {
                        if (cancelled != null && cancelled())
                        {
                            // Stops the half-sent request before cancellation is reported to the
                            // caller.
                            request.Abort();
                            throw new OperationCanceledException();
                        }
                        int n = Math.Min(64 * 1024, data.Length - sent);
                        stream.Write(data, sent, n);
                        sent += n;
                        if (progress != null) progress((float) sent / data.Length);
                    }

                    stream.Write(tail, 0, tail.Length);
                }

                // An error status comes back as a WebException, and Describe reads its body
                using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
                {
                    // A reply without a "data" object, or without a "link" in it, ends in the
                    // no-link error below rather than a null dereference.
                    JObject reply = JObject.Parse(ReadAll(response));
                    JObject data_ = reply["data"] as JObject;
                    string link   = (string) (data_ == null ? null : data_["link"]);

                    if (string.IsNullOrEmpty(link))
                        throw new InvalidOperationException("Imgur did not give a link back.");

                    // PictureCodes only packs https links
                    return new Upload
                    {
                        Link       = link.Replace("http://", "https://"),
                        Id         = (string) data_["id"],
                        DeleteHash = (string) data_["deletehash"],
                    };
                }
            }
            catch (WebException ex)
            {
                // Only WebException is translated here. The InvalidOperationException for a
                // missing link passes through unchanged.
                throw new InvalidOperationException(Describe(ex), ex);
            }
        }

        public static void Delete(string deleteHash)
        {
            // The delete hash from Upload becomes a path segment after the upload URL.
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(ApiUrl + "/" + deleteHash);
            request.Method    = "DELETE";
            request.UserAgent = UserAgent;
            request.Headers["Authorization"] = "Client-ID " + ClientId;
            request.Timeout   = 30000;

            try
            {
                // Only the success status matters. Disposing the response frees the connection.
                using (HttpWebResponse response = (HttpWebResponse) request.GetResponse()) { /* nothing to read */ }
            }
            catch (WebException ex)
            {
                throw new InvalidOperationException(Describe(ex), ex);
            }
        }

        // Downloads one posted picture, with a size cap and a timeout; this class only moves bytes.
        // A picture that was taken down ends on a "removed" page rather than with an error, hence the
        // path check.
        public static byte[] Download(string url, int maxBytes, Func<bool> cancelled,
                                      string accept = null)
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            // Imgur hosts get the browser signature, and any other host gets the plain name.
            request.UserAgent = url.IndexOf("imgur.com", StringComparison.OrdinalIgnoreCase) >= 0
                ? UserAgent : "IxbeLia";
            request.Accept     = accept ?? "image/avif,image/webp,image/png,image/*;q=0.8,*/*;q=0.5";
            request.Timeout    = 30000;
            request.ReadWriteTimeout = 30000;
            request.AutomaticDecompression = HostOS.HttpDecompression;

            try
            {
                using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
                {
                    // ResponseUri is the address after redirects, so a redirect to a removal page
                    // is caught here even though the status is a success.
                    if (response.ResponseUri != null &&
                        response.ResponseUri.AbsolutePath.IndexOf("removed", StringComparison.OrdinalIgnoreCase) >= 0)
                        throw new InvalidOperationException("The image was removed.");

                    // This refuses early only when the server states a length. An unknown length
                    // is -1 and passes, and the check in the loop covers it.
                    if ((double) response.ContentLength > maxBytes)
                        throw new InvalidOperationException("The image is too big to show.");

                    using (Stream stream = response.GetResponseStream())
                    using (MemoryStream buffer = new MemoryStream())
                    {
                        byte[] block = new byte[64 * 1024];
                        int n;
                        while ((n = stream.Read(block, 0, block.Length)) > 0)
                        {
                            if (cancelled != null && cancelled())
                                throw new OperationCanceledException();
                            buffer.Write(block, 0, n);
                            // The size is checked after every block, so at most one 64 KiB block
                            // beyond maxBytes is held before the download is refused.
                            if (buffer.Length > maxBytes)
                                throw new InvalidOperationException("The image is too big to show.");
                        }
                        return buffer.ToArray();
                    }
                }
            }
            catch (WebException ex)
            {
                throw new InvalidOperationException(Describe(ex), ex);
            }
        }

        /// <summary>
        /// Reads the whole body as UTF-8. Send uses it for a successful reply, and Describe uses it
        /// for an error body.
        /// </summary>
        private static string ReadAll(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        // Imgur's answer to an error is JSON too: {"data":{"error":{"message":"..."}},"status":429,...}
        private static string Describe(WebException ex)
        {
            // A response means the server answered with an error status. Without one, the request
            // failed before any answer arrived.
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response != null)
            {
                int status = (int) response.StatusCode;
                string why = null;
                try
                {
                    // The "error" entry may be an object with a "message" or a plain string. Any
                    // parse or cast failure leaves why as null.
                    JToken error = JObject.Parse(ReadAll(response))["data"]?["error"];
                    why = error is JObject detail ? (string) detail["message"] : (string) error;
                }
                catch { /* the body was not JSON */ }

                // 429 and 404 get fixed wording whatever the body says. Other statuses use Imgur's
                // message, or fall back to the code, e.g. "Imgur: HTTP 500" for a body that is not
                // JSON.
                if (status == 429) return "Imgur says too many uploads for now: try again in a while.";
                if (status == 404) return "The image is not on Imgur any more.";
                return "Imgur: " + (string.IsNullOrEmpty(why) ? "HTTP " + status : why);
            }

            // Failures with no response are reported as a timeout or as not reaching the server.
            if (ex.Status == WebExceptionStatus.Timeout)
                return "Imgur did not answer in time.";
            return "Could not reach Imgur: " + ex.Message;
        }
    }
}
