/*
 * Plain data for multiplayer sessions: a connection profile that renders itself as a label, a
 * character file with its player, and a labelled server.
 */
namespace IxbeLia.MultiClient;

public class SessionProfile {
    public string Name = "";
    public string PlayerFile = "";
    public string Host = "";
    public int Port = 7777;
    public string Password = "";
    public string Uuid = "";
    public bool AiEnabled;
    public string Describe() {
        // An empty PlayerFile leaves just Name; otherwise the file name without its folders is
        // appended, e.g. "Ann (a.dat) @ host:7777".
        string who = string.IsNullOrEmpty(PlayerFile) ? Name : Name + " (" + System.IO.Path.GetFileName(PlayerFile) + ")";
        return who + " @ " + Host + ":" + Port;
    }
}

public class CharacterEntry {
    public string Path;
    public string Name;
    public string Summary;
    public Terraria.Player Player;
}

public class ServerEntry {
    public string Label;
    public string Host;
    public int Port;
}
