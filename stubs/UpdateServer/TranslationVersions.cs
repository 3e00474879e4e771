// Stand-in for the update server: the version.json answer for the translation updater (003),
// computed from the versions.json list that lies in the same data folder:
//   { "<key>": { "game": "...", "rus": "...", "note": "...", "files": { "Steam": [...], "GOG": [...], "Server": [...] } } }
// Each file named there is served from versions/<key>/<type>/<file> beside it.
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    public static class TranslationVersions
    {
        static readonly string[] types = { "Steam", "GOG", "Server" };

        public static string Answer( HttpListenerRequest request, string folder )
        {
            var list = JObject.Parse( File.ReadAllText( Path.Combine( folder, "versions.json" ) ) );
            var query = request.QueryString;
            switch( query["from"] )
            {
                case "TerrariaRusUpdate":
                    return VersionList( list ).ToString();
                case "FullUpdate":
                    return FileList( list, query["clientType"], query["targetVersion"], query["updateServer"] ).ToString();
                default:
                    return new JObject { ["error"] = "Неизвестный запрос: " + query["from"] }.ToString();
            }
        }

        /// <summary>Every version with the editions it is made for; the last listed one of each edition is its latest.</summary>
        static JObject VersionList( JObject list )
        {
            var answer = new JObject();
            var versions = new JObject();
            foreach( var entry in list.Properties() )
            {
                var files = (JObject)entry.Value["files"] ?? new JObject();
                var version = new JObject { ["game"] = entry.Value["game"], ["rus"] = entry.Value["rus"] };
                foreach( string type in types )
                {
                    version[type] = files[type] != null;
                    if( files[type] != null )
                        answer["last" + type] = entry.Name;
                }
                versions[entry.Name] = version;
            }
            answer["versions"] = versions;
            return answer;
        }

        /// <summary>The files of one version for one edition; the server program only when asked for.</summary>
        static JObject FileList( JObject list, string clientType, string targetVersion, string updateServer )
        {
            var entry = targetVersion == null ? null : list[targetVersion];
            if( entry == null )
                return new JObject { ["error"] = "Версия «" + targetVersion + "» не найдена." };
            var files = entry["files"]?[clientType ?? ""] as JArray;
            if( files == null )
                return new JObject { ["error"] = "Версия «" + targetVersion + "» не выпущена для " + clientType + "." };
            bool withServer = string.Equals( updateServer, "True", System.StringComparison.OrdinalIgnoreCase );
            return new JObject
            {
                ["version"] = targetVersion,
                ["updateNote"] = entry["note"] ?? "",
                ["downloadFiles"] = new JArray( files.Select( f => (string)f ).Where( f => withServer || f != "TerrariaServer.exe" ) )
            };
        }
    }
}
