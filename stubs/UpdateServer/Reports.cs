// Stand-in for the report webhook the client posts bug reports, ideas and crashes to: POST .../report
// with a multipart "payload_json" part (a chat-webhook message with one embed) and an optional file
// part. Each report is kept under reports/ beside the route as <n>.json (and its file as <n>-<name>);
// the answer is the report's number and title as read from the payload.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    public static class Reports
    {
        static readonly object Lock = new object();

        public static string Receive( HttpListenerRequest request, string folder )
        {
            var parts = Multipart.Read( request );
            if( !parts.TryGetValue( "payload_json", out var payloadPart ) )
                throw new InvalidDataException( "no payload_json part" );
            var payload = JObject.Parse( Encoding.UTF8.GetString( payloadPart.Data ) );
            var embed = payload["embeds"]?.FirstOrDefault() as JObject;
            if( embed == null || string.IsNullOrWhiteSpace( (string)embed["title"] ) )
                throw new InvalidDataException( "the report has no titled embed" );
            string reports = Path.Combine( folder, "reports" );
            lock( Lock )
            {
                Directory.CreateDirectory( reports );
                int number = Directory.GetFiles( reports, "*.json" ).Length + 1;
                File.WriteAllText( Path.Combine( reports, number + ".json" ), payload.ToString() );
                foreach( var file in parts.Where( p => p.Value.FileName != null ) )
                    File.WriteAllBytes( Path.Combine( reports, number + "-" + Path.GetFileName( file.Value.FileName ) ), file.Value.Data );
                return new JObject { ["id"] = number, ["title"] = embed["title"], ["fields"] = ( embed["fields"] as JArray )?.Count ?? 0 }.ToString();
            }
        }
    }
}
