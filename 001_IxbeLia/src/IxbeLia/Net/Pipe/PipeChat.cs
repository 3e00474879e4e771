using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxbeLia.Community;
using Terraria;

namespace IxbeLia.Net.Pipe
{
    /// <summary>
    /// IxbeLia chat on the pipe's chat channel: anime reactions and pictures go straight to the other
    /// IxbeLia players, while the text of a line still goes to the server's chat. Also routes a typed
    /// whisper, reply or party line, so the pictures attached to it follow the same way.
    /// </summary>
    public static class PipeChat
    {
        /// <summary>The pipe channel IxbeLia chat travels on.</summary>
        public const byte Channel = 72;

        private const byte Reaction = 1, Pictures = 2;

        private static bool _hooked;

        /// <summary>Listens to the pipe, once.</summary>
        internal static void Hook()
        {
            if (_hooked)
                return;
            _hooked = true;
            PipeNet.OnMessage += OnMessage;
        }

        /// <summary>A reaction (.hug, .pat...) said to <paramref name="target"/> ("" for nobody), with its GIF or null.</summary>
        public static void SendReaction(string command, string target, string gif)
        {
            PipeNet.Broadcast(Channel, Message(Reaction, command ?? "", target ?? "", gif ?? ""));
            ShowReaction(Main.LocalPlayer?.name ?? "", command, target, gif);
        }

        /// <summary>Pictures that go with a line whose text went to the server's chat.</summary>
        public static void SendPictures(List<string> links, string text)
        {
            var parts = new List<string> { text ?? "" };
            parts.AddRange(links);
            PipeNet.Broadcast(Channel, Message(Pictures, parts.ToArray()));
            ShowPictures(Main.LocalPlayer?.name ?? "", links);
        }

        /// <summary>
        /// The way a typed line goes out when it is a whisper (/w, /whisper, /tell, /pm, /dm with a
        /// name), a reply (/r, /reply) or a party line (/p, /party): the route sends a piece of text the
        /// same way, and <paramref name="spoken"/> is the line's own text. Null for any other line.
        /// </summary>
        public static Action<string> RouteFor(string typed, out string spoken)
        {
            spoken = null;
            string line = (typed ?? "").Trim();
            if (line.Length < 2 || line[0] != '/')
                return null;
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line.Substring(1) : line.Substring(1, space - 1)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).TrimStart();
            string head;
            switch (verb)
            {
                case "p":
                case "party":
                case "r":
                case "reply":
                    head = "/" + verb + " ";
                    break;
                case "w":
                case "whisper":
                case "tell":
                case "pm":
                case "dm":
                    int nameEnd = rest.StartsWith("\"") ? rest.IndexOf('"', 1) + 1 : rest.IndexOf(' ');
                    if (nameEnd <= 0)
                        nameEnd = rest.Length;
                    string name = rest.Substring(0, nameEnd);
                    if (name.Trim('"').Length == 0)
                        return null;
                    head = "/" + verb + " " + name + " ";
                    rest = rest.Substring(nameEnd).TrimStart();
                    break;
                default:
                    return null;
            }
            spoken = rest;
            return piece => Main.SendRawChat(head + piece);
        }

        /// <summary>A routed line: its text, then each message of picture codes, the same way.</summary>
        public static void SendWithPictures(Action<string> route, string text, List<string> codeMessages)
        {
            if (!string.IsNullOrWhiteSpace(text))
                route(text.Trim());
            foreach (string codes in codeMessages ?? new List<string>())
                route(codes);
        }

        private static byte[] Message(byte kind, params string[] parts)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(kind);
                writer.Write((byte)parts.Length);
                foreach (string part in parts)
                    writer.Write(part);
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static void OnMessage(PipeInbound m)
        {
            if (m.Channel != Channel || m.Data.Length < 2)
                return;
            string[] parts;
            using (var reader = new BinaryReader(new MemoryStream(m.Data), Encoding.UTF8))
            {
                reader.ReadByte();
                parts = new string[reader.ReadByte()];
                for (int i = 0; i < parts.Length; i++)
                    parts[i] = reader.ReadString();
            }
            string from = m.FromPlayer >= 0 && m.FromPlayer < Main.maxPlayers ? Main.player[m.FromPlayer].name : "";
            if (m.Data[0] == Reaction && parts.Length >= 3)
                ShowReaction(from, parts[0], parts[1], parts[2].Length > 0 ? parts[2] : null);
            else if (m.Data[0] == Pictures && parts.Length >= 2)
                ShowPictures(from, parts.Skip(1).ToList());
        }

        private static void ShowReaction(string by, string command, string target, string gif)
        {
            ChatActions.Reaction reaction = ChatActions.Find(command);
            if (reaction != null)
                ChatActions.Show(reaction, by, target, gif);
        }

        private static void ShowPictures(string by, List<string> links)
        {
            if (links.Count > 0)
                Main.NewText("<" + by + "> " + string.Join(" ", links));
        }
    }
}
