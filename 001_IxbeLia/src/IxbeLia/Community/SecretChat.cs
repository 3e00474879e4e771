using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using IxbeLia.Core;
using Terraria;
using Microsoft.Xna.Framework;

namespace IxbeLia.Community
{
    // Chat between IxbeLia users that plain Terraria shows as made-up words: each byte of
    // the message, xored with a keyed stream and a fresh nonce per message, becomes one
    // consonant-vowel syllable, followed by a checksum so foreign text is not mistaken for
    // a secret message. Players with IxbeLia see the decoded text in pastel violet.
    public static class SecretChat
    {
        /// <summary>
        /// Toggled by .secret with no text; while on, TrySendTyped encodes ordinary typed chat.
        /// </summary>
        public static bool On;

        // Everything here is player chat, which vanilla caps at 120 characters.
        private const int MaxChunk = 120;

        // Each byte becomes one consonant (high nibble) plus one vowel form (low nibble).
        private const string Consonants = "bcdfghjklmnprstv";
        /// <summary>
        /// There are 16 forms, one per low nibble, and each is vowels only. Decode reads the whole
        /// vowel run after a consonant, so adding a consonant here or a vowel to Consonants breaks
        /// decoding.
        /// </summary>
        private static readonly string[] Vowels = { "a", "e", "i", "o", "u", "ai", "au", "ea", "ei", "ia", "ie", "io", "oa", "ou", "ua", "ue" };
        private static readonly Dictionary<string, int> _vowel = new Dictionary<string, int>();

        // The trailing run of plain words at the end of a chat line, where a secret message can start.
        private static readonly Regex _tail = new Regex("[A-Za-z ,.!?']{8,}$", RegexOptions.Compiled);

        static SecretChat()
        {
            for (int i = 0; i < Vowels.Length; i++)
            {
                _vowel[Vowels[i]] = i;
            }
        }
        private static readonly Color Shown = new Color(200, 160, 255);

        /// <summary>
        /// All clients must share this key, or they cannot read each other's messages.
        /// </summary>
        private const uint Key = 99357415u;
        private static readonly Random _random = new Random();

        public static void SecretCommand(CommandContext command)
        {
            string rest = command.Rest.Trim();
            if (rest.Length == 0)
            {
                On = !On;
                ClientChat.Info(On ? "Secret chat on: what you type goes out as made-up words; players with IxbeLia read it. .secret again turns it off." : "Secret chat off.");
                return;
            }
            Send(rest);
        }

        public static void Send(string text)
        {
            // Each chunk gets its own nonce and checksum, so each chat line decodes on its own.
            // A payload byte encodes to at most 4 characters (3-letter syllable plus its share of
            // punctuation and spaces), and the final period adds one, so chunks are sized in UTF-8
            // bytes to keep the encoded line within MaxChunk.
            int maxBytes = (MaxChunk - 1) / 4 - 3;
            int start = 0;
            while (start < text.Length)
            {
                int end = start;
                int bytes = 0;
                while (end < text.Length)
                {
                    int len = char.IsHighSurrogate(text[end]) && end + 1 < text.Length ? 2 : 1;
                    int size = Encoding.UTF8.GetByteCount(text.Substring(end, len));
                    if (bytes + size > maxBytes && end > start) { break; }
                    bytes += size;
                    end += len;
                }
                Main.SendRawChat(Encode(text.Substring(start, end - start)));
                start = end;
            }
        }

        // Sends typed chat as secret text while secret mode is on; lines starting with '/' stay plain.
        public static bool TrySendTyped(string text)
        {
            // Lines starting with '/' stay plain so commands still work in secret mode.
            if (!On || string.IsNullOrWhiteSpace(text) || text[0] == '/')
            {
                return false;
            }
            Send(text);
            return true;
        }

        public static string Encode(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            byte nonce = (byte)_random.Next(256);

            // Payload layout: nonce, xored text, 2-byte checksum (low byte first). A 5-byte
            // message becomes 8 bytes, so 8 syllables.
            byte[] payload = new byte[plain.Length + 3];
            payload[0] = nonce;
            // Decode must seed the stream the same way from the nonce read back.
            uint state = Key ^ (uint)(nonce * 2654435761u);
            for (int i = 0; i < plain.Length; i++)
            {
                payload[1 + i] = (byte)(plain[i] ^ Next(ref state));
            }
            // The checksum covers the plain bytes, so it only matches when the key stream was
            // right.
            ushort check = Check(plain, nonce);
            payload[payload.Length - 2] = (byte)(check & 0xFF);
            payload[payload.Length - 1] = (byte)(check >> 8);

            StringBuilder sb = new StringBuilder();
            int run = 0;
            // Word breaks and punctuation are random and carry no data; Decode skips spaces and
            // punctuation.
            int runLength = 2 + _random.Next(3); // 2-4 syllables per word
            bool capitalize = true;
            for (int i = 0; i < payload.Length; i++)
            {
                // Byte 0x3A gives Consonants[3] 'f' plus Vowels[10] "ia", so "fia".
                string word = Consonants[payload[i] >> 4] + Vowels[payload[i] & 15];
                if (capitalize)
                {
                    word = char.ToUpperInvariant(word[0]) + word.Substring(1);
                    capitalize = false;
                }
                sb.Append(word);
                if (++run >= runLength && i < payload.Length - 1)
                {
                    run = 0;
                    runLength = 2 + _random.Next(3);
                    if (_random.Next(7) == 0)
                    {
                        sb.Append(_random.Next(3) == 0 ? "," : ".");
                        // Only a period capitalizes the next word; a comma does not.
                        capitalize = sb[sb.Length - 1] == '.';
                    }
                    sb.Append(' ');
                }
            }
            sb.Append('.');
            return sb.ToString();
        }

        // Null unless the text is a valid IxbeLia secret message.
        public static string Decode(string words)
        {
            List<byte> payload = new List<byte>();
            // Lower-casing undoes the capitals Encode adds.
            string body = words.ToLowerInvariant();
            for (int pos = 0; pos < body.Length;)
            {
                char c = body[pos];
                int consonant = Consonants.IndexOf(c);
                if (consonant < 0)
                {
                    // Any other letter, such as a lone vowel or 'w', rejects the whole text.
                    // Digits, spaces and punctuation are skipped.
                    if (char.IsLetter(c)) { return null; }
                    pos++;
                    continue;
                }
                int end = pos + 1;
                while (end < body.Length && "aeiou".IndexOf(body[end]) >= 0) { end++; }
                int vowel;
                if (!_vowel.TryGetValue(body.Substring(pos + 1, end - pos - 1), out vowel))
                {
                    return null;
                }
                payload.Add((byte)((consonant << 4) | vowel));
                pos = end;
            }
            // At least a nonce, one text byte and two checksum bytes are needed. An empty message
            // encodes to 3 bytes and is rejected.
            if (payload.Count < 4) { return null; }

            byte nonce = payload[0];
            uint state = Key ^ (uint)(nonce * 2654435761u);
            byte[] plain = new byte[payload.Count - 3];
            for (int i = 0; i < plain.Length; i++)
            {
                plain[i] = (byte)(payload[1 + i] ^ Next(ref state));
            }
            // A random run of syllables passes the 16-bit check about once in 65536 tries.
            if (Check(plain, nonce) != (payload[payload.Count - 2] | (payload[payload.Count - 1] << 8)))
            {
                return null;
            }
            try
            {
                // The throwing decoder rejects invalid UTF-8. Control characters are rejected too,
                // so decoded text cannot carry line breaks.
                string text = new UTF8Encoding(false, true).GetString(plain);
                foreach (char ch in text)
                {
                    if (char.IsControl(ch)) { return null; }
                }
                return text;
            }
            catch
            {
                return null;
            }
        }

        // FNV-1a over the decoded bytes, folded into 16 bits.
        private static ushort Check(byte[] plain, byte nonce)
        {
            uint hash = 2166136261u ^ nonce;
            foreach (byte b in plain)
            {
                hash = (hash ^ b) * 16777619u;
            }
            return (ushort)(hash ^ (hash >> 16));
        }

        /// <summary>
        /// Xorshift with shifts 13, 17 and 5, returning bits 8 to 15. A zero state stays zero.
        /// </summary>
        private static byte Next(ref uint state)
        {
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return (byte)(state >> 8);
        }

        // Start of the first word-boundaried substring that decodes; null plain on a miss.
        // Returns -1 immediately unless the line ends in a run of plain words long enough to scan.
        private static int Find(string text, out string plain)
        {
            plain = null;
            if (string.IsNullOrEmpty(text)) { return -1; }
            Match tail = _tail.Match(text);
            if (!tail.Success) { return -1; }
            // Tries word starts inside the tail from left to right. Decode must consume everything
            // up to the line's end, so text before the secret part is kept.
            for (int i = tail.Index; i < text.Length; i++)
            {
                // Only positions right after a space, or the tail's own start, are tried.
                if (i > tail.Index && text[i - 1] != ' ') { continue; }
                if (text[i] == ' ') { continue; }
                plain = Decode(text.Substring(i));
                if (plain != null) { return i; }
            }
            return -1;
        }

        public static bool IsSecret(string text)
        {
            string ignored;
            return Find(text, out ignored) >= 0;
        }

        // Replaces the secret part of a chat line with its decoded text, colored, for display.
        public static string Expand(string text)
        {
            string plain;
            int at = Find(text, out plain);
            if (at < 0) { return text; }
            // Text before the secret part is kept as typed.
            return text.Substring(0, at) + ChatColor.Colorize(plain, Shown);
        }
    }
}
