using IxbeLia.Building;
using IxbeLia.ChatImages;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Net.Pipe;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Terraria;
using Terraria.GameContent;
using Terraria.UI.Chat;

namespace IxbeLia.Sharing
{
    // ============================================= chat =============================================
    public static class ShareChat
    {
        private static bool _hooked;

        private static object _copiedList;
        private static int _copiedCount;
        private static int _copiedWidth;
        private static int _copiedHeight;
        private static string _copyClipboard;

        /// <summary>
        /// -1 on either means idle: no copy is recorded, or no settling count is running.
        /// </summary>
        private static long _copySequence = -1;
        private static int _copySettling = -1;

        // A share tag's live state, keyed by the tag.
        private static readonly Dictionary<string, Linked> _linked = new Dictionary<string, Linked>();

        private sealed class Linked
        {
            public ShareInbox.Item Item;
            public Func<bool> Ready;
            public Func<float> Progress;
            public Func<string> Error;
        }

        private static readonly Regex _tags = new Regex(@"\[i/([kw])([0-9a-f]{8})", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // A share item: [i/k<paste>:<item>], [i/y<paste>:<item>], [i/w<paste>:<item>] or [i/a<paste>:<item>].
        private static readonly Regex _shared = new Regex(@"\[i/(?<option>[kywa][0-9a-fA-F]{24,}):\d+\]", RegexOptions.Compiled);

        // A tag and nothing else.
        private static readonly Regex _wholeTag = new Regex(@"^\[i/[kywa][0-9a-fA-F]{24,}:\d+\]$", RegexOptions.Compiled);

        public static void Update()
        {
            // The hooks are added on the first call only, so calling Update every frame never
            // subscribes the handlers twice.
            if (!_hooked)
            {
                _hooked = true;
                ShareTransfer.Completed += ShareInbox.OnCompleted;
                IxbeLia.ChatImages.ChatData.Arrived += OnChatArrived;
            }
            ShareTransfer.Update();

            // ---- watch the system clipboard for copies ----
            try
            {
                List<TileCopy> cur = Selection.CopiedTiles;
                // A new copy can reuse the same list, so the count and the schematic size are
                // compared as well as the reference.
                if (cur != null && (!ReferenceEquals(cur, _copiedList) || cur.Count != _copiedCount || Selection.SchematicSizeX != _copiedWidth || Selection.SchematicSizeY != _copiedHeight))
                {
                    // The first list seen is whatever was copied before watching began, so it
                    // records no clipboard sequence and can never count as fresh.
                    bool firstSeen = _copiedList == null;
                    _copiedList = cur;
                    _copiedCount = cur.Count;
                    _copiedWidth = Selection.SchematicSizeX;
                    _copiedHeight = Selection.SchematicSizeY;
                    if (!firstSeen && cur.Count > 0)
                    {
                        // Not "now": the editor puts the copy on the clipboard a frame or two
                        // later. On Windows GetClipboardSequenceNumber lets us tell the copy from
                        // whatever was already there, however fast that lands; elsewhere 0 marks
                        // the copy and the clipboard signature decides.
                        _copySequence = HostOS.IsWindows ? GetClipboardSequenceNumber() : 0;
                        _copyClipboard = null;
                        _copySettling = 0;
                    }
                }
                else if (_copySettling >= 0)
                {
                    // After 20 quiet frames the clipboard is taken to hold the copy, and its
                    // signature is kept for CopyIsFresh on systems without the sequence number.
                    if (++_copySettling > 20)
                    {
                        _copySettling = -1;
                        _copyClipboard = ClipboardSignature();
                    }
                }
            }
            catch { }
        }

        // What is on the system clipboard right now, as a cheap signature.
        private static string ClipboardSignature()
        {
            try
            {
                // Every failure returns the same "?", so two failed reads compare equal.
                string text = Desktop.ClipboardText;
                return (Desktop.HasClipboardImage ? "image" : "") + "#" + text.Length + ":" + text.GetHashCode() + "#" + string.Join("|", Desktop.ClipboardFiles());
            }
            catch { return "?"; }
        }

        // Per tag, not per whole send, because one message can carry several.
        public static void OnSend(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf("[i/", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }
            // This pattern matches only k and w with 8 hex digits and ignores case, hence the
            // lowercasing. Styles and files are never pushed from here.
            foreach (Match match in _tags.Matches(text))
            {
                ShareTransfer.Push(match.Groups[2].Value.ToLowerInvariant());
            }
        }

        // k = character, y = style, w = schematic.
        private static ShareKind KindOf(string tag) => tag.StartsWith("[i/k") ? ShareKind.Character : tag.StartsWith("[i/y") ? ShareKind.Style : ShareKind.Schematic;

        public static bool IsWholeShareTag(string link) => link != null && _wholeTag.IsMatch(link);

        /// <summary>Any share tag, wherever it sits in a message.</summary>
        public static bool IsShareTag(string link) => link != null && _shared.IsMatch(link);

        /// <summary>
        /// Anything that could hold a share tag. Cheap, so a plain message goes through as it always did.
        /// </summary>
        public static bool HasShareTag(string text) => text != null && text.IndexOf("[i/", StringComparison.Ordinal) >= 0 && _shared.IsMatch(text);

        // ============================================= the chat box =============================================

        // Records the tag's live state and types the tag into the chat box.
        private static void Attach(string tag, ShareInbox.Item item, Func<bool> ready = null, Func<float> progress = null, Func<string> error = null)
        {
            if (string.IsNullOrEmpty(tag) || item == null || Main.gameMenu)
            {
                return;
            }
            // Attaching the same tag again replaces its earlier state.
            _linked[tag] = new Linked { Item = item, Ready = ready, Progress = progress, Error = error };
            if (!Main.drawingPlayerChat)
            {
                Main.OpenPlayerChat();
            }
            // The trailing space keeps whatever is typed next out of the tag.
            ChatManager.AddChatText(FontAssets.MouseText.Value, tag + " ", Vector2.One);
        }

        /// <summary>
        /// Strips every share tag from what is about to be sent, attaching it below the message.
        /// </summary>
        public static string TakeShared(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf("[i/", StringComparison.Ordinal) < 0)
            {
                return text;
            }
            bool any = false;
            string rest = _shared.Replace(text, m =>
            {
                string tag = m.Value;
                // tag[3] is the kind letter right after "[i/". _shared only accepts lowercase
                // letters there.
                if (tag[3] == 'a')
                {
                    if (FileShare.TakeTag(tag))
                    {
                        any = true;
                        return "";
                    }
                    // A file tag that FileShare won't take stays in the message text.
                    return tag;
                }
                ShareKind kind = KindOf(tag);
                _linked.TryGetValue(tag, out Linked have);
                ShareInbox.Item item = have != null ? have.Item : null;
                string label = item == null || string.IsNullOrWhiteSpace(item.Name) ? kind.ToString() : item.Name;
                Action<SpriteBatch, Rectangle> draw = item == null ? (Action<SpriteBatch, Rectangle>)null : (sb, box) => ShareCard.DrawArt(sb, kind, item, box, box.Height / 24f, 1f);
                // If the attachment is refused, the tag stays in the message as typed.
                if (!ChatAttachments.AddShare(label, tag, draw, have != null ? have.Ready : null, have != null ? have.Progress : null, have != null ? have.Error : null, () => Sent(tag)))
                {
                    return tag;
                }
                any = true;
                return "";
            });
            if (!any)
            {
                return text;
            }
            // Taking the tag out of a line leaves a double space wherever it sat in the middle of one.
            return Regex.Replace(rest, " {2,}", " ").Trim();
        }

        private static void Sent(string tag)
        {
            Match match = _shared.Match(tag);
            if (match.Success)
            {
                string option = match.Groups["option"].Value.ToLowerInvariant();
                // Styles travel whole in the tag and files go through FileShare, so only k and w
                // push. For w only the first 8 hex digits are used, the same as in OnSend.
                if (option[0] != 'y' && option[0] != 'a')
                {
                    ShareTransfer.Push(option.Substring(1, 8));
                }
            }
        }

        /// <summary>Posts the character with one clickable thumbnail.</summary>
        public static bool LinkCharacter(string plrPath, Player loaded = null)
        {
            if (loaded == null)
            {
                loaded = CharacterPresets.LoadFile(plrPath, out _);
            }
            if (loaded == null)
            {
                ClientChat.Error("That .plr can't be read, so it can't be sent.");
                return false;
            }
            string tag = CharacterShare.Link(plrPath, loaded, out ShareInbox.Item item);
            string code = item != null ? item.Code : null;
            // These are asked now, ahead of the callbacks below, which ask again every time the
            // attachment is checked.
            Imaged(code);
            Archived(code);
            Attach(tag, item, () =>
            {
                ArchiveStore.Job image = Imaged(code);
                ArchiveStore.Job file = Archived(code);
                // The share is ready when there is no picture job, when the picture is done, or
                // when the picture job has stopped and the file is done.
                return image == null || image.Done ||
                       !image.Busy && file != null && file.Done;
            }, () =>
            {
                ArchiveStore.Job image = Imaged(code);
                // The picture's progress is shown while it is busy, then the file's. It reads 1
                // when neither job exists.
                return image is not null && image.Busy ? image.Progress : Archived(code)?.Progress ?? 1f;
            }, () =>
            {
                ArchiveStore.Job image = Imaged(code);
                ArchiveStore.Job file = Archived(code);
                // The error shows only when both uploads have failed. One failure is not enough.
                return image is not null && image.Failed && file is not null && file.Failed
                    ? "it couldn't be uploaded (Imgur nor archive.org)" : null;
            });
            return tag != null;
        }

        // Over the pipe nothing is uploaded.
        private static ArchiveStore.Job Imaged(string code) => code != null && !ViaPipe ? CharacterShare.UploadImage(code) : null;

        /// <summary>
        /// The file record of a share tag whose upload is done. Null when the file isn't up yet.
        /// </summary>
        public static byte[] FileRecord(string tag)
        {
            Match match = _shared.Match(tag ?? "");
            if (!match.Success)
            {
                return null;
            }
            string option = match.Groups["option"].Value.ToLowerInvariant();
            // A character's paste is 8 hex digits and a schematic's is 16. Styles and files have
            // no file record.
            string paste = option[0] == 'k' ? option.Substring(1, 8) : option[0] == 'w' ? option.Substring(1, 16) : null;
            if (paste == null)
            {
                return null;
            }
            ArchiveStore.Job job = ShareImage.Uploaded(option[0] == 'k' ? ShareKind.Character : ShareKind.Schematic, paste);
            if (job == null || !job.Done || job.Link == null)
            {
                return null;
            }
            return ChatData.FileRecord(option[0], paste, job.Link);
        }

        /// <summary>On when the pipe is enabled and ready.</summary>
        public static bool ViaPipe => PipeNet.Enabled && PipeNet.Ready;

        private static ArchiveStore.Job Archived(string code) => code != null && !ViaPipe ? CharacterShare.Upload(code) : null;

        /// <summary>
        /// Prefetches what arrived with a chat packet: a character's picture or file, or a schematic's picture.
        /// </summary>
        private static void OnChatArrived(IxbeLia.ChatImages.ChatData.Packet packet)
        {
            foreach (string link in packet.Links)
            {
                Match match = _shared.Match(link ?? "");
                if (!match.Success)
                {
                    continue;
                }
                string option = match.Groups["option"].Value.ToLowerInvariant();
                if (option[0] == 'k')
                {
                    string code = option.Substring(1, 8);
                    ShareTransfer.Transfer already = ShareTransfer.Get(code);
                    // A character already being sent or already received is not fetched again.
                    if (already is not null && (already.Sending || already.Complete))
                    {
                        continue;
                    }
                    // When the packet carries a picture link, only the picture is fetched.
                    // Otherwise the character itself is.
                    string avatar = packet.Files.Where(f => f.Item1 == 'k' && f.Item2 == code).Select(f => f.Item3).FirstOrDefault();
                    if (avatar is not null) CharacterShare.FetchImage(code, avatar); else CharacterShare.Fetch(code);
                }
                else if (option[0] == 'w')
                {
                    string paste = option.Substring(1, 16);
                    string url = packet.Files.Where(f => f.Item1 == 'w' && f.Item2 == paste).Select(f => f.Item3).FirstOrDefault();
                    // Snippet's result is dropped. It runs so that SchematicShare.Seen registers
                    // the schematic before its picture is fetched.
                    if (url is not null)
                    {
                        // Only the picture is fetched, not the schematic itself.
                        Snippet(option);
                        SchematicShare.FetchImage(paste, url);
                    }
                }
            }
        }

        /// <summary>Saves the character's .plr into Shared/Characters and posts it next to a thumbnail.</summary>
        public static bool LinkPlayer(Player player, string name = null)
        {
            if (player == null)
            {
                return false;
            }
            try
            {
                Player copy = player.SafeSerializedClone();
                // Only the clone is renamed. The live player keeps its name.
                copy.name = string.IsNullOrWhiteSpace(name) ? player.name : name;

                string dir = Path.Combine(ClientSettings.IxbeLiaFolder, "Shared", "Characters");
                Directory.CreateDirectory(dir);
                string safeName = copy.name;
                // Invalid file-name characters become '_'. A name left blank falls back to
                // "Character", and the time stamp gives each send its own file down to the second.
                foreach (char bad in Path.GetInvalidFileNameChars())
                {
                    safeName = safeName.Replace(bad, '_');
                }
                string path = Path.Combine(dir, (string.IsNullOrWhiteSpace(safeName) ? "Character" : safeName) + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".plr");
                // The character is linked only if the file was written. It is passed as the clone,
                // so the file isn't read back.
                return CharacterPresets.WriteFile(copy, path) && LinkCharacter(path, copy);
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
                ClientChat.Error("Could not send the character: " + e.Message);
                return false;
            }
        }

        public static void LinkStyle(StyleLook look, string name)
        {
            if (look == null)
            {
                return;
            }
            // An explicit name wins, then the style's own, then empty.
            look.Name = name ?? look.Name ?? "";
            // A style has no file behind it, so its whole payload is in the tag.
            ShareInbox.Item item = ShareInbox.Remember(look.Hex(), ShareKind.Style, look.Name, true, look);
            // The layout is "[i/y", the look's hex, the name's hex, ":" and the item. Snippet
            // reads the first 56 hex digits back as the look.
            Attach("[i/" + ShareKinds.Letter(ShareKind.Style) + look.Hex() + ShareKinds.NameHex(look.Name) + ":" + ShareKinds.Item(ShareKind.Style) + "]", item);
        }

        /// <summary>Posts a schematic already made.</summary>
        public static void LinkSchematic(string path) => AttachSchematic(SchematicShare.Link(path));

        /// <summary>Posts what is selected right now.</summary>
        public static void LinkCopied() => AttachSchematic(SchematicShare.LinkCopied());

        private static void AttachSchematic(string tag)
        {
            Match match = tag == null ? null : _shared.Match(tag);
            if (match is null || !match.Success)
            {
                return;
            }
            // This takes the 16 hex digits of paste after the kind letter.
            SchematicShare.Entry entry = SchematicShare.Get(match.Groups["option"].Value.Substring(1, 16).ToLowerInvariant());
            if (entry == null)
            {
                return;
            }
            ShareInbox.Item item = ShareInbox.Remember(entry.Code, ShareKind.Schematic, entry.Name, true, null, entry);
            // Checked once: Get() reads the disk, and this asks every frame.
            bool fits = ShareTransfer.Get(entry.Code) is not null;
            // A ready pipe counts only for a schematic that had a transfer when attached.
            Func<bool> viaPipe = () => fits && ViaPipe;
            // Over the pipe there is no image, so nothing to upload, to retry or to wait on.
            Func<ArchiveStore.Job> image = () => ViaPipe ? null : SchematicShare.UploadImage(entry);
            image();
            // The share is ready on the pipe, or when the picture is done, or when no picture is
            // uploading and the schematic isn't either.
            Attach(tag, item, () => viaPipe() || image() is { Done: true } || (image() is not { Busy: true } && !entry.Uploading),
                () => image() is not { Busy: true} ? (entry.Uploading ? entry.Progress : 1f) : image().Progress,
                () => !viaPipe() && image() is null or { Failed: true } && entry.Failed && !entry.Uploaded ? "it couldn't be uploaded (Imgur nor archive.org)" : null);
        }

        // ============================================= the clipboard =============================================

        /// <summary>
        /// True while what is on the system clipboard is still the selection the editor put there.
        /// On Windows that is one integer comparison; the signature comparison is what
        /// the other systems get, cached once the copy has settled.
        /// </summary>
        public static bool CopyIsFresh
        {
            get
            {
                // There is nothing to paste if no copy was recorded or the selection has since
                // emptied.
                if (_copySequence < 0 || Selection.CopiedTiles is not { Count: > 0 })
                {
                    return false;
                }
                // _copySequence is a long only so it can hold -1. The uint cast compares the real
                // sequence value.
                if (HostOS.IsWindows && GetClipboardSequenceNumber() == (uint)_copySequence)
                {
                    return true;
                }
                string now = ClipboardSignature();
                // Until the copy has settled there is no snapshot. The clipboard is then compared
                // with itself, so only an image or files make it stale.
                string recorded = _copyClipboard ?? now;
                return now == recorded && !Desktop.HasClipboardImage && Desktop.ClipboardFiles().Length == 0;
            }
        }

        [DllImport("user32.dll")] private static extern uint GetClipboardSequenceNumber();

        /// <summary>
        /// Styles, schematics, characters and files on the clipboard: each one is turned into a
        /// clickable tag and consumes the paste.
        /// </summary>
        public static bool TryPaste()
        {
            if (Main.gameMenu)
            {
                return false;
            }
            try
            {
                // Files are checked first, then style text, then a fresh selection. Style text on
                // the clipboard wins over a copied selection.
                string[] files = Desktop.ClipboardFiles();
                if (files.Length > 0)
                {
                    bool pasted = false;
                    foreach (string path in files)
                    {
                        string ext = Path.GetExtension(path).ToLowerInvariant();
                        if (ext == ".plr")
                        {
                            pasted |= LinkCharacter(path, null);
                        }
                        else if (ext == ".teditsch")
                        {
                            LinkSchematic(path);
                            // A schematic file counts as pasted even if LinkSchematic attaches
                            // nothing.
                            pasted = true;
                        }
                        else if (File.Exists(path) && !PictureFiles.IsPicture(path) && !PictureFiles.IsVideo(path))
                        {
                            // Pictures and videos keep their own path; everything else is a file.
                            pasted |= FileShare.Attach(path);
                        }
                    }
                    if (pasted)
                    {
                        ChatAttachments.TryPaste();
                        return true;
                    }
                }
                if (Desktop.HasClipboardText && StyleLook.FromTemplate(Desktop.ClipboardText) is StyleLook pasted1)
                {
                    LinkStyle(pasted1, "Style");
                    return true;
                }
                if (CopyIsFresh)
                {
                    // This is cleared first, so pasting again does not resend the same selection.
                    _copySequence = -1;
                    LinkCopied();
                    return true;
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
            return false;
        }

        // ============================================= chat paste ==============================================

        /// <summary>
        /// Turns the option text into a rendered, clickable thumbnail, or null if it is invalid.
        /// </summary>
        public static TextSnippet Snippet(string option)
        {
            // At least the kind letter plus 8 hex digits are needed.
            if (string.IsNullOrEmpty(option) || option.Length < 9 || Main.dedServ)
            {
                return null;
            }
            try
            {
                string hex = option.Substring(1).ToLowerInvariant();
                switch (option[0])
                {
                    case 'k':
                        // The layout is 8 digits of paste, 56 of look, then the name's hex, so 64
                        // is the shortest valid length.
                        if (hex.Length < 64 || !IsHex(hex))
                        {
                            return null;
                        }
                        string paste = hex.Substring(0, 8);
                        StyleLook look = StyleLook.FromHex(hex.Substring(8, 56));
                        string name = ShareKinds.NameFromHex(hex.Substring(64));
                        if (look == null)
                        {
                            return null;
                        }
                        look.Name = name;
                        ShareInbox.Item item = ShareInbox.Remember(paste, ShareKind.Character, name, false, look);
                        return new ShareCard(ShareKind.Character, item);
                    case 'y':
                        // The layout is 56 digits of look, then the name's hex.
                        if (hex.Length < 56 || !IsHex(hex))
                        {
                            return null;
                        }
                        StyleLook style = StyleLook.FromHex(hex.Substring(0, 56));
                        if (style == null)
                        {
                            return null;
                        }
                        style.Name = ShareKinds.NameFromHex(hex.Substring(56));
                        ShareInbox.Item styleItem = ShareInbox.Remember(style.Hex(), ShareKind.Style, style.Name, false, style);
                        return new ShareCard(ShareKind.Style, styleItem);
                    case 'a':
                        return IsHex(hex) ? FileShare.Snippet(hex) : null;
                    case 'w':
                        // <16 paste><width:4><height:4><name>
                        if (hex.Length < 24 || !IsHex(hex))
                        {
                            return null;
                        }
                        string pasteCode = hex.Substring(0, 16);
                        // Four hex digits give 0 to 65535. "ffff" reads as 65535.
                        int width = Convert.ToInt32(hex.Substring(16, 4), 16);
                        int height = Convert.ToInt32(hex.Substring(20, 4), 16);
                        string schematicName = ShareKinds.NameFromHex(hex.Substring(24));
                        SchematicShare.Entry schematic = SchematicShare.Seen(pasteCode, width, height, schematicName);
                        ShareInbox.Item schemItem = ShareInbox.Remember(schematic.Code, ShareKind.Schematic, schematic.Name, false, null, schematic);
                        return new ShareCard(ShareKind.Schematic, schemItem);
                    default:
                        return null;
                }
            }
            catch (Exception e)
            {
                ClientLog.LogException(e);
            }
            return null;
        }

        private static bool IsHex(string s)
        {
            foreach (char c in s)
            {
                // Only lowercase digits pass, so callers lowercase first. An empty string passes.
                if (c is not (>= '0' and <= '9' or >= 'a' and <= 'f'))
                {
                    return false;
                }
            }
            return true;
        }

        // The schematic behind the preview tooltip, chosen by the snippet that saw the mouse over it,
        // drawn by EndFrame once every other draw of the frame is behind it.
        internal static SchematicShare.Entry HoverPreview;

        /// <summary>
        /// The preview tooltip, after the last draw of the frame: while the mouse is on top of a
        /// schematic in the chat, its picture appears next to the cursor.
        /// </summary>
        public static void EndFrame(SpriteBatch sb)
        {
            SchematicShare.Entry entry = HoverPreview;
            // The field is cleared every frame, so the tooltip disappears unless a snippet sets it
            // again during the next frame.
            HoverPreview = null;
            Texture2D preview = SchematicShare.PreviewOf(entry);
            if (preview is null)
            {
                return;
            }
            // The picture fits in 260 by 170 and keeps its aspect. A 520x170 picture scales by 0.5
            // to 260x85, inside a 276x101 box.
            float scale = Math.Min(260f / preview.Width, 170f / preview.Height);
            int drawW = (int)(preview.Width * scale);
            int drawH = (int)(preview.Height * scale);
            // The box goes above and to the right of the cursor. When it would pass the top edge,
            // it moves below the cursor instead.
            var box = new Rectangle(Main.mouseX + 18, Main.mouseY - drawH - 44, drawW + 16, drawH + 16);
            if (box.Y < 4)
            {
                box.Y = Main.mouseY + 24;
            }
            // The screen width is converted to UI units. A scale near zero falls back to 1 to
            // avoid dividing by it.
            float uiScale = Main.UIScaleMatrix.M11 > 0.01f ? Main.UIScaleMatrix.M11 : 1f;
            int right = (int)(Main.screenWidth / uiScale) - 4;
            if (box.Right > right)
            {
                box.X = right - box.Width;
            }
            Utils.DrawInvBG(sb, box, new Color(25, 35, 70) * 0.95f);
            // A dark backing fills whatever the picture leaves transparent.
            sb.Draw(TextureAssets.MagicPixel.Value, new Rectangle(box.X + 8, box.Y + 8, drawW, drawH), new Rectangle(0, 0, 1, 1), new Color(10, 14, 28));
            sb.Draw(preview, new Rectangle(box.X + 8, box.Y + 8, drawW, drawH), Color.White);
        }
    }
}
