// Stand-in for the picture host the client uploads to (an Imgur-style image API): POST .../image with
// a multipart "image" part keeps the picture under i/ beside the route, named by its content, and
// answers with its id, link and delete hash; the picture is then served from there as a file.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    public static class PictureHost
    {
        const string Letters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        public static string Upload( HttpListenerRequest request, string folder )
        {
            if( !Multipart.Read( request ).TryGetValue( "image", out var image ) || image.Data.Length == 0 )
                throw new InvalidDataException( "no image part" );
            byte[] hash;
            using( var sha = SHA256.Create() )
                hash = sha.ComputeHash( image.Data );
            char[] id = new char[7];
            for( int i = 0; i < id.Length; i++ )
                id[i] = Letters[hash[i] % Letters.Length];
            string ext = Path.GetExtension( image.FileName ?? "" ).ToLowerInvariant();
            if( ext.Length == 0 )
                ext = ".png";
            string name = new string( id ) + ext;
            Directory.CreateDirectory( Path.Combine( folder, "i" ) );
            File.WriteAllBytes( Path.Combine( folder, "i", name ), image.Data );
            string here = request.Url.GetLeftPart( UriPartial.Path );
            string link = here.Substring( 0, here.LastIndexOf( '/' ) + 1 ) + "i/" + name;
            return new JObject
            {
                ["data"] = new JObject { ["id"] = new string( id ), ["link"] = link, ["deletehash"] = BitConverter.ToString( hash, 8, 8 ).Replace( "-", "" ).ToLowerInvariant() },
                ["success"] = true,
                ["status"] = 200,
            }.ToString();
        }
    }
}
