using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.GameContent;
using Terraria.UI;
using IxbeLia.Core;

namespace IxbeLia.Menu
{
    // The multiplayer page's sections (local, friends and servers) can be reordered by
    // pressing a collapsed section's header and dragging it up or down. The order is kept
    // in the settings.
    public static partial class LobbySections
    {
        private const string StoreKey = "LobbySectionOrder";

        /// <summary>
        /// The length is used as the rank of a section missing from the order, which places it
        /// after every listed one.
        /// </summary>
        private static readonly string[] Default = { "servers", "local", "friends" };
        // The order set by the last drop
        private static List<string> _order;

        private static readonly Dictionary<string, (Rectangle Box, int At)> Seen = new Dictionary<string, (Rectangle Box, int At)>();
        private static string _pressed;
        private static float _pressY;
        private static bool _moving;
        private static int _droppedAt;

        // The section each type belongs to
        private static string Group(int type)
        {
            switch (type)
            {
                case 1:
                case 2:
                case 3:
                    return "local";
                case 4:
                case 5:
                case 6:
                    return "friends";
                case 7:
                case 8:
                case 9:
                    return "servers";
                default: return null;
            }
        }

        // Orders two types by their section's place, then by type
        public static int Compare(int a, int b)
        {
            // Example: with the order servers, local, friends, Compare(2, 8) is positive, so type
            // 8 (servers) sorts first.
            int rank = Rank(a).CompareTo(Rank(b));
            return rank != 0 ? rank : a.CompareTo(b);
        }

        private static int Rank(int type)
        {
            int at = Order.IndexOf(Group(type));
            return at >= 0 ? at : Default.Length;
        }

        private static float MouseY
        {
            get
            {
                UserInterface ui = UserInterface.ActiveInstance;
                // Falls back to Main.mouseY when no UserInterface is active.
                return ui != null ? ui.MousePosition.Y : Main.mouseY;
            }
        }

        // A press on a collapsed section's header may start a drag
        public static void Press(int type, bool collapsed)
        {
            // A press on an expanded header clears _pressed, so no drag can start from it.
            _pressed = collapsed ? Group(type) : null;
            _pressY = MouseY;
            _moving = false;
        }

        // Remembers where a section was drawn, and ends a drag once the button is released
        public static void Track(int type, CalculatedStyle box)
        {
            string group = Group(type);
            if (group == null)
            {
                return;
            }
            // The timestamp lets Visible ignore sections that have not been drawn for 500 ms.
            Seen[group] = (new Rectangle((int)box.X, (int)box.Y, (int)box.Width, (int)box.Height), System.Environment.TickCount);
            if (_pressed != group)
            {
                return;
            }
            if (Main.mouseLeft)
            {
                // Moving more than 6 pixels turns the press into a drag
                if (!_moving && System.Math.Abs(MouseY - _pressY) > 6f)
                {
                    _moving = true;
                }
                return;
            }
            // A release without movement only clears the press.
            if (_moving)
            {
                Drop(group);
                _droppedAt = System.Environment.TickCount;
            }
            _pressed = null;
            _moving = false;
        }

        // Ends a drag that arrives as a click, and swallows clicks shortly after a drop
        public static bool SwallowClick(int type)
        {
            string group = Group(type);
            if (_pressed == group && _moving)
            {
                Drop(group);
                _pressed = null;
                _moving = false;
                _droppedAt = System.Environment.TickCount;
                return true;
            }
            _pressed = null;
            // Returns true for 250 ms after a drop so that the release is not also taken as a
            // click. TickCount subtraction still works across its wraparound.
            return System.Environment.TickCount - _droppedAt < 250;
        }

        // The sections drawn in the last 500 ms, in the current order, without the given one
        private static List<string> Visible(string except)
        {
            int now = System.Environment.TickCount;
            return Order.Where(g => g != except && Seen.TryGetValue(g, out var box) && now - box.At < 500).ToList();
        }

        // Puts the section at the place under the mouse and saves the new order
        private static void Drop(string group)
        {
            float y = MouseY;
            List<string> visible = Visible(group);
            // The insertion point is taken in the full order, so sections that are not visible
            // keep their relative place.
            List<string> order = Order.Where(g => g != group).ToList();
            // The last visible section whose center is above the mouse
            string above = visible.LastOrDefault(g => Seen[g].Box.Center.Y < y);
            int at;
            if (above != null)
            {
                // Example: with servers, local, friends and friends dragged to just below the
                // center of servers, at is 1 and the order becomes servers, friends, local.
                at = order.IndexOf(above) + 1;
            }
            else if (visible.Count > 0)
            {
                at = order.IndexOf(visible[0]);
            }
            else
            {
                // With no other visible section there is nothing to place against, so the order
                // stays.
                return;
            }
            order.Insert(at, group);
            // A drop back into the same place saves nothing.
            if (order.SequenceEqual(Order))
            {
                return;
            }
            _order = order;
            try
            {
                ClientSettings.Store.Put(StoreKey, order);
                ClientSettings.Store.Save(true);
            }
            catch
            {
            }
        }

        // While dragging, draws a line where the section would go and a highlight at the mouse
        public static void Draw(SpriteBatch sb, int type, CalculatedStyle box)
        {
            string group = Group(type);
            if (!_moving || _pressed != group || !Main.mouseLeft)
            {
                return;
            }
            Texture2D pixel = TextureAssets.MagicPixel.Value;
            Color yellow = new Color(255, 240, 20);
            float y = MouseY;
            List<string> visible = Visible(group);
            string above = visible.LastOrDefault(g => Seen[g].Box.Center.Y < y);
            int at;
            if (above != null)
            {
                var other = Seen[above];
                // The line goes 2 px below the section above, or 3 px above the first visible one.
                // The faint box follows the mouse at the dragged section's height.
                at = other.Box.Bottom + 2;
            }
            else if (visible.Count > 0)
            {
                var other = Seen[visible[0]];
                at = other.Box.Top - 3;
            }
            else
            {
                return;
            }
            sb.Draw(pixel, new Rectangle((int)box.X, at, (int)box.Width, 2), yellow);
            sb.Draw(pixel, new Rectangle((int)box.X, (int)(y - box.Height / 2f), (int)box.Width, (int)box.Height), yellow * 0.18f);
        }
    }
}
