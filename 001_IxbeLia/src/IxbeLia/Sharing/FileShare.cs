/*
 * Shares arbitrary files through chat by uploading their bytes with ImageTransfer and putting a
 * hex-encoded item tag in the chat line, and rebuilds, downloads and checks such files from tags
 * others post. AttachFile hashes the data into a content id, starts a background Upload and types
 * a provisional tag (flag 2) into chat; TakeTag turns that tag into a chat attachment whose final
 * Tag appears once Upload has built it. Snippet parses either kind of tag into a FileCard and may
 * start Download, which fetches the pieces and verifies the hash before saving. Entries live in a
 * shared id-keyed dictionary guarded by locks, while their volatile status fields are written from
 * background tasks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using IxbeLia.ChatImages;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Items;
using IxbeLia.Languages;
using IxbeLia.Transfer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.UI.Chat;

namespace IxbeLia.Sharing
{
    public static class FileShare
    {
        /// <summary>
        /// Letter the tag prefix "[i/a" carries after "i/"; PendingTag and BuildTag spell it out
        /// literally.
        /// </summary>
        public const char Letter = 'a';
        /// <summary>
        /// Item number placed after the colon in every file tag, and the fallback icon for types
        /// Icon has no case for.
        /// </summary>
        public const int VanillaItem = 1869;
        /// <summary>
        /// Most upload pieces whose ids go straight into the tag; with more, Upload stores the
        /// piece list itself as an index upload.
        /// </summary>
        private const int DirectIds = 6;
        /// <summary>
        /// 8 MiB (8 × 1024 × 1024): files from others no larger than this start downloading as soon
        /// as Snippet parses their tag.
        /// </summary>
        public const long AutoDownload = 8388608L;

        public static string ReceivedFolder
        {
            get { return Path.Combine(ClientSettings.IxbeLiaFolder, "Received", "Files"); }
        }

        /// <summary>
        /// Null ids yield null rather than throwing; the lock matters because Snippet, AttachFile
        /// and this method can run from different threads.
        /// </summary>
        public static Entry Get(string id)
        {
            lock (_entries)
                return id != null && _entries.TryGetValue(id, out Entry e) ? e : null;
        }

        /// <summary>
        /// Order matters: the ".rainbow.xml" and ".isasong" suffixes are tested before the
        /// extension switch, so "x.rainbow.xml" is never reported as plain Text. A bare ".xml"
        /// counts as rainbow letters only when path points to a readable file that parses.
        /// </summary>
        public static FileType TypeOf(string name, string path = null)
        {
            string ext = Path.GetExtension(name ?? "").ToLowerInvariant();
            if ((name ?? "").EndsWith(".rainbow.xml", StringComparison.OrdinalIgnoreCase))
                return FileType.RainbowLetters;
            if ((name ?? "").EndsWith(".isasong", StringComparison.OrdinalIgnoreCase))
                return FileType.Song;
            if (PictureFiles.IsPicture(name ?? "") || PictureFiles.IsVideo(name ?? ""))
                return FileType.Picture;
            switch (ext)
            {
                case ".plr":
                    return FileType.Character;
                case ".teditsch":
                    return FileType.Schematic;
                case ".isaitem":
                    return FileType.Item;
                case ".tilemap":
                    return FileType.TileMap;
                case ".wld":
                    return FileType.World;
                case ".xml":
                    return IsRainbow(path) ? FileType.RainbowLetters : FileType.Text;
            }
            if (_audio.Contains(ext))
                return FileType.Audio;
            if (_archives.Contains(ext))
                return FileType.Archive;
            return _text.Contains(ext) ? FileType.Text : FileType.Other;
        }

        /// <summary>
        /// Only files under 4 MiB are read and parsed; any read or parse exception counts as not
        /// rainbow.
        /// </summary>
        private static bool IsRainbow(string path)
        {
            try
            {
                return path != null && File.Exists(path) && new FileInfo(path).Length < 4194304L
                    && RainbowFont.Parse(File.ReadAllText(path)).Count > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Maps each file type to the item number drawn as its icon; unmatched types use
        /// VanillaItem.
        /// </summary>
        public static int Icon(FileType type)
        {
            switch (type)
            {
                case FileType.Picture: return 1424;
                case FileType.Character: return 498;
                case FileType.Schematic: return 3061;
                case FileType.Item: return 48;
                case FileType.RainbowLetters: return 495;
                case FileType.TileMap: return 1071;
                case FileType.World: return 4766;
                case FileType.Text: return 149;
                case FileType.Archive: return 346;
                case FileType.Audio: return 576;
                case FileType.Song: return 508;
                default: return VanillaItem;
            }
        }

        /// <summary>
        /// Display name for a type; unmatched types read "File".
        /// </summary>
        public static string TypeName(FileType type)
        {
            switch (type)
            {
                case FileType.RainbowLetters: return "Rainbow letters";
                case FileType.TileMap: return "Tilemap";
                case FileType.World: return "World";
                case FileType.Text: return "Text";
                case FileType.Archive: return "Archive";
                case FileType.Audio: return "Audio";
                case FileType.Song: return "Song";
                case FileType.Item: return "IxbeLia items";
                case FileType.Character: return "Character";
                case FileType.Schematic: return "Schematic";
                case FileType.Picture: return "Picture";
                default: return "File";
            }
        }

        /// <summary>
        /// Tries the specialised sharers first and falls back to a generic file upload. An .isaitem
        /// file with zero items, or a .json/.txt under 64 KiB that is not a style template, drops
        /// through to AttachFile. Nothing happens from the main menu, and any exception is logged
        /// and shown in chat instead of propagating.
        /// </summary>
        public static bool Attach(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || Main.gameMenu)
                return false;
            try
            {
                string ext = Path.GetExtension(path).ToLowerInvariant();
                // Pictures and videos go to the chat image attachments only while that feature is
                // enabled; otherwise they are shared as generic files.
                if ((PictureFiles.IsPicture(path) || PictureFiles.IsVideo(path)) && ChatImages.ChatImages.Enabled)
                    return ChatAttachments.AddFile(path);
                if (ext == ".plr")
                    return ShareChat.LinkCharacter(path, null);
                if (ext == ".teditsch")
                {
                    ShareChat.LinkSchematic(path);
                    return true;
                }
                if (ext == ".isaitem")
                {
                    List<ItemDesign> items = ItemFiles.Read(File.ReadAllText(path));
                    if (items.Count > 0)
                    {
                        foreach (ItemDesign item in items)
                            ItemShare.PutInChat(item);
                        return true;
                    }
                }
                if ((ext == ".json" || ext == ".txt") && new FileInfo(path).Length < 65536L)
                {
                    StyleLook look = StyleLook.FromTemplate(File.ReadAllText(path));
                    if (look != null)
                    {
                        ShareChat.LinkStyle(look, Path.GetFileNameWithoutExtension(path));
                        return true;
                    }
                }
                return AttachFile(File.ReadAllBytes(path), Path.GetFileName(path), path);
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
                ClientChat.Error("Could not attach " + Path.GetFileName(path) + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Wraps rainbow-letter XML as a "&lt;title&gt;.rainbow.xml" file so TypeOf recognises it
        /// on the receiving side.
        /// </summary>
        public static bool AttachRainbow(string xml, string title)
        {
            // A blank title becomes "Rainbow letters"; characters invalid in file names are
            // replaced with '_' because the name may be written to disk.
            string name = (string.IsNullOrWhiteSpace(title) ? "Rainbow letters" : title.Trim()) + ".rainbow.xml";
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return AttachFile(Encoding.UTF8.GetBytes(xml), name, null);
        }

        /// <summary>
        /// Content is deduplicated by hash id: a second attach of the same bytes reuses the
        /// existing entry and starts no new upload unless the earlier one failed.
        /// </summary>
        public static bool AttachFile(byte[] data, string name, string localPath)
        {
            if (data == null || Main.gameMenu)
                return false;
            // 268435456 bytes is 256 MiB, the same limit the message states.
            if (data.Length > 268435456L)
            {
                ClientChat.Error(L10n.F("Files up to {0} MB.", new object[] { 256L }));
                return false;
            }
            string id = IdOf(data);
            Entry entry = Get(id);
            if (entry == null || entry.Error != null)
            {
                string local = localPath;
                // Data with no source file (e.g. AttachRainbow text) is first saved under
                // Shared/Files at a free name, so the entry always has a Path.
                if (local == null)
                {
                    string folder = Path.Combine(ClientSettings.IxbeLiaFolder, "Shared", "Files");
                    Directory.CreateDirectory(folder);
                    local = Free(Path.Combine(folder, name));
                    File.WriteAllBytes(local, data);
                }
                entry = new Entry { Id = id, Name = name, Size = data.Length, Mine = true, Path = local };
                // Busy is set before the entry is published so Download skips it while the upload
                // runs.
                entry.Busy = true;
                lock (_entries)
                    _entries[id] = entry;
                Entry uploading = entry;
                Task.Run(() => Upload(uploading, data));
            }
            // The provisional tag is registered in _pending so TakeTag can recognise it when the
            // chat line is taken.
            string tag = PendingTag(entry);
            lock (_pending)
                _pending[tag] = entry;
            // Opens chat if needed and types the tag followed by a space into the input.
            if (!Main.drawingPlayerChat)
                Main.OpenPlayerChat();
            ChatManager.AddChatText(FontAssets.MouseText.Value, tag + " ", Vector2.One);
            return true;
        }

        /// <summary>
        /// Provisional tag: flag byte 2, the 8-byte id, the size as four big-endian bytes, then the
        /// shortened name's UTF-8. It carries no piece ids, which Snippet reads from flag bit 2.
        /// </summary>
        private static string PendingTag(Entry e)
        {
            List<byte> blob = new List<byte> { 2 };
            blob.AddRange(ShareKinds.FromHex(e.Id));
            // Sizes above uint.MaxValue are clamped to it; e.g. 70000 bytes becomes 00 01 11 70.
            uint kb = (uint)Math.Min(0xFFFFFFFFL, e.Size);
            blob.Add((byte)(kb >> 24));
            blob.Add((byte)(kb >> 16));
            blob.Add((byte)(kb >> 8));
            blob.Add((byte)kb);
            blob.AddRange(Encoding.UTF8.GetBytes(ShortName(e.Name)));
            return "[i/a" + ShareKinds.Hex(blob.ToArray()) + ":" + VanillaItem + "]";
        }

        /// <summary>
        /// Returns false for text not produced by PendingTag. The delegates read owner's fields
        /// each time they run, so the attachment follows upload progress, errors and the final Tag.
        /// </summary>
        public static bool TakeTag(string tag)
        {
            Entry owner;
            lock (_pending)
            {
                if (!_pending.TryGetValue(tag, out owner))
                    return false;
            }
            return ChatAttachments.AddShare(owner.Name, tag,
                (SpriteBatch sb, Rectangle box) => FileCard.DrawIcon(sb, owner.Type, box, box.Height / 24f, 1f),
                () => owner.Ready,
                () => owner.Progress,
                () => owner.Error,
                null,
                () => owner.Tag);
        }

        /// <summary>
        /// Runs on a worker task. On success it fills the links, builds the final tag and sets
        /// Ready last; on failure Error holds the message. Busy is always cleared.
        /// </summary>
        private static void Upload(Entry e, byte[] data)
        {
            try
            {
                // Progress is scaled to at most 0.97 so the bar stays short of full until a
                // possible index upload and tag building finish.
                ImageTransferResult result = ImageTransfer.Upload(data, e.Name, p => e.Progress = p * 0.97f, null);
                string[] ids = Ids(result.Code);
                bool indexed = false;
                // With more than DirectIds pieces the code string is uploaded as its own file; its
                // pieces go in the tag and Indexed tells Download to resolve them first.
                if (ids.Length > DirectIds)
                {
                    ImageTransferResult index = ImageTransfer.Upload(Encoding.ASCII.GetBytes(result.Code), "index", null, null);
                    // Delete hashes from both uploads are kept together so the log line covers the
                    // index too.
                    result.DeleteHashes = result.DeleteHashes.Concat(index.DeleteHashes).ToArray();
                    ids = Ids(index.Code);
                    indexed = true;
                }
                e.Sent = result;
                e.ImgurIds = ids;
                e.Indexed = indexed;
                e.Tag = BuildTag(e.Id, e.Size, ids, indexed, e.Name);
                RememberSent(e, result);
                e.Progress = 1f;
                e.Ready = true;
            }
            catch (Exception ex)
            {
                e.Error = ex.Message;
                ClientLog.LogException(ex);
            }
            finally
            {
                e.Busy = false;
            }
        }

        /// <summary>
        /// Appends a tab-separated line with code, name, delete hashes and a timestamp to
        /// Transfer/Sent.txt; any failure is ignored so logging never fails the upload.
        /// </summary>
        private static void RememberSent(Entry e, ImageTransferResult result)
        {
            try
            {
                string log = Path.Combine(ClientSettings.IxbeLiaFolder, "Transfer", "Sent.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(log));
                File.AppendAllText(log, result.Code + "\t" + e.Name + "\t" + string.Join(",", result.DeleteHashes)
                    + "\t" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + Environment.NewLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expects a code beginning "isaf:" and splits the rest on dots, e.g. "isaf:ab.cd" gives
        /// ["ab", "cd"]; Download rebuilds the code the same way.
        /// </summary>
        private static string[] Ids(string code)
        {
            return code.Substring("isaf:".Length).Split('.');
        }

        /// <summary>
        /// Final tag layout: flag byte (1 when indexed, else 0), 8-byte id, 4-byte big-endian size,
        /// piece count, each piece id as a length byte plus ASCII, then the short name. Appending
        /// the name's hex to the blob's hex equals hex of the joined bytes, so Snippet reads the
        /// name as the trailing bytes.
        /// </summary>
        private static string BuildTag(string id, long size, string[] ids, bool indexed, string name)
        {
            List<byte> blob = new List<byte> { (byte)(indexed ? 1 : 0) };
            blob.AddRange(ShareKinds.FromHex(id));
            uint kb = (uint)Math.Min(0xFFFFFFFFL, size);
            blob.Add((byte)(kb >> 24));
            blob.Add((byte)(kb >> 16));
            blob.Add((byte)(kb >> 8));
            blob.Add((byte)kb);
            // The count and each length are single bytes, so these values must stay below 256.
            blob.Add((byte)ids.Length);
            foreach (string img in ids)
            {
                byte[] b = Encoding.ASCII.GetBytes(img);
                blob.Add((byte)b.Length);
                blob.AddRange(b);
            }
            string blobHex = ShareKinds.Hex(blob.ToArray());
            string nameHex = ShareKinds.Hex(Encoding.UTF8.GetBytes(ShortName(name)));
            return "[i/a" + blobHex + nameHex + ":" + VanillaItem + "]";
        }

        /// <summary>A name that fits in the tag: itself, or as much of its start as fits, a tilde and the extension.</summary>
        private static string ShortName(string name)
        {
            // Example: "a_very_long_picture_name.png" is 28 bytes; the stem is cut one character
            // at a time until "a_very_long_picture~.png" fits in exactly 24.
            name = (name ?? "").Trim();
            if (Encoding.UTF8.GetByteCount(name) <= 24)
                return name;
            string ext = name.EndsWith(".rainbow.xml", StringComparison.OrdinalIgnoreCase)
                ? name.Substring(name.Length - 12)
                : Path.GetExtension(name);
            // Extensions over 14 bytes are dropped so the stem keeps some room.
            if (Encoding.UTF8.GetByteCount(ext) > 14)
                ext = "";
            string stem = name.Substring(0, name.Length - ext.Length);
            // The loop stops at one character, so a stem of many multi-byte characters can still
            // leave the result above 24 bytes.
            while (stem.Length > 1 && Encoding.UTF8.GetByteCount(stem + "~" + ext) > 24)
                stem = stem.Substring(0, stem.Length - 1);
            return stem + "~" + ext;
        }

        /// <summary>The preview card for a file tag's hex payload, or null if the payload is malformed.</summary>
        public static TextSnippet Snippet(string body)
        {
            // Minimum length is 13 bytes for a provisional tag (flag, id, size) and 15 for a final
            // one, which also needs the count byte and at least one more.
            byte[] blob = ShareKinds.FromHex(body);
            // flags + id + size
            if (blob == null || blob.Length < (blob.Length > 0 && (blob[0] & 2) != 0 ? 13 : 15))
                return null;
            bool indexed = (blob[0] & 1) != 0;
            string id = ShareKinds.Hex(blob.Skip(1).Take(8).ToArray());
            // Provisional tags carry no links: a known entry is shown as is, otherwise a throwaway
            // entry that is not added to _entries.
            if ((blob[0] & 2) != 0)
                return new FileCard(Get(id) ?? new Entry
                {
                    Id = id,
                    Name = Encoding.UTF8.GetString(blob, 13, blob.Length - 13),
                    Size = ((long)blob[9] << 24) | ((long)blob[10] << 16) | ((long)blob[11] << 8) | blob[12],
                }, true);
            long size = ((long)blob[9] << 24) | ((long)blob[10] << 16) | ((long)blob[11] << 8) | blob[12];
            int count = blob[13];
            int at = 14;
            string[] ids = new string[count];
            for (int i = 0; i < count; i++)
            {
                // Each piece's length byte and bytes must lie inside the blob; a truncated tag
                // yields null instead of throwing.
                if (at >= blob.Length || at + 1 + blob[at] > blob.Length)
                    return null;
                ids[i] = Encoding.ASCII.GetString(blob, at + 1, blob[at]);
                at += 1 + blob[at];
            }

            string name = Encoding.UTF8.GetString(blob, at, blob.Length - at);

            Entry e;
            // A new id is registered once so later tags and Download share the same entry; the raw
            // body is kept as its Tag.
            lock (_entries)
            {
                if (!_entries.TryGetValue(id, out e))
                {
                    e = new Entry
                    {
                        Id = id,
                        Name = string.IsNullOrWhiteSpace(name) ? "file" : name,
                        Size = size,
                        ImgurIds = ids,
                        Indexed = indexed,
                        Tag = "[i/a" + body + ":" + VanillaItem + "]",
                    };
                    _entries[id] = e;
                }
                else if (e.ImgurIds == null) // our own file before its upload finished: take the links from the tag
                {
                    e.ImgurIds = ids;
                    e.Indexed = indexed;
                }
            }
            // Files up to AutoDownload come down on their own.
            if (!e.Mine && e.Size <= AutoDownload)
                Download(e);

            return new FileCard(e, false);
        }

        /// <summary>
        /// Returns at once if the file is already on disk, a transfer is running or no piece ids
        /// are known. Otherwise work moves to a task whose result shows in Progress, Ready and
        /// Error.
        /// </summary>
        public static void Download(Entry e)
        {
            if (e == null || e.Here || e.Busy || e.ImgurIds == null || e.ImgurIds.Length == 0)
                return;
            e.Busy = true;
            e.Error = null;
            e.Progress = 0f;
            Task.Run(delegate
            {
                try
                {
                    string code = "isaf:" + string.Join(".", e.ImgurIds);
                    // An indexed link first downloads the stored code string, then the file it
                    // names.
                    if (e.Indexed)
                        code = Encoding.ASCII.GetString(ImageTransfer.Download(code, null, null).Data);
                    ImageTransferFile file = ImageTransfer.Download(code, p => e.Progress = p, null);
                    // The hash of the received bytes must give the linked id, so mismatched data
                    // is reported as an error and never saved.
                    if (IdOf(file.Data) != e.Id)
                        throw new InvalidDataException("it isn't the file that was linked");
                    Directory.CreateDirectory(ReceivedFolder);
                    // The sender's name is sanitised and made free in Received/Files; Name is then
                    // updated to the name actually written.
                    string path = Free(Path.Combine(ReceivedFolder, SafeName(file.Name ?? e.Name)));
                    File.WriteAllBytes(path, file.Data);
                    e.Name = Path.GetFileName(path);
                    e.Path = path;
                    e.Ready = true;
                    e.Progress = 1f;
                }
                catch (Exception ex)
                {
                    e.Error = ex.Message;
                    ClientLog.LogException(ex);
                }
                finally
                {
                    e.Busy = false;
                }
            });
        }

        /// <summary>
        /// Content id: the first 8 bytes of the SHA-256 hash as hex, the 8 bytes both tag forms
        /// carry after the flag byte.
        /// </summary>
        private static string IdOf(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
                return ShareKinds.Hex(sha.ComputeHash(data).Take(8).ToArray());
        }

        /// <summary>
        /// Strips any directory part and replaces invalid characters; an empty or blank result
        /// becomes "file".
        /// </summary>
        private static string SafeName(string name)
        {
            name = Path.GetFileName(name ?? "file");
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return string.IsNullOrWhiteSpace(name) ? "file" : name;
        }

        /// <summary>The path itself if it is free, else the first free name with (2), (3), … before the extension, keeping a rainbow text's double extension together.</summary>
        internal static string Free(string path)
        {
            // Example: with "song.rainbow.xml" taken, stem "song.rainbow" and ext ".xml" become
            // "song" and ".rainbow.xml", giving "song (2).rainbow.xml". The loop runs until a name
            // is unused.
            if (!File.Exists(path))
                return path;
            string dir = Path.GetDirectoryName(path);
            string stem = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            if (stem.EndsWith(".rainbow", StringComparison.OrdinalIgnoreCase))
            {
                ext = ".rainbow" + ext;
                stem = stem.Substring(0, stem.Length - 8);
            }
            for (int n = 2; ; n++)
            {
                string p = Path.Combine(dir, stem + " (" + n + ")" + ext);
                if (!File.Exists(p))
                    return p;
            }
        }

        /// <summary>
        /// Binary units: 1572864 bytes gives "1.5 MB", 3000 bytes gives "3 KB", 512 gives "512 B".
        /// </summary>
        public static string SizeText(long bytes)
        {
            if (bytes >= 1024 * 1024)
                return (bytes / (double)(1024 * 1024)).ToString("0.0", CultureInfo.InvariantCulture) + " MB";
            if (bytes >= 1024)
                return (bytes / 1024.0).ToString("0", CultureInfo.InvariantCulture) + " KB";
            return bytes + " B";
        }

        /// <summary>
        /// Every entry by content id, shared by the UI thread and transfer tasks and accessed under
        /// a lock.
        /// </summary>
        private static readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();
        /// <summary>
        /// Extension lists TypeOf checks after its explicit cases, in order audio, archive, text.
        /// </summary>
        private static readonly string[] _audio = { ".mp3", ".ogg", ".wav", ".m4a", ".flac", ".opus" };
        private static readonly string[] _archives = { ".zip", ".rar", ".7z", ".gz", ".tar" };
        private static readonly string[] _text = { ".txt", ".md", ".json", ".log", ".cfg", ".ini", ".csv" };
        /// <summary>
        /// Provisional tag text mapped to its entry, filled by AttachFile and read by TakeTag.
        /// </summary>
        private static readonly Dictionary<string, Entry> _pending = new Dictionary<string, Entry>();

        /// <summary>
        /// One shared or received file. The volatile fields are written by upload and download
        /// tasks and polled by chat cards.
        /// </summary>
        public sealed class Entry
        {
            public string Id;
            public string Name;
            public long Size;
            public bool Mine;
            public string Path;
            public string Tag;
            public bool Indexed;
            public string[] ImgurIds;              // the link, in the order it's stored in the tag
            public ImageTransferResult Sent;      // ours: the upload result with its delete hashes
            public volatile float Progress;
            public volatile bool Busy;
            public volatile bool Ready;
            public volatile string Error;

            /// <summary>
            /// Recomputed on every read; for an .xml with a Path this can read and parse the file.
            /// </summary>
            public FileType Type { get { return TypeOf(Name, Path); } }
            /// <summary>
            /// True only while a file exists at Path, so Download runs again if a saved file is
            /// removed.
            /// </summary>
            public bool Here { get { return Path != null && File.Exists(Path); } }
        }
    }
}
