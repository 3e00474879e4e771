// Stand-in for the poll service the client asks on its title screen: GET .../poll answers with the
// question in poll.json beside the route (an empty object when there is none); POST .../poll/answer
// checks the answer against that question (known id, choices among its options) and keeps it, one
// line per install, in answers.txt beside that route, answering with how many installs have answered.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    public static class Polls
    {
        static readonly object Lock = new object();

        public static string Question( HttpListenerRequest request, string folder )
        {
            string path = Path.Combine( folder, "poll.json" );
            return File.Exists( path ) ? File.ReadAllText( path ) : "{}";
        }

        public static string Answer( HttpListenerRequest request, string folder )
        {
            string body;
            using( var reader = new StreamReader( request.InputStream, Encoding.UTF8 ) )
                body = reader.ReadToEnd();
            var answer = JObject.Parse( body );
            var poll = JObject.Parse( Question( request, Path.GetDirectoryName( folder ) ) );
            if( (string)answer["poll"] != (string)poll["id"] )
                throw new InvalidDataException( "no such poll" );
            int options = ( poll["options"] as JArray )?.Count ?? 0;
            if( ( answer["choices"] as JArray ?? new JArray() ).Any( c => (int)c < 0 || (int)c >= options ) )
                throw new InvalidDataException( "a choice outside the poll's options" );
            string install = (string)answer["install"] ?? "";
            lock( Lock )
            {
                Directory.CreateDirectory( folder );
                string path = Path.Combine( folder, "answers.txt" );
                var lines = File.Exists( path ) ? File.ReadAllLines( path ).ToList() : new System.Collections.Generic.List<string>();
                lines.RemoveAll( l => l.StartsWith( answer["poll"] + "\t" + install + "\t" ) );
                lines.Add( answer["poll"] + "\t" + install + "\t" + answer.ToString( Newtonsoft.Json.Formatting.None ) );
                File.WriteAllLines( path, lines );
                return new JObject { ["answers"] = lines.Count( l => l.StartsWith( answer["poll"] + "\t" ) ) }.ToString();
            }
        }
    }
}
