/*
 * Runs a chat command on a bot's behalf by temporarily rewiring Terraria's globals. Run checks
 * that the bot is in the local player's world and in game, then snapshots the client's simple
 * static fields. It swaps Netplay.Connection's socket for a BotSocket that sends through the bot's
 * ClientSession, points Main.myPlayer and the mouse at the bot, and passes the line to
 * ChatCommands.RunLocalCommand. The finally block restores the socket, player index and mouse
 * before StaticState rolls the static fields back, so a throwing command still leaves the client
 * as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;
using Terraria.Net;
using Terraria.Net.Sockets;

namespace IxbeLia.MultiClient
{
    /// <summary>
    /// Lets a command line be run as if the bot had typed it: the bot's player becomes the local player for the duration,
    /// and everything the command sends goes out through the bot's session. The client's static settings are saved before
    /// and put back afterwards; switches the command turned on are reported in the chat.
    /// </summary>
    public static class BotCommands
    {
        /// <summary>
        /// Returns true only when every precondition held and the command did not throw; otherwise
        /// error holds a chat-ready message. The static fields are rolled back after any command
        /// that got past the checks, whether it succeeded or not.
        /// </summary>
        public static bool Run(ClientSession bot, string line, out string error)
        {
            error = null;
            // Only a multiplayer client outside the menu can act as a bot, and only on the server
            // Possession.IsOnMyServer accepts for this session.
            if (Main.netMode != NetmodeID.MultiplayerClient || Main.gameMenu || !Possession.IsOnMyServer(bot))
            {
                error = bot.Name + " is not in your world: commands run as a bot only there.";
                return false;
            }
            // Running a command as a bot while already possessing one would swap myPlayer and the
            // socket on top of that swap, so it is refused.
            if (Possession.Active || Possession.InTransition)
            {
                error = "Not while you play as a bot (.bot return first).";
                return false;
            }
            int index = bot.MyIndex;
            // Main.player is indexed 0 to 254 here, so 255 and negative indexes mean the session
            // has no usable slot yet; the slot must also be active and the session connected and
            // InGame.
            if (index < 0 || index >= 255 || !Main.player[index].active || bot.State != ClientSessionState.InGame || !bot.IsConnected)
            {
                error = bot.Name + " is not in game yet.";
                return false;
            }

            RemoteServer connection = Netplay.Connection;
            ISocket real = connection.Socket;
            int realIndex = Main.myPlayer;
            Player player = Main.player[index];
            // Kept only to detect whether the command moved the bot, so the session can be told
            // its new place afterwards.
            Vector2 realPosition = player.position;
            // The snapshot is taken before anything is swapped, so it records the real player's
            // values and not the bot's.
            var savedState = StaticState.Take();
            int realMouseX = Main.mouseX, realMouseY = Main.mouseY;
            try
            {
                // From here on every packet the game sends goes through the bot's session;
                // receiving still uses the real socket.
                connection.Socket = new BotSocket(real, bot);
                // Commands that act on Main.player[Main.myPlayer] now act on the bot.
                Main.myPlayer = index;
                // The mouse points at the bot while its command runs.
                Vector2 center = player.Center - Main.screenPosition;
                // World center minus screen origin gives screen coordinates, truncated to whole
                // pixels: a bot centered at (1000, 600) with screenPosition (400, 300) puts the
                // mouse at (600, 300).
                Main.mouseX = (int) center.X;
                Main.mouseY = (int) center.Y;
                ChatCommands.RunLocalCommand(line);
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
                // A set error makes Run return false, but the restore steps below still run.
                error = "That command failed as " + bot.Name + ": " + ex.Message;
            }
            finally
            {
                // The order of these four restores does not matter, but all four must happen
                // before RestoreChanged, which reads the static fields the real player will use
                // again.
                Main.myPlayer = realIndex;
                connection.Socket = real;
                Main.mouseX = realMouseX;
                Main.mouseY = realMouseY;
            }
            // Any simple static field the command changed is set back here. Only booleans the
            // command left true are named, and at most four of them are shown.
            var carriedOver = savedState.RestoreChanged();
            if (carriedOver.Count > 0)
                MultiClientManager.Announce(bot.Name + ": " + Head(line) + " keeps running for whoever plays, so it was left as it was for you ("
                    + string.Join(", ", carriedOver.Take(4)) + "). Bots have their own: .pixie, .follow, .fight, .goto.");

            // If the command moved the bot, its session is told where it now stands.
            if (player.position != realPosition)
                bot.PlaceAt(player.position);
            return error == null;
        }

        /// <summary>First word of the line, trimmed.</summary>
        private static string Head(string line)
        {
            // Splits on the first space only, so "  .god  on" gives ".god"; a line with no space
            // comes back whole after trimming.
            string trimmed = line.Trim();
            int space = trimmed.IndexOf(' ');
            return space < 0 ? trimmed : trimmed.Substring(0, space);
        }

        /// <summary>A socket that forwards to the game's, except that sent data goes out through the bot's session.</summary>
        private sealed class BotSocket : ISocket
        {
            private readonly ISocket _game;
            private readonly ClientSession _bot;

            public BotSocket(ISocket game, ClientSession bot)
            {
                _game = game;
                _bot = bot;
            }

            /// <summary>
            /// Copies exactly size bytes starting at offset, so SendRaw gets an array holding only
            /// this packet. The callback is then called at once, on the calling thread, and
            /// anything it throws is swallowed so the command is not aborted.
            /// </summary>
            public void AsyncSend(byte[] data, int offset, int size, SocketSendCallback callback, object state = null)
            {
                var copy = new byte[size];
                Buffer.BlockCopy(data, offset, copy, 0, size);
                _bot.SendRaw(copy);
                try
                {
                    callback?.Invoke(state);
                }
                catch { }
            }

            /// <summary>
            /// Only AsyncSend is redirected; every other member forwards unchanged to the game's
            /// own socket.
            /// </summary>
            public void Close() { _game.Close(); }
            public bool IsConnected() { return _game.IsConnected(); }
            public void Connect(RemoteAddress address) { _game.Connect(address); }
            public void AsyncReceive(byte[] data, int offset, int size, SocketReceiveCallback callback, object state = null) { _game.AsyncReceive(data, offset, size, callback, state); }
            public bool IsDataAvailable() { return _game.IsDataAvailable(); }
            public bool StartListening(SocketConnectionAccepted callback) { return _game.StartListening(callback); }
            public void StopListening() { _game.StopListening(); }
            public RemoteAddress GetRemoteAddress() { return _game.GetRemoteAddress(); }
        }

        /// <summary>
        /// A snapshot of the client's simple static fields (outside the bot, hub, menu and language parts), so a command run as a bot can be undone.
        /// </summary>
        private sealed class StaticState
        {
            /// <summary>
            /// Built once on first use and then shared by Take and RestoreChanged, which depend on
            /// the same order: index i in a snapshot always belongs to field i here.
            /// </summary>
            private static FieldInfo[] _fields;

            private readonly object[] _values;

            private StaticState(object[] values) { _values = values; }

            private static FieldInfo[] Fields
            {
                get
                {
                    if (_fields != null)
                        return _fields;
                    var list = new List<FieldInfo>();
                    Type[] types;
                    try
                    {
                        // If some types cannot be loaded, the ones that did load are still scanned
                        // instead of failing the whole snapshot.
                        types = typeof(BotCommands).Assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types = ex.Types.Where(t => t != null).ToArray();
                    }
                    foreach (Type type in types)
                    {
                        string space = type.Namespace ?? "";
                        // The namespace must begin with "IxbeLia.", so types in the bare root
                        // namespace or in none are skipped as well. Open generic types are skipped
                        // because their static fields cannot be read.
                        if (!space.StartsWith("IxbeLia.", StringComparison.Ordinal)
                            || space.StartsWith("IxbeLia.MultiClient", StringComparison.Ordinal)
                            || space.StartsWith("IxbeLia.Hub", StringComparison.Ordinal)
                            || space.StartsWith("IxbeLia.Menu", StringComparison.Ordinal)
                            || space.StartsWith("IxbeLia.Languages", StringComparison.Ordinal)
                            || type.ContainsGenericParameters)
                            continue;
                        foreach (FieldInfo @field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                        {
                            // Constants and readonly fields cannot be restored by SetValue, and
                            // fields whose names contain '<' are left out too.
                            if (@field.IsLiteral || @field.IsInitOnly || @field.Name.Contains("<"))
                                continue;
                            Type t = @field.FieldType;
                            // Only value-like types are kept, so Equals compares contents and
                            // putting back the saved value shares no mutable object with the
                            // command.
                            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2))
                                list.Add(@field);
                        }
                    }
                    _fields = list.ToArray();
                    return _fields;
                }
            }

            public static StaticState Take()
            {
                FieldInfo[] fields = Fields;
                var values = new object[fields.Length];
                for (int i = 0; i < fields.Length; i++)
                {
                    try
                    {
                        // A field that cannot be read is stored as null; RestoreChanged then
                        // either finds it unchanged or fails to set it back, and that failure is
                        // swallowed.
                        values[i] = fields[i].GetValue(null);
                    }
                    catch
                    {
                        values[i] = null;
                    }
                }
                return new StaticState(values);
            }

            /// <summary>Puts changed fields back and returns the names of the switches the command had turned on.</summary>
            public List<string> RestoreChanged()
            {
                var carriedOver = new List<string>();
                FieldInfo[] fields = Fields;
                for (int i = 0; i < fields.Length; i++)
                {
                    try
                    {
                        object now = fields[i].GetValue(null);
                        // Boxed values compare with Equals, so a bool that went from false to true
                        // counts as changed and is set back to false.
                        if (!Equals(now, _values[i]))
                        {
                            fields[i].SetValue(null, _values[i]);
                            // Only a bool that ended up true is reported, trimmed of leading
                            // underscores: a field _enabled in class Foo is listed as
                            // "Foo.enabled". Switches the command turned off are restored without
                            // a message.
                            if (fields[i].FieldType == typeof(bool) && Equals(now, true))
                                carriedOver.Add(fields[i].DeclaringType.Name + "." + fields[i].Name.TrimStart('_'));
                        }
                    }
                    catch { }
                }
                return carriedOver;
            }
        }
    }
}
