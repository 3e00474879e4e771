using System.Reflection;

namespace IxbeLia.Networking
{
    /// <summary>
    /// The rules a server can put on the client: tools it blocks, commands it blocks, and settings it
    /// holds at another value while the player's own value is kept for saving. No server here sets
    /// any, so nothing is blocked and no value is held.
    /// </summary>
    public static class ServerModes
    {
        public static bool BlocksTool() => false;

        public static bool BlocksCommand(string name) => false;

        public static bool TryGetKept(FieldInfo field, out object kept)
        {
            kept = null;
            return false;
        }
    }
}
