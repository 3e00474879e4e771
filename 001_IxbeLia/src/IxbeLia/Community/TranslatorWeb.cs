using System.IO;
using System.Net;

namespace IxbeLia.Community
{
    // Makes the plain GET requests the translation services answer.
    internal static class TranslatorWeb
    {
        // Returns the body and its HTTP status. An error status still has its body read, since a service can explain
        // a refusal in the reply it sends with it.
        public static string Get(string url, string service, out int status)
        {
            // OR-ing adds TLS 1.2 while keeping the protocols already enabled for the process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(url);
            // In milliseconds, so a request gives up after 12 seconds.
            request.Timeout = 12000;
            request.UserAgent = "IxbeLia";
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    status = (int)response.StatusCode;
                    return Read(response);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse failed)
            {
                using (failed)
                {
                    status = (int)failed.StatusCode;
                    // An unreadable error body yields an empty string, and the status is still
                    // passed back.
                    try { return Read(failed); }
                    catch { return ""; }
                }
            }
            catch (WebException e)
            {
                // With no HTTP reply at all, such as a timeout or a failed connection, the failure
                // becomes a TranslatorException so Translate can try the other service.
                throw new TranslatorException("can't reach " + service + " (" + e.Status + ")");
            }
        }

        private static string Read(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
