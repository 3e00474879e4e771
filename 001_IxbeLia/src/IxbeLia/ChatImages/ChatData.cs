using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IxbeLia.Community;
using Terraria;

namespace IxbeLia.ChatImages
{
    /// <summary>
    /// Small binary records that ride in server chat between IxbeLia players: a picture link, a
    /// reaction (who did what to whom) or a shared file's picture. Records are packed whole into
    /// frames "ixd:" + base64url (with a checksum) short enough for one chat message; players
    /// with IxbeLia see what the records say, others see the frame.
    /// </summary>
    public static class ChatData
    {
        private const string Marker = "ixd:";
        /// <summary>Vanilla chat takes 120 characters; a frame leaves room for the text it may ride behind.</summary>
        private const int MaxFrameChars = 100;
        private const int MaxFrames = 4;
        private const byte LinkKind = 1, ReactionKind = 2, FileKind = 3;
        private static readonly Regex Frame = new Regex(Regex.Escape(Marker) + "([A-Za-z0-9_-]{8,})", RegexOptions.Compiled);

        /// <summary>What one chat line carried.</summary>
        public sealed class Packet
        {
            public string Sender;
            public readonly List<string> Links = new List<string>();
            /// <summary>Shared files: their kind ('k' character, 'w' schematic), paste code and picture link.</summary>
            public readonly List<Tuple<char, string, string>> Files = new List<Tuple<char, string, string>>();
            public readonly List<Tuple<string, string, string>> Reactions = new List<Tuple<string, string, string>>();
        }

        /// <summary>Raised on the game thread for every chat line that carried records.</summary>
        public static event Action<Packet> Arrived;

        /// <summary>Picture links short enough to go as a record.</summary>
        public static bool Handles(string link) => ChatImages.IsImageLink(link) && Encoding.UTF8.GetByteCount(link) <= 60;

        public static byte[] LinkRecord(string url) => Record(LinkKind, w => w.Write(url));

        public static byte[] ReactionRecord(string command, string by, string to) => Record(ReactionKind, w => { w.Write(command); w.Write(by ?? ""); w.Write(to ?? ""); });

        public static byte[] FileRecord(char kind, string paste, string url) => Record(FileKind, w => { w.Write((byte)kind); w.Write(paste); w.Write(url); });

        private static byte[] Record(byte kind, Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            using (var w = new BinaryWriter(stream, Encoding.UTF8))
            {
                w.Write(kind);
                write(w);
                w.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>The records packed into as few frames as they fit in, in order; null when a record is too long or they take more than a batch.</summary>
        public static List<string> Encode(IEnumerable<byte[]> records)
        {
            var frames = new List<string>();
            var payload = new List<byte>();
            foreach (byte[] record in records)
            {
                if (record.Length > 255 || FrameText(new[] { (byte)record.Length }.Concat(record).ToList()).Length > MaxFrameChars)
                    return null;
                var grown = payload.Concat(new[] { (byte)record.Length }).Concat(record).ToList();
                if (payload.Count > 0 && FrameText(grown).Length > MaxFrameChars)
                {
                    frames.Add(FrameText(payload));
                    payload.Clear();
                    grown = new[] { (byte)record.Length }.Concat(record).ToList();
                }
                payload = grown;
            }
            if (payload.Count > 0)
                frames.Add(FrameText(payload));
            return frames.Count == 0 || frames.Count > MaxFrames ? null : frames;
        }

        /// <summary>Frames sent each as a chat line of its own.</summary>
        public static void SendAlone(IEnumerable<string> frames)
        {
            foreach (string frame in frames)
                Main.SendRawChat(frame);
        }

        private static string FrameText(List<byte> payload)
        {
            ushort check = Check(payload);
            var bytes = payload.Concat(new[] { (byte)check, (byte)(check >> 8) }).ToArray();
            return Marker + Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static ushort Check(IList<byte> bytes)
        {
            uint hash = 2166136261u;
            foreach (byte b in bytes)
                hash = (hash ^ b) * 16777619u;
            return (ushort)(hash ^ (hash >> 16));
        }

        /// <summary>
        /// A received chat line: its frames are read and taken out; reactions are said in the chat,
        /// links stay in the line for the pictures. Null when the line carried nothing; else the
        /// line as it is to be shown ("" when nothing of it is left to show).
        /// </summary>
        public static string Receive(string line)
        {
            if (string.IsNullOrEmpty(line) || line.IndexOf(Marker, StringComparison.Ordinal) < 0)
                return null;
            var packet = new Packet();
            Match sender = Regex.Match(line, @"^<([^>]+)>\s*");
            packet.Sender = sender.Success ? sender.Groups[1].Value : null;
            string rest = Frame.Replace(line, m => Read(m.Groups[1].Value, packet) ? "" : m.Value);
            if (packet.Links.Count == 0 && packet.Reactions.Count == 0 && packet.Files.Count == 0)
                return null;
            Arrived?.Invoke(packet);
            foreach (var reaction in packet.Reactions)
            {
                ChatActions.Reaction known = ChatActions.Find(reaction.Item1);
                if (known != null)
                    ChatActions.Show(known, reaction.Item2, reaction.Item3.Length > 0 ? reaction.Item3 : null, packet.Links.FirstOrDefault());
            }
            // A reaction's own line (with its GIF) takes the place of a line that said nothing else.
            string shown = rest.Trim();
            bool empty = shown.Length == 0 || (sender.Success && shown == sender.Value.Trim());
            if (empty && (packet.Reactions.Count > 0 || packet.Links.Count == 0))
                return "";
            return (shown + " " + string.Join(" ", packet.Links)).Trim();
        }

        private static bool Read(string text, Packet packet)
        {
            byte[] bytes;
            try { bytes = Convert.FromBase64String(text.Replace('-', '+').Replace('_', '/') + new string('=', (4 - text.Length % 4) % 4)); }
            catch (FormatException) { return false; }
            if (bytes.Length < 3 || Check(bytes.Take(bytes.Length - 2).ToList()) != (bytes[bytes.Length - 2] | bytes[bytes.Length - 1] << 8))
                return false;
            try
            {
                using (var r = new BinaryReader(new MemoryStream(bytes, 0, bytes.Length - 2), Encoding.UTF8))
                    while (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        var record = new BinaryReader(new MemoryStream(r.ReadBytes(r.ReadByte())), Encoding.UTF8);
                        byte kind = record.ReadByte();
                        if (kind == LinkKind)
                            packet.Links.Add(record.ReadString());
                        else if (kind == ReactionKind)
                            packet.Reactions.Add(Tuple.Create(record.ReadString(), record.ReadString(), record.ReadString()));
                        else if (kind == FileKind)
                            packet.Files.Add(Tuple.Create((char)record.ReadByte(), record.ReadString(), record.ReadString()));
                    }
                return true;
            }
            catch (EndOfStreamException) { return false; }
        }
    }
}
