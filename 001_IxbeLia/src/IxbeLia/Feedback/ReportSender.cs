using System;
using System.IO;
using System.Net;
using System.Text;
using IxbeLia.Core;

namespace IxbeLia.Feedback;

/// <summary>Delivers a report: its webhook payload, and its attachment as a file, in one multipart POST.</summary>
internal static class ReportSender
{
    /// <summary>Where reports go.</summary>
    [Setting("ReportWebhook")]
    public static string Webhook = "https://client.example/api/report";

    /// <summary>Null when the server took it, else why not.</summary>
    public static string Send(FeedbackReport report, int timeoutMs)
    {
        string boundary = "----IxbeLia" + Guid.NewGuid().ToString("N");
        var body = new MemoryStream();
        void Part(string head, string content)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("--" + boundary + "\r\n" + head + "\r\n\r\n" + content + "\r\n");
            body.Write(bytes, 0, bytes.Length);
        }
        Part("Content-Disposition: form-data; name=\"payload_json\"\r\nContent-Type: application/json", report.Payload ?? "{}");
        if (!string.IsNullOrEmpty(report.Attachment))
            Part("Content-Disposition: form-data; name=\"files[0]\"; filename=\"" + (report.AttachmentName ?? "report.txt").Replace("\"", "") + "\"\r\nContent-Type: text/plain; charset=utf-8", report.Attachment);
        byte[] tail = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
        body.Write(tail, 0, tail.Length);

        try
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            var request = (HttpWebRequest)WebRequest.Create(Webhook);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.Timeout = request.ReadWriteTimeout = timeoutMs;
            byte[] all = body.ToArray();
            request.ContentLength = all.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(all, 0, all.Length);
            using (request.GetResponse())
                return null;
        }
        catch (WebException ex)
        {
            if (ex.Response is HttpWebResponse response)
                return "The report server said " + (int)response.StatusCode + " " + response.StatusDescription + ".";
            return ex.Status == WebExceptionStatus.Timeout ? "The report server did not answer in time." : "Could not reach the report server: " + ex.Message;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }
}
