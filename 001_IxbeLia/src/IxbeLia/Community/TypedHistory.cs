using System.Collections.Generic;
using Terraria;

namespace IxbeLia.Community
{
    // Every line typed into chat, browsed with the arrow keys while chat is open.
    public static class TypedHistory
    {
        private const int Max = 100;

        private static readonly List<string> _lines = new List<string>();
        private static int _index = -1;      // The offset into `_lines` that is being recalled; -1 is "nothing yet".
        private static string _draft;        // What had been typed before recall started, put back once it has gone past the newest line.

        public static void Add(string line)
        {
            // Sending anything, even a blank line, ends any recall in progress.
            _index = -1;
            if (string.IsNullOrWhiteSpace(line))
                return;
            // A line repeating the newest one is not stored twice.
            if (_lines.Count > 0 && _lines[_lines.Count - 1] == line)
                return;
            _lines.Add(line);
            if (_lines.Count > Max)
                _lines.RemoveAt(0);
        }

        // Steps the offset by one, `direction` being negative for older lines, and leaves the recalled line in chatText.
        // Returns false when there is nothing that direction to recall, so a key with nothing before it does nothing.
        public static bool Step(int direction)
        {
            if (_lines.Count == 0)
                return false;
            // Recall only starts going back. The index is set one past the end so the first step
            // lands on the newest line.
            if (_index == -1)
            {
                if (direction > 0)
                    return false;
                _draft = Main.chatText ?? "";
                _index = _lines.Count;
            }
            _index += direction;
            // Stepping past the oldest line stays on it.
            if (_index < 0) _index = 0;
            if (_index >= _lines.Count)
            {
                _index = -1;
                Main.chatText = _draft ?? "";
                return true;
            }
            Main.chatText = _lines[_index];
            return true;
        }

        public static void Reset()
        {
            // Ends recall without putting the draft back.
            _index = -1;
        }
    }
}
