// Stand-in for the outside web services the client calls: an HTTP server on 127.0.0.1 with a route
// per service, answering from the request and from a data folder. /ai/ stands in for the AI chat
// service (Groq-style chat completions, its browser tool and model list), /search/html/ and
// /wiki/api.php for web and wiki search over the pages in pages/ (served under /pages/ and
// /wiki/wiki/), /translate/ for MyMemory and Google translation (word by word from glossary.txt),
// /imgur/ for the picture host (uploads kept in uploads/, their links https on the next port),
// /klipy/ and /nekos/ for GIF search over gifs/, /nuget/ for the package feed (a NuGet package
// folder), and /proxylists/ and /geoip/ for the proxy pool's lists and the place of a proxy
// (proxies.txt, geoip.txt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace WebServices
{
    public sealed class Server : IDisposable
    {
        public readonly string DataFolder;
        public readonly string Url;
        /// <summary>The picture host's https address, on the next port: Mono's listener serves it with the certificate and key
        /// it finds under that port's number, copied from the ones the README's steps make for 127.0.0.1.</summary>
        public readonly string SecureUrl;
        /// <summary>Where /nuget/ finds packages: a folder of &lt;id&gt;/&lt;version&gt;/&lt;id&gt;.&lt;version&gt;.nupkg.</summary>
        public string PackageFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
        readonly HttpListener listener = new HttpListener();

        public Server(int port, string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            SecureUrl = "https://127.0.0.1:" + (port + 1) + "/";
            string certificates = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener") + "/";
            foreach (string kind in new[] { ".cer", ".pvk" })
                if (File.Exists(certificates + "127.0.0.1" + kind))
                    File.Copy(certificates + "127.0.0.1" + kind, certificates + (port + 1) + kind, true);
            listener.Prefixes.Add(SecureUrl + "imgur/i/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: WebServices.exe <port> <data folder>");
                return;
            }
            var server = new Server(int.Parse(args[0]), args[1]);
            Console.WriteLine("Web services stand-in on " + server.Url + " with data in " + server.DataFolder);
            Thread.Sleep(Timeout.Infinite);
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        /// <summary>An answer: status, type and body.</summary>
        public sealed class Reply
        {
            public int Status = 200;
            public string Type = "application/json; charset=utf-8";
            public byte[] Body;

            public static Reply Text(string text, string type = "application/json; charset=utf-8", int status = 200) =>
                new Reply { Body = Encoding.UTF8.GetBytes(text), Type = type, Status = status };
        }

        void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            Reply reply;
            try
            {
                var request = context.Request;
                string path = request.Url.AbsolutePath;
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                var web = new Web(this);
                reply = path.StartsWith("/ai/") ? new Ai(web).Answer(request, body)
                    : path.StartsWith("/translate/") ? Translate.Answer(this, request)
                    : path.StartsWith("/imgur/") ? Pictures.Answer(this, request, body)
                    : path.StartsWith("/klipy/") || path.StartsWith("/nekos/") ? Gifs.Answer(this, request)
                    : path.StartsWith("/nuget/") ? Packages(path)
                    : path.StartsWith("/proxylists/") || path.StartsWith("/geoip/") ? Proxies.Answer(this, request)
                    : web.Answer(request);
            }
            catch (Exception e)
            {
                reply = Reply.Text("{\"error\":{\"message\":" + Newtonsoft.Json.JsonConvert.ToString(e.Message) + "}}", status: 500);
            }
            try
            {
                if (reply == null)
                    reply = Reply.Text("{\"error\":{\"message\":\"not found\"}}", status: 404);
                response.StatusCode = reply.Status;
                response.ContentType = reply.Type;
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            catch (Exception) { }
            finally { response.Close(); }
        }

        /// <summary>/nuget/&lt;id&gt;/&lt;version&gt;/&lt;file&gt;: the package at that version, else the newest version of it the folder has.</summary>
        Reply Packages(string path)
        {
            string[] parts = path.Substring("/nuget/".Length).Split('/');
            if (parts.Length < 2)
                return null;
            string folder = Path.Combine(PackageFolder, parts[0].ToLowerInvariant());
            if (!Directory.Exists(folder))
                return null;
            string version = Directory.Exists(Path.Combine(folder, parts[1])) ? parts[1]
                : Directory.GetDirectories(folder).Select(Path.GetFileName).OrderBy(v => Version.TryParse(v.Split('-')[0], out var n) ? n : new Version()).LastOrDefault();
            string file = version == null ? null : Path.Combine(folder, version, parts[0].ToLowerInvariant() + "." + version + ".nupkg");
            return file != null && File.Exists(file) ? new Reply { Body = File.ReadAllBytes(file), Type = "application/octet-stream" } : null;
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
