// Stand-in for the update server's answer to the client's updater (001): api/latest is the
// manifest of the build that lies in release/ beside it, with its version from release.json
// ({ "version": "1.2.3", "hotfix": 0, "notes": "..." }). Each file is cut into chunks under
// blob/<sha256>/<n> there, which the server then hands out as files (api/blob/<sha256>/<n>).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    public static class ClientRelease
    {
        const int ChunkSize = 1 << 20;

        public static string Latest( HttpListenerRequest request, string folder )
        {
            var manifest = JObject.Parse( File.ReadAllText( Path.Combine( folder, "release.json" ) ) );
            string release = Path.Combine( folder, "release" );
            var files = new JArray();
            foreach( string path in Directory.GetFiles( release, "*", SearchOption.AllDirectories ).OrderBy( p => p, StringComparer.Ordinal ) )
            {
                byte[] bytes = File.ReadAllBytes( path );
                string sha;
                using( var hash = SHA256.Create() )
                    sha = BitConverter.ToString( hash.ComputeHash( bytes ) ).Replace( "-", "" ).ToLowerInvariant();
                int chunks = ( bytes.Length + ChunkSize - 1 ) / ChunkSize;
                Directory.CreateDirectory( Path.Combine( folder, "blob", sha ) );
                for( int i = 0; i < chunks; i++ )
                    File.WriteAllBytes( Path.Combine( folder, "blob", sha, i.ToString() ), bytes.Skip( i * ChunkSize ).Take( ChunkSize ).ToArray() );
                files.Add( new JObject
                {
                    ["path"] = path.Substring( release.Length + 1 ).Replace( '\\', '/' ),
                    ["sha256"] = sha,
                    ["size"] = bytes.Length,
                    ["chunks"] = chunks
                } );
            }
            manifest["files"] = files;
            return manifest.ToString();
        }
    }
}
