// Stand-in for the picture host (Imgur's API): a multipart upload of the field "image" is kept in
// the data folder's uploads/ and answered with its link, id and delete hash; the link (https, as the
// host's links are) serves the picture; DELETE with the hash removes it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    /// <summary>
    /// Keeps uploads as plain files in uploads/ beside small files named by id and delete hash, and
    /// accepts any Authorization header that starts with "Client-ID ", whereas Imgur rejects client
    /// ids it does not know.
    /// </summary>
    public static class Pictures
    {
        public static Server.Reply Answer(Server server, HttpListenerRequest request, byte[] body)
        {
            string folder = Path.Combine(server.DataFolder, "uploads");
            Directory.CreateDirectory(folder);
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/imgur/i/"))
            {
                string file = Path.Combine(folder, Path.GetFileName(path));
                return File.Exists(file) ? new Server.Reply { Body = File.ReadAllBytes(file), Type = "image/" + Path.GetExtension(file).TrimStart('.') } : null;
            }
            if (!(request.Headers["Authorization"] ?? "").StartsWith("Client-ID "))
                return Server.Reply.Text("{\"data\":{\"error\":\"Authentication required\"},\"status\":401}", status: 401);
            if (request.HttpMethod == "DELETE")
            {
                string hash = Path.GetFileName(path);
                string kept = Directory.GetFiles(folder, "*." + hash).FirstOrDefault();
                if (kept == null)
                    return Server.Reply.Text("{\"data\":{\"error\":\"Unable to find an image with the deletehash\"},\"status\":404}", status: 404);
                File.Delete(Path.Combine(folder, File.ReadAllText(kept)));
                File.Delete(kept);
                return Server.Reply.Text("{\"data\":true,\"success\":true,\"status\":200}");
            }
            byte[] image = ImagePart(body, request.ContentType);
            if (image == null || image.Length == 0)
                return Server.Reply.Text("{\"data\":{\"error\":\"No image data was sent\"},\"status\":400}", status: 400);
            string id = Guid.NewGuid().ToString("N").Substring(0, 7);
            // The format is guessed from the first byte alone, so anything that is not GIF or PNG,
            // even data that is not an image, is stored and linked as .jpg.
            string extension = image[0] == 'G' ? ".gif" : image[0] == 0x89 ? ".png" : ".jpg";
            File.WriteAllBytes(Path.Combine(folder, id + extension), image);
            string deleteHash = Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(folder, id + "." + deleteHash), id + extension);
            return Server.Reply.Text(new JObject
            {
                ["data"] = new JObject { ["id"] = id, ["deletehash"] = deleteHash, ["link"] = server.SecureUrl + "imgur/i/" + id + extension },
                ["success"] = true,
                ["status"] = 200,
            }.ToString());
        }

        /// <summary>The bytes of the multipart form's "image" field.</summary>
        static byte[] ImagePart(byte[] body, string contentType)
        {
            int at = (contentType ?? "").IndexOf("boundary=", StringComparison.Ordinal);
            if (at < 0)
                return body;
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(at + 9).Trim('"'));
            string text = Encoding.GetEncoding(28591).GetString(body);
            string mark = Encoding.GetEncoding(28591).GetString(boundary);
            foreach (string part in text.Split(new[] { mark }, StringSplitOptions.RemoveEmptyEntries))
            {
                int headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headersEnd < 0 || part.Substring(0, headersEnd).IndexOf("name=\"image\"", StringComparison.Ordinal) < 0)
                    continue;
                string data = part.Substring(headersEnd + 4);
                if (data.EndsWith("\r\n"))
                    data = data.Substring(0, data.Length - 2);
                return Encoding.GetEncoding(28591).GetBytes(data);
            }
            return null;
        }
    }
}
