// Stand-in helper: the parts of a multipart/form-data request body, by field name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UpdateServer
{
    public static class Multipart
    {
        public sealed class Part
        {
            public string FileName;
            public byte[] Data;
        }

        public static Dictionary<string, Part> Read( HttpListenerRequest request )
        {
            string type = request.ContentType ?? "";
            int at = type.IndexOf( "boundary=", StringComparison.OrdinalIgnoreCase );
            if( at < 0 )
                throw new InvalidDataException( "not multipart/form-data" );
            byte[] boundary = Encoding.ASCII.GetBytes( "--" + type.Substring( at + 9 ).Trim( '"' ) );
            byte[] body;
            using( var buffer = new MemoryStream() )
            {
                request.InputStream.CopyTo( buffer );
                body = buffer.ToArray();
            }
            var parts = new Dictionary<string, Part>();
            int start = IndexOf( body, boundary, 0 );
            while( start >= 0 )
            {
                int headStart = start + boundary.Length + 2;
                int headEnd = IndexOf( body, Encoding.ASCII.GetBytes( "\r\n\r\n" ), headStart );
                int next = IndexOf( body, boundary, headStart );
                if( headEnd < 0 || next < 0 )
                    break;
                string head = Encoding.UTF8.GetString( body, headStart, headEnd - headStart );
                string name = Value( head, "name" );
                if( name != null )
                {
                    int dataStart = headEnd + 4, dataEnd = next - 2;
                    var data = new byte[Math.Max( 0, dataEnd - dataStart )];
                    Array.Copy( body, dataStart, data, 0, data.Length );
                    parts[name] = new Part { FileName = Value( head, "filename" ), Data = data };
                }
                start = next;
            }
            return parts;
        }

        static string Value( string head, string key )
        {
            int at = head.IndexOf( " " + key + "=\"", StringComparison.OrdinalIgnoreCase );
            if( at < 0 )
                return null;
            at += key.Length + 3;
            int end = head.IndexOf( '"', at );
            return end < 0 ? null : head.Substring( at, end - at );
        }

        static int IndexOf( byte[] data, byte[] find, int from )
        {
            for( int i = from; i <= data.Length - find.Length; i++ )
            {
                int k = 0;
                while( k < find.Length && data[i + k] == find[k] )
                    k++;
                if( k == find.Length )
                    return i;
            }
            return -1;
        }
    }
}
