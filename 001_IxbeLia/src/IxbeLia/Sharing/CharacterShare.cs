/*
 * Turns a character file into a small compressed payload for chat sharing and back, and moves that
 * payload through transfers, inbox items and archive uploads or downloads. Link packs a .plr and
 * its optional .bellatro with Pack, registers the bytes to get a code, remembers an inbox item and
 * returns the chat tag that Tag builds. A receiver fetches the payload by code, checks that the
 * bytes carry the same code, and hands them to ShareTransfer.Deliver on the main thread. Unpack
 * rebuilds the .plr, encrypting it again with Key when Pack read an encrypted file. Upload, Fetch
 * and FetchImage keep their job on the shared Transfer, so repeat calls start nothing new.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zlib;
using IxbeLia.Core;
using Terraria;

namespace IxbeLia.Sharing
{
    /// <summary>
    /// Send a character by chat link. The .plr, with its .bellatro if there is one,
    /// is packed, compressed and carried as a transfer under a chat tag.
    /// </summary>
    public static class CharacterShare
    {
        /// <summary>
        /// Used as both the key and the IV by Decrypt and Encrypt, so packing and unpacking must
        /// use the same bytes; UnicodeEncoding gives two bytes per character.
        /// </summary>
        private static readonly byte[] Key = new UnicodeEncoding().GetBytes("h3y_gUyZ");

        /// <summary>
        /// Received .plr files land directly in this folder; Unpack refuses any path that would
        /// resolve anywhere else.
        /// </summary>
        public static string Folder
        {
            get
            {
                return Path.Combine(ClientSettings.IxbeLiaFolder, "Received", "Characters");
            }
        }

        /// <summary>
        /// Pack a .plr for chat. Null if it will not fit or cannot be read, and error says so.
        /// A missing .bellatro is not an error.
        /// </summary>
        public static byte[] Pack(string plrPath, out string error)
        {
            error = null;
            try
            {
                // Reading the files can throw; the catch below turns any failure into a null
                // result, with the exception message in error.
                byte[] file = File.ReadAllBytes(plrPath);
                string bellatroPath = plrPath + ".bellatro";
                // A missing .bellatro becomes a zero-length block, which Unpack reads as no art.
                byte[] art = File.Exists(bellatroPath) ? File.ReadAllBytes(bellatroPath) : new byte[0];

                // Decrypt gives null unless the file looks like an encrypted character; in that
                // case the raw bytes are sent with the flag clear, and Unpack writes them back
                // unchanged.
                byte[] plain = Decrypt(file);
                bool encrypted = plain != null;

                using (MemoryStream raw = new MemoryStream())
                {
                    using (BinaryWriter w = new BinaryWriter(raw, Encoding.UTF8, true))
                    {
                        // Layout before compression is an Int32 length, the body bytes, an Int32
                        // length, then the art bytes; ReadBlock reads each pair back in this
                        // order. The writer leaves raw open so it can be rewound and copied below.
                        byte[] body = encrypted ? plain : file;
                        w.Write(body.Length);
                        w.Write(body);
                        w.Write(art.Length);
                        w.Write(art);
                    }

                    using (MemoryStream outp = new MemoryStream())
                    {
                        outp.WriteByte(1);                 // format version
                        // The two header bytes stay uncompressed: Unpack and NameIn check that
                        // byte 0 is 1, read byte 1 as the encrypted flag, and inflate from offset
                        // 2.
                        outp.WriteByte(encrypted ? (byte)1 : (byte)0);
                        // The deflate stream must be disposed before ToArray so its last block is
                        // flushed into outp; leaveOpen keeps outp readable after that.
                        using (DeflateStream z = new DeflateStream(outp, CompressionMode.Compress, CompressionLevel.Default, true))
                        {
                            raw.Position = 0;
                            raw.CopyTo(z);
                        }
                        byte[] packed = outp.ToArray();
                        // The limit includes the two header bytes; a 70000-byte result, for
                        // example, is refused and reported as 68 KB by integer division.
                        if (packed.Length > 61440)
                        {
                            error = "That character is too big to send (" + (packed.Length / 1024).ToString() + " KB).";
                            return null;
                        }
                        return packed;
                    }
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                error = "Could not read the character: " + e.Message;
                return null;
            }
        }

        /// <summary>
        /// Write a packed character into the received folder. Returns the .plr path.
        /// </summary>
        public static string Unpack(byte[] payload, string name, string code)
        {
            try
            {
                // Anything shorter than the two header bytes plus one data byte, or with another
                // version byte, is refused.
                if (payload == null || payload.Length < 3 || payload[0] != 1)
                {
                    return null;
                }
                bool encrypted = payload[1] == 1;

                byte[] file;
                byte[] art;
                using (MemoryStream inp = new MemoryStream(payload, 2, payload.Length - 2))
                using (DeflateStream z = new DeflateStream(inp, CompressionMode.Decompress))
                using (BinaryReader r = new BinaryReader(z))
                {
                    file = ReadBlock(r);
                    art = ReadBlock(r);
                }

                // Encrypt takes no padding, so the body length must be a whole number of 16-byte
                // blocks. Bodies that Pack decrypted always are, because Decrypt accepts no other
                // lengths; any other length throws and ends in the catch.
                byte[] bytes = encrypted ? Encrypt(file) : file;

                // Safe cleans the name but the code is used as given, so the full path's directory
                // is compared, ignoring case, with the folder. A path that would land anywhere but
                // directly inside Folder gives null.
                string path = Path.Combine(Folder, Safe(name) + "-" + code + ".plr");
                string folder = Path.GetFullPath(Folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(path)), folder, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                Directory.CreateDirectory(Folder);
                File.WriteAllBytes(path, bytes);
                string bellatroPath = path + ".bellatro";
                // With no art, an older .bellatro at the same path is deleted so it is not paired
                // with the new .plr.
                if (art.Length > 0)
                {
                    File.WriteAllBytes(bellatroPath, art);
                }
                else if (File.Exists(bellatroPath))
                {
                    File.Delete(bellatroPath);
                }
                return path;
            }
            catch (Exception e)
            {
                // Any failure, such as bad deflate data or a write error, is logged and gives
                // null.
                ClientLog.LogException(e);
                return null;
            }
        }

        /// <summary>The name in a packed character, or empty.</summary>
        public static string NameIn(byte[] payload)
        {
            try
            {
                // Only payloads with the encrypted flag are parsed, since only then is the body
                // the decrypted file whose fields can be read; anything else gives an empty name.
                if (payload == null || payload.Length < 3 || payload[0] != 1 || payload[1] != 1)
                {
                    return "";
                }
                using (MemoryStream inp = new MemoryStream(payload, 2, payload.Length - 2))
                using (DeflateStream z = new DeflateStream(inp, CompressionMode.Decompress))
                using (BinaryReader r = new BinaryReader(z))
                using (BinaryReader f = new BinaryReader(new MemoryStream(ReadBlock(r))))
                {
                    // When the leading Int32 is 135 or more, three fields of 8, 4 and 8 bytes are
                    // skipped before the length-prefixed name string.
                    if (f.ReadInt32() >= 135)
                    {
                        f.ReadUInt64();
                        f.ReadUInt32();
                        f.ReadUInt64();
                    }
                    return f.ReadString();
                }
            }
            catch
            {
                // A read past the end or bad data gives an empty name instead of an exception.
                return "";
            }
        }

        /// <summary>
        /// Reads an Int32 length, then that many bytes in chunks of at most 81920, since a Read on
        /// the deflate stream may return fewer bytes than asked. If the stream ends early the loop
        /// stops and a shorter array comes back instead of an error; a negative length throws
        /// InvalidDataException.
        /// </summary>
        private static byte[] ReadBlock(BinaryReader r)
        {
            int length = r.ReadInt32();
            if (length < 0)
            {
                throw new InvalidDataException();
            }
            using (MemoryStream m = new MemoryStream())
            {
                byte[] buffer = new byte[81920];
                while (m.Length < length)
                {
                    int n = r.Read(buffer, 0, (int)Math.Min(buffer.Length, length - m.Length));
                    if (n == 0)
                    {
                        break;
                    }
                    m.Write(buffer, 0, n);
                }
                return m.ToArray();
            }
        }

        /// <summary>
        /// A blank or null name becomes "Character"; otherwise it is trimmed, each invalid file
        /// name character becomes '_', and the result is cut to 24 characters, so "  Bob/Jr  "
        /// gives "Bob_Jr".
        /// </summary>
        private static string Safe(string name)
        {
            string s = string.IsNullOrWhiteSpace(name) ? "Character" : name.Trim();
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                s = s.Replace(c, '_');
            }
            return s.Length > 24 ? s.Substring(0, 24) : s;
        }

        /// <summary>
        /// A file counts as encrypted only when its length is a whole number of 16-byte blocks and
        /// the first Int32 of the decrypted data is from 1 to 1999. Any other result, or a
        /// transform error, gives null. No padding is removed, so the clear bytes are as long as
        /// the file.
        /// </summary>
        private static byte[] Decrypt(byte[] file)
        {
            if (file.Length == 0 || file.Length % 16 != 0)
            {
                return null;
            }
            try
            {
                using (RijndaelManaged aes = new RijndaelManaged())
                {
                    aes.Padding = PaddingMode.None;
                    using (ICryptoTransform d = aes.CreateDecryptor(Key, Key))
                    {
                        byte[] clear = d.TransformFinalBlock(file, 0, file.Length);
                        int length = BitConverter.ToInt32(clear, 0);
                        return length > 0 && length < 2000 ? clear : null;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Inverse of Decrypt, with Key as both key and IV and no padding; an input that is not a
        /// multiple of 16 bytes makes TransformFinalBlock throw.
        /// </summary>
        private static byte[] Encrypt(byte[] plain)
        {
            using (RijndaelManaged aes = new RijndaelManaged())
            {
                aes.Padding = PaddingMode.None;
                using (ICryptoTransform e = aes.CreateEncryptor(Key, Key))
                {
                    return e.TransformFinalBlock(plain, 0, plain.Length);
                }
            }
        }

        /// <summary>The chat tag for a character.</summary>
        public static string Tag(string code, Player look)
        {
            // The player supplies both the style hex and the name hex, so Link passes a fresh
            // Player named after the file when no character is loaded.
            StyleLook s = StyleLook.Of(look);
            return "[i/" + ShareKinds.Letter(ShareKind.Character) + code + s.Hex()
                + ShareKinds.NameHex(look.name) + ":" + ShareKinds.Item(ShareKind.Character) + "]";
        }

        /// <summary>
        /// Upload and Fetch build the archive item and file name from the code alone, so a receiver
        /// can find the upload from the chat tag with no other link.
        /// </summary>
        private static string ArchiveItem(string code)
        {
            return "ixbelia-plr-" + code;
        }

        private static string ArchiveFile(string code)
        {
            return code + ".plr";
        }

        /// <summary>
        /// Upload a character we are sending, once.
        /// </summary>
        public static ArchiveStore.Job Upload(string code)
        {
            // Only a finished transfer that we are sending is uploaded. The lock on t together
            // with the ?? assignment makes concurrent callers share the first job, so the bytes go
            // up once.
            ShareTransfer.Transfer t = ShareTransfer.Get(code);
            if (t == null || !t.Sending || !t.Complete)
            {
                return null;
            }
            lock (t)
            {
                // The upload title uses the inbox item's name when one is found, else an empty
                // name.
                string name = ShareInbox.Find(code, ShareKind.Character)?.Name ?? "";
                return t.Archive ?? (t.Archive = ArchiveStore.Upload(ArchiveItem(code), ArchiveFile(code), t.Bytes, "IxbeLia character: " + name, "terraria;character;ixbelia"));
            }
        }

        /// <summary>
        /// Upload the cover picture for a character we are sending.
        /// </summary>
        public static ArchiveStore.Job UploadImage(string code)
        {
            ShareTransfer.Transfer t = ShareTransfer.Get(code);
            if (t == null || !t.Sending || !t.Complete)
            {
                return null;
            }
            ShareInbox.Item item;
            lock (t)
            {
                item = ShareInbox.Find(code, ShareKind.Character);
                string name = item?.Name ?? "";
                StyleLook look = item?.Look;
                // Name, look and bytes are taken into locals under the lock, so the delayed
                // callbacks use these values. Each call starts a new job and replaces t.Image.
                byte[] bytes = t.Bytes;
                return t.Image = ShareImage.Upload(ShareKind.Character, code, () => bytes, () => ShareImage.CharacterCover(name, look));
            }
        }

        /// <summary>The cover for a character we have not opened, falling back to fetching the file.</summary>
        public static void FetchImage(string code, string link)
        {
            // Expect gives the transfer for this code. Nothing happens if the file has already
            // arrived, is ours, or already has an image job.
            ShareTransfer.Transfer t = ShareTransfer.Expect(code, ShareKind.Character);
            if (t.Complete || t.Sending || t.Image != null)
            {
                return;
            }
            t.Image = ShareImage.Fetch(ShareKind.Character, code, link, bytes =>
            {
                // Fetched bytes count only if they carry this same code; otherwise the callback
                // returns false. The second callback queues Fetch on the main thread.
                if (ShareTransfer.CodeOf(bytes) != code)
                {
                    return false;
                }
                Main.QueueMainThreadAction(() => ShareTransfer.Deliver(code, ShareKind.Character, bytes));
                return true;
            }, () => Main.QueueMainThreadAction(() => Fetch(code)));
        }

        /// <summary>
        /// Get a character we were sent. The URL is rebuilt from the code,
        /// and the code check rejects a stranger's upload.
        /// </summary>
        public static void Fetch(string code)
        {
            // Skips when the transfer is complete, is ours, or already has a fetch job in
            // t.Archive.
            ShareTransfer.Transfer t = ShareTransfer.Expect(code, ShareKind.Character);
            if (t.Complete || t.Sending || t.Archive != null)
            {
                return;
            }
            // The callback accepts only bytes that embed this code and queues delivery on the main
            // thread; the last argument reports t.Complete.
            t.Archive = ArchiveStore.Fetch(ArchiveStore.Url(ArchiveItem(code), ArchiveFile(code)), bytes =>
            {
                if (ShareTransfer.CodeOf(bytes) != code)
                {
                    return false;
                }
                Main.QueueMainThreadAction(() => ShareTransfer.Deliver(code, ShareKind.Character, bytes));
                return true;
            }, () => t.Complete);
        }

        /// <summary>
        /// Put a character in the chat box, as a link the recipient can read in the game.
        /// </summary>
        public static string Link(string plrPath, Player loaded, out ShareInbox.Item item)
        {
            item = null;
            string error;
            // A pack failure is shown in chat and gives null, with item left null.
            byte[] packed = Pack(plrPath, out error);
            if (packed == null)
            {
                ClientChat.Error(error);
                return null;
            }
            // Register stores the packed bytes under a new code. Remember names the inbox item
            // after the loaded player or, without one, after the file name.
            string code = ShareTransfer.Register(ShareKind.Character, packed);
            item = ShareInbox.Remember(code, ShareKind.Character, loaded?.name ?? Path.GetFileNameWithoutExtension(plrPath),
                true, loaded != null ? StyleLook.Of(loaded) : null);
            // A path already on the item is kept; only a missing one is set to this file.
            if (item.Path == null)
            {
                item.Path = plrPath;
            }
            return Tag(code, loaded ?? new Player { name = Path.GetFileNameWithoutExtension(plrPath) });
        }
    }
}
