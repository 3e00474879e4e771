using IxbeLia.Core;
using IxbeLia.MultiClient;
using Terraria;
using Terraria.Net.Sockets;

namespace IxbeLia.Networking
{
    /// <summary>
    /// Lets a peeking client talk without spawning: one extra client joins the server for real,
    /// and chat typed by the real character goes out as it until the command is used again.
    /// </summary>
    public static class PeekTalk
    {
        const int MaxNameLength = 20;
        static ClientSession _speaker;

        public static bool Active { get { return _speaker != null; } }

        internal static void Command(CommandContext command)
        {
            if (_speaker != null)
            {
                Stop();
                ClientChat.Info("Talk mode off: your chat stays here again.");
                return;
            }
            if (!PeekJoin.Active)
            {
                ClientChat.Error("Only while peeking: join with the eye button in the server list.");
                return;
            }
            string name = command.ArgumentCount > 0 ? command.Rest.Trim() : Main.LocalPlayer.name + "_";
            if (name.Length > MaxNameLength)
                name = name.Substring(0, MaxNameLength);
            _speaker = MultiClientManager.CreateFor(name, Main.ActivePlayerFileData?.Path, null);
            _speaker.Connect(Netplay.ServerIPText, Netplay.ListenPort, Netplay.ServerPassword);
            MultiClientManager.SetChatTarget(_speaker);
            ClientChat.Info("Talk mode on: " + name + " joins the server for real (everyone sees it) and your chat goes out as it. .peektalk again to stop.");
        }

        public static void OnConnectionStarting()
        {
            Stop();
        }

        static void Stop()
        {
            if (_speaker == null) return;
            MultiClientManager.Remove(_speaker);
            _speaker = null;
        }
    }
}
