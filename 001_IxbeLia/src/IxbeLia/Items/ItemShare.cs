using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Identity;
using IxbeLia.Net.Pipe;

namespace IxbeLia.Items
{
    /// <summary>
    /// Putting an item in chat. The link carries a code for the item's
    /// bytes, and the bytes travel over the mod pipe to whoever asks for
    /// them.
    /// </summary>
    public static class ItemShare
    {
        /// <summary>
        /// The pipe channel that item offers and asks travel on.
        /// </summary>
        public const byte Channel = 75;
        /// <summary>
        /// Byte 0 of every message on the channel is Offer or Ask. Bytes 1 to 4 hold the code as a
        /// uint.
        /// </summary>
        const byte Offer = 1;
        const byte Ask = 2;

        static readonly Dictionary<string, ItemDesign> _known = new Dictionary<string, ItemDesign>();
        static readonly Dictionary<string, byte[]> _bytes = new Dictionary<string, byte[]>();
        static readonly Dictionary<string, uint> _asked = new Dictionary<string, uint>();

        /// <summary>
        /// Changes whenever something arrives, so what is waiting for an
        /// item knows to draw it rather than a question mark.
        /// </summary>
        public static int Version { get; private set; }

        public static string CodeOf(byte[] bytes)
        {
            // 32-bit FNV-1a over the item bytes. "x8" pads it to eight hex digits, so 0x1a2b gives
            // "00001a2b".
            var hash = 2166136261u;
            foreach(var b in bytes)
                hash = (hash ^ b) * 16777619u;
            return hash.ToString("x8");
        }

        /// <summary>
        /// Hands out the code for an item's bytes, registering them so they
        /// can be offered to others.
        /// </summary>
        public static string Register(Terraria.Item item)
        {
            var d = ItemDesign.Capture(item);
            // Stack is forced to 1, so the same item held in different stack sizes gets the same
            // code.
            d.Stack = 1;
            return Register(d);
        }

        public static string Register(ItemDesign d)
        {
            var bytes = d.ToBytes();
            var code = CodeOf(bytes);
            // Both maps are kept under the same code: the bytes to offer, and the design to show.
            _bytes[code] = bytes;
            _known[code] = d;
            return code;
        }

        /// <summary>
        /// The text to put where the message should point. The picture is
        /// the item itself and the link carries the code that tells the
        /// other side what to fetch.
        /// </summary>
        public static string Tag(ItemDesign d)
        {
            var code = Register(d);
            // Example shape: "[i/c00a1b2c3,p15:<net id>]". The ",p" part is left out when Prefix
            // is 0.
            var tag = "[i/c" + code;
            if(d.Prefix != 0)
                tag += ",p" + d.Prefix;
            var netId = d.Mark != null && d.Mark.NetId > 0 ? d.Mark.NetId : d.Type;
            return tag + ":" + LegacyItems.NetId(netId) + "]";
        }

        public static bool TryGet(string code, out ItemDesign design)
        {
            // Codes are stored lowercase, so any case matches.
            return _known.TryGetValue(code.ToLowerInvariant(), out design);
        }

        /// <summary>
        /// Offers the items linked in an outgoing message to everyone on the
        /// pipe.
        /// </summary>
        public static void OnSend(string text)
        {
            if(string.IsNullOrEmpty(text) || text.IndexOf("[i/", StringComparison.OrdinalIgnoreCase) < 0)
                return;

            // Only codes registered here have bytes, so SendOffer drops links to items learned
            // from no one.
            foreach(Match m in _codes.Matches(text))
                SendOffer(m.Groups[1].Value.ToLowerInvariant());
        }

        static void SendOffer(string code)
        {
            byte[] bytes;
            if(!PipeNet.CanSend || !_bytes.TryGetValue(code, out bytes))
                return;

            // Layout: 1 kind byte, 4 code bytes, then the item bytes.
            var data = new byte[5 + bytes.Length];
            data[0] = Offer;
            BitConverter.GetBytes(Convert.ToUInt32(code, 16)).CopyTo(data, 1);
            bytes.CopyTo(data, 5);
            PipeNet.Broadcast(Channel, data);
        }

        /// <summary>
        /// Asks the pipe for an item not held here, at most once every 600
        /// updates per code.
        /// </summary>
        public static void Missing(string code)
        {
            code = code.ToLowerInvariant();
            var now = Terraria.Main.GameUpdateCount;
            uint last;
            // Unsigned subtraction, so the 600-update gap holds across GameUpdateCount wrapping.
            if(_asked.TryGetValue(code, out last) && now - last < 600)
                return;
            // Stamped before the CanSend check, so an ask that could not be sent still waits out
            // the 600 updates.
            _asked[code] = now;

            if(!PipeNet.CanSend)
                return;

            var data = new byte[5];
            data[0] = Ask;
            BitConverter.GetBytes(Convert.ToUInt32(code, 16)).CopyTo(data, 1);
            PipeNet.Broadcast(Channel, data);
        }

        static bool _hooked;

        public static void Update()
        {
            if(!_hooked)
            {
                _hooked = true;
                PipeNet.OnMessage += OnMessage;
            }
        }

        static void OnMessage(PipeInbound m)
        {
            if(m.Channel != Channel || m.Data == null || m.Data.Length < 5)
                return;

            try
            {
                // Turned back into the same eight-digit lowercase form that CodeOf gives.
                var code = Convert.ToUInt32(BitConverter.ToUInt32(m.Data, 1)).ToString("x8");

                if(m.Data[0] == Ask)
                {
                    // Only codes held here are answered. An unknown ask is ignored.
                    if(_bytes.ContainsKey(code))
                        SendOffer(code);
                    return;
                }

                // An item already held is not taken again.
                if(m.Data[0] != Offer || _known.ContainsKey(code))
                    return;

                var bytes = new byte[m.Data.Length - 5];
                Array.Copy(m.Data, 5, bytes, 0, bytes.Length);
                // Bytes whose hash does not match their code are dropped, so one code always
                // stands for the same bytes.
                if(CodeOf(bytes) != code)
                    return;

                var d = ItemDesign.FromBytes(bytes, 0);
                if(d == null)
                    return;

                _known[code] = d;
                _bytes[code] = bytes;
                var from = m.FromPlayer >= 0 && m.FromPlayer < Terraria.Main.maxPlayers ? Terraria.Main.player[m.FromPlayer].name : "?";
                // The sender's name is recorded as the creator's only when the sender's identity
                // is the creator. An item passed on by someone else does not rename its maker.
                if(d.Mark.CreatorId != 0 && ClientIdentity.Of(m.FromPlayer) == d.Mark.CreatorId)
                    CreatorNames.Seen(d.Mark.CreatorId, from);

                // One inbox entry per mark id; a newer copy replaces the older one.
                Inbox.RemoveAll(delegate (Received r) { return r.Design.Mark.Id == d.Mark.Id; });
                Inbox.Insert(0, new Received { Design = d, From = from, When = DateTime.Now });
                if(Inbox.Count > 40)
                    Inbox.RemoveAt(Inbox.Count - 1);

                Version++;
                // Re-laid out so chat images waiting on this code draw the item.
                ChatImages.ChatImageLayout.Relayout();
            }
            catch(Exception e)
            {
                ClientLog.LogException(e);
            }
        }

        public sealed class Received
        {
            public ItemDesign Design;
            public string From;
            public DateTime When;
        }

        /// <summary>
        /// Items received from others, newest first, at most 40.
        /// </summary>
        public static readonly List<Received> Inbox = new List<Received>();

        /// <summary>
        /// Finds "c" plus eight hex digits anywhere in the options before the ':' or ']'. For
        /// example, "[i/p3,c00a1b2c3:5]" gives "00a1b2c3".
        /// </summary>
        static readonly Regex _codes = new Regex(@"\[i/[^:\]]*?c([0-9a-f]{8})", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Opens the item in the hub's item list.
        /// </summary>
        public static void Open(ItemDesign d)
        {
            Hub.HubMyItems.Show(d);
        }

        /// <summary>
        /// Puts the item's link into the chat line, opening chat if needed.
        /// </summary>
        public static void PutInChat(ItemDesign d)
        {
            var text = Tag(d);

            if(!Terraria.Main.drawingPlayerChat)
                Terraria.Main.OpenPlayerChat();

            Terraria.UI.Chat.ChatManager.AddChatText(Terraria.GameContent.FontAssets.MouseText.Value, text, Microsoft.Xna.Framework.Vector2.One);
        }

        /// <summary>Links the held item in chat.</summary>
        public static void ShareCommand(CommandContext command)
        {
            var held = Terraria.Main.LocalPlayer?.HeldItem;
            if(held == null || held.IsAir)
            {
                ClientChat.Error("Hold the item you want to link.");
                return;
            }
            var d = ItemDesign.Capture(held);
            // An unmarked item gets a fresh mark with the local player as creator before it is
            // linked.
            if(d.Mark == null)
                d.Mark = ItemMark.New();
            PutInChat(d);
        }
    }
}
