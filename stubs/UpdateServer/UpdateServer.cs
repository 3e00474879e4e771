// Stand-in for the update server that the updaters (003, 004) name, and for the client's report
// webhook and polls (their routes): an HTTP server on 127.0.0.1
// that answers from a data folder. Files are served as they lie in the folder (the query is not
// part of the file name); a path whose last part has a route gets the route's answer instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public class Server : IDisposable
    {
        /// <summary>Answers by the last part of the path: (request, folder of that path) -> body.</summary>
        public readonly Dictionary<string, Func<HttpListenerRequest, string, string>> Routes =
            new Dictionary<string, Func<HttpListenerRequest, string, string>>( StringComparer.OrdinalIgnoreCase );

        public readonly string DataFolder;
        public readonly string Url;
        readonly HttpListener listener = new HttpListener();

        public Server( int port, string dataFolder )
        {
            DataFolder = Path.GetFullPath( dataFolder );
            Url = "http://127.0.0.1:" + port + "/";
            Routes["version.json"] = TranslationVersions.Answer;
            Routes["latest"] = ClientRelease.Latest;
            Routes["report"] = Reports.Receive;
            Routes["poll"] = Polls.Question;
            Routes["answer"] = Polls.Answer;
            listener.Prefixes.Add( Url );
            listener.Start();
            new Thread( Listen ) { IsBackground = true }.Start();
        }

        public static void Main( string[] args )
        {
            if( args.Length != 2 )
            {
                Console.WriteLine( "Usage: UpdateServer.exe <port> <data folder>" );
                return;
            }
            var server = new Server( int.Parse( args[0] ), args[1] );
            Console.WriteLine( "Update server stand-in on " + server.Url + " serving " + server.DataFolder );
            Thread.Sleep( Timeout.Infinite );
        }

        void Listen()
        {
            while( listener.IsListening )
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch( Exception ) { return; }
                ThreadPool.QueueUserWorkItem( _ => Handle( context ) );
            }
        }

        void Handle( HttpListenerContext context )
        {
            var response = context.Response;
            try
            {
                string relative = Uri.UnescapeDataString( context.Request.Url.AbsolutePath ).TrimStart( '/' );
                string path = Path.GetFullPath( Path.Combine( DataFolder, relative ) );
                byte[] body = null;
                if( path.StartsWith( DataFolder + Path.DirectorySeparatorChar ) )
                {
                    if( Routes.TryGetValue( Path.GetFileName( path ), out var route ) )
                    {
                        body = Encoding.UTF8.GetBytes( route( context.Request, Path.GetDirectoryName( path ) ) );
                        response.ContentType = "application/json; charset=utf-8";
                    }
                    else if( File.Exists( path ) )
                    {
                        body = File.ReadAllBytes( path );
                        response.ContentType = "application/octet-stream";
                    }
                }
                if( body == null )
                {
                    response.StatusCode = 404;
                    body = Encoding.UTF8.GetBytes( "Not found" );
                }
                Console.WriteLine( context.Request.HttpMethod + " " + context.Request.RawUrl + " -> " + response.StatusCode );
                response.ContentLength64 = body.Length;
                response.OutputStream.Write( body, 0, body.Length );
            }
            catch( Exception e )
            {
                Console.WriteLine( context.Request.RawUrl + " -> " + e.Message );
                try { response.StatusCode = 500; } catch( Exception ) { }
            }
            finally
            {
                try { response.Close(); } catch( Exception ) { }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
