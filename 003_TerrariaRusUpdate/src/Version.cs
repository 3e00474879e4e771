/*
 * JSON shapes that the server's version.json returns: Versions lists the available versions, and
 * VersionInfo answers a FullUpdate request.
 */
using System.Collections.Generic;

namespace TerrariaRusUpdate
{
    /// <summary>
    /// Entry in Versions.versions; the three flags match the client types UpdateClient and
    /// FullUpdate use.
    /// </summary>
    public class Version
    {
        public string game;
        public string rus;
        public bool Steam;
        public bool GOG;
        public bool Server;
    }

    public class Versions
    {
        public string lastSteam;
        public string lastGOG;
        public string lastServer;
        public Dictionary<string, Version> versions;
    }
    public class VersionInfo
    {
        public string version;
        public string updateNote = "";
        public string error;
        public string[] downloadFiles;
    }
}
