/*
 * Loads hand-drawn letter shapes from an embedded XML resource and from a user XML file, lets the
 * user set, import, export and forget letters, and turns each glyph's lines, arcs and points into
 * positioned, directed spawn points. RainbowText lays a string out left to right from each glyph's
 * advance and the Scale, Spacing and Height settings, then queues every point. UpdateRainbow
 * drains that queue, spawning up to Speed projectiles per call. The font dictionaries are filled
 * lazily on first use, and the shared queue blocks any new Draw until it is empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using IxbeLia.Core;
using Microsoft.Xna.Framework;
using Terraria;

namespace IxbeLia.Gameplay
{
    /// <summary>
    /// Letters laid out as arcs and lines by hand, so words can be spelled in in-game projectiles.
    /// </summary>
    public static class RainbowFont
    {
        /// <summary>
        /// Write leaves out the advance attribute for any glyph whose advance is within 0.01 of
        /// this value.
        /// </summary>
        public const float DefaultAdvance = 150f;

        /// <summary>
        /// Gap in glyph units between emitted points, before Draw applies Scale; an arc's angular
        /// step is Step / radius, so radius 45 gives 0.2 radians.
        /// </summary>
        private const float Step = 9f;

        /// <summary>
        /// Glyphs from the embedded resource; null until Load runs, and that null check is what
        /// makes Load run only once.
        /// </summary>
        private static Dictionary<char, RainbowGlyph> _builtIn;

        /// <summary>
        /// The user's glyphs, read from FilePath; this is the only set that Set, Forget and Import
        /// change and that Save writes.
        /// </summary>
        private static Dictionary<char, RainbowGlyph> _mine;

        /// <summary>
        /// Incremented at the start of every Save, so it changes even when the write then fails.
        /// </summary>
        public static int Version;

        public static string FilePath => Path.Combine(ClientSettings.IxbeLiaFolder, "RainbowFont.xml");

        public static string ExportFolder => Path.Combine(ClientSettings.IxbeLiaFolder, "RainbowFonts");

        /// <summary>
        /// Both dictionaries are created before anything is read, so any failure leaves them empty
        /// or partly filled, and Load never retries.
        /// </summary>
        private static void Load()
        {
            if (_builtIn != null)
                return;
            _builtIn = new Dictionary<char, RainbowGlyph>();
            _mine = new Dictionary<char, RainbowGlyph>();
            try
            {
                using (var stream = Embedded.Open("IxbeLia.Assets.RainbowLetters.xml"))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            foreach (var glyph in Parse(reader.ReadToEnd()))
                                _builtIn[glyph.Char] = glyph;
                        }
                    }

                    // The user file is read whether or not the embedded resource was found.
                    if (File.Exists(FilePath))
                    {
                        try
                        {
                            foreach (var glyph in Parse(File.ReadAllText(FilePath)))
                                _mine[glyph.Char] = glyph;
                        }
                        catch (Exception ex)
                        {
                            // Keep a copy of the unreadable file, since the next save writes over it.
                            ClientLog.LogException(ex);
                            // The third argument replaces any earlier .bak; _mine stays empty
                            // because Parse throws before it returns any glyph.
                            File.Copy(FilePath, FilePath + ".bak", true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches a failed .bak copy, leaving whatever was loaded so far in place.
                ClientLog.LogException(ex);
            }
        }

        public static List<char> Characters
        {
            get
            {
                Load();
                // Letters come first, then digits, then everything else, each group in char-code
                // order; for example '1', 'b', 'A', '!' gives A, b, 1, !.
                return _builtIn.Keys.Union(_mine.Keys)
                    .OrderBy(c => char.IsLetter(c) ? 0 : char.IsDigit(c) ? 1 : 2)
                    .ThenBy(c => c)
                    .ToList();
            }
        }

        /// <summary>
        /// The letter as drawn - yours first, then the font the mod shipped with. A capital
        /// falls back to its lowercase and the other way round, so only one case needs doing.
        /// </summary>
        public static RainbowGlyph Get(char c)
        {
            // Looks for the exact char in _mine and then in _builtIn, and only then tries the
            // other case in the same order; returns null when none match. An exact built-in match
            // wins over a user glyph drawn in the other case.
            Load();
            if (_mine.TryGetValue(c, out var glyph) || _builtIn.TryGetValue(c, out glyph))
                return glyph;
            // For chars with no case, such as digits, this yields the same char, so the second
            // lookup misses again.
            var other = char.IsUpper(c) ? char.ToLowerInvariant(c) : char.ToUpperInvariant(c);
            _mine.TryGetValue(other, out glyph);
            if (glyph == null)
                _builtIn.TryGetValue(other, out glyph);
            return glyph;
        }

        public static bool IsMine(char c)
        {
            Load();
            return _mine.ContainsKey(c);
        }

        public static bool HasBuiltIn(char c)
        {
            Load();
            return _builtIn.ContainsKey(c);
        }

        /// <summary>
        /// Stores the result of Clone, replacing any earlier user glyph for that char, and saves at
        /// once.
        /// </summary>
        public static void Set(RainbowGlyph glyph)
        {
            Load();
            _mine[glyph.Char] = glyph.Clone();
            Save();
        }

        /// <summary>
        /// Removes only the user's glyph, so Get falls back to a built-in one again; saves only
        /// when something was removed.
        /// </summary>
        public static void Forget(char c)
        {
            Load();
            if (_mine.Remove(c))
                Save();
        }

        /// <summary>
        /// Rewrites the whole file from _mine, sorted by char; on failure the error is logged and
        /// shown in chat, and the in-memory set is kept.
        /// </summary>
        private static void Save()
        {
            Version++;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, Write(_mine.Values.OrderBy(g => g.Char)));
            }
            catch (Exception ex)
            {
                ClientLog.LogException(ex);
                ClientChat.Error("Could not save your rainbow letters: " + ex.Message);
            }
        }

        /// <summary>
        /// Malformed XML makes Parse throw before anything changes, and the exception reaches the
        /// caller. When a char appears twice, the later glyph wins, but both are counted in the
        /// returned number.
        /// </summary>
        public static int Import(string xml)
        {
            Load();
            var glyphs = Parse(xml);
            foreach (var glyph in glyphs)
                _mine[glyph.Char] = glyph;
            if (glyphs.Count > 0)
                Save();
            return glyphs.Count;
        }

        /// <summary>
        /// Each char is resolved through Get, so user glyphs win and chars with no glyph are
        /// dropped. Because of the case fallback, asking for 'B' when only 'b' exists writes a
        /// glyph whose type is 'b'.
        /// </summary>
        public static string Export(IEnumerable<char> only = null)
        {
            return Write((only ?? Characters).Select(Get).Where(glyph => glyph != null));
        }

        // --- The file format ----------------------------------------------------

        private static float F(XmlElement e, string name) => float.Parse(e.GetAttribute(name).Trim(), CultureInfo.InvariantCulture);

        /// <summary>
        /// Expects "x,y" in invariant culture; with no comma, parts[1] throws
        /// IndexOutOfRangeException, and extra parts are ignored.
        /// </summary>
        private static Vector2 P(XmlElement e, string name)
        {
            var parts = e.GetAttribute(name).Split(',');
            return new Vector2(float.Parse(parts[0].Trim(), CultureInfo.InvariantCulture), float.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// With no XmlResolver, external references in the document are not resolved. Only direct
        /// children of the root are read, and each needs both &lt;type&gt; and &lt;body&gt;. Only
        /// the first char of &lt;type&gt; is used, so "ab" becomes 'a'. Malformed XML throws from
        /// LoadXml.
        /// </summary>
        public static List<RainbowGlyph> Parse(string xml)
        {
            var glyphs = new List<RainbowGlyph>();
            var document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xml);
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                if (!(node is XmlElement element) || element["type"] == null || element["body"] == null)
                    continue;
                var type = element["type"].InnerText;
                if (type.Length == 0)
                    continue;
                var glyph = new RainbowGlyph { Char = type[0] };
                // An advance that does not parse is silently ignored. Thousands separators are
                // accepted, so "1,500" reads as 1500.
                if (element.HasAttribute("advance") && float.TryParse(element.GetAttribute("advance").Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var advance))
                    glyph.Advance = advance;
                foreach (XmlNode shapeNode in element["body"].ChildNodes)
                {
                    if (!(shapeNode is XmlElement shape))
                        continue;
                    // A missing attribute reads as an empty string, which makes float.Parse throw
                    // FormatException, so only that shape is dropped.
                    try
                    {
                        // Unknown element names are ignored. arcf gives its angles as multiples of
                        // pi, so factors 0.5 and 1.5 mean pi/2 to 3pi/2. A point's direction
                        // defaults to 0.
                        switch (shape.Name)
                        {
                            case "line":
                                glyph.Shapes.Add(RainbowShape.Line(P(shape, "start"), P(shape, "end")));
                                break;
                            case "arc":
                                glyph.Shapes.Add(RainbowShape.Arc(P(shape, "center"), F(shape, "radius"), F(shape, "start_radian"), F(shape, "end_radian")));
                                break;
                            case "arcf":
                                glyph.Shapes.Add(RainbowShape.Arc(P(shape, "center"), F(shape, "radius"), F(shape, "start_radian_factor") * (float)Math.PI, F(shape, "end_radian_factor") * (float)Math.PI));
                                break;
                            case "point":
                                glyph.Shapes.Add(RainbowShape.Dot(P(shape, "location"), shape.HasAttribute("direction") ? F(shape, "direction") : 0f));
                                break;
                        }
                    }
                    catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is OverflowException)
                    {
                        // Skip the shape with the bad number and carry on.
                    }
                }
                // The glyph is kept even when every shape was dropped, so an empty glyph can still
                // override a built-in one.
                glyphs.Add(glyph);
            }
            return glyphs;
        }

        /// <summary>
        /// Writes up to seven decimals with no trailing zeros in invariant culture, so 1.5f becomes
        /// "1.5" and 150f becomes "150".
        /// </summary>
        private static string N(float v) => v.ToString("0.#######", CultureInfo.InvariantCulture);

        /// <summary>
        /// Arcs are always written as radians, never as arcf. The char is escaped with
        /// SecurityElement.Escape, so '&lt;' and '&amp;' become entities. Every other kind is
        /// written as a point, with Start as its direction, the same field Emit reads.
        /// </summary>
        public static string Write(IEnumerable<RainbowGlyph> glyphs)
        {
            var writer = new StringBuilder();
            writer.AppendLine("<data>");
            foreach (var glyph in glyphs)
            {
                writer.Append("\t<char").Append(Math.Abs(glyph.Advance - DefaultAdvance) > 0.01f ? " advance = \"" + N(glyph.Advance) + "\"" : "").AppendLine(">");
                writer.Append("\t\t<type>").Append(SecurityElementEscape(glyph.Char.ToString())).AppendLine("</type>");
                writer.AppendLine("\t\t<body>");
                foreach (var shape in glyph.Shapes)
                {
                    switch (shape.Kind)
                    {
                        case RainbowShape.ShapeKind.Line:
                            writer.Append("\t\t\t<line start = \"").Append(N(shape.A.X)).Append(',').Append(N(shape.A.Y)).Append("\" end = \"").Append(N(shape.B.X)).Append(',').Append(N(shape.B.Y)).AppendLine("\"/>");
                            break;

                        case RainbowShape.ShapeKind.Arc:
                            writer.Append("\t\t\t<arc center = \"").Append(N(shape.A.X)).Append(',').Append(N(shape.A.Y)).Append("\" radius = \"").Append(N(shape.Radius)).Append("\" start_radian = \"").Append(N(shape.Start)).Append("\" end_radian = \"").Append(N(shape.End)).AppendLine("\"/>");
                            break;

                        default:
                            writer.Append("\t\t\t<point location = \"").Append(N(shape.A.X)).Append(',').Append(N(shape.A.Y)).Append("\" direction = \"").Append(N(shape.Start)).AppendLine("\"/>");
                            break;
                    }
                }
                writer.AppendLine("\t\t</body>");
                writer.AppendLine("\t</char>");
            }
            writer.AppendLine("</data>");
            return writer.ToString();
        }

        private static string SecurityElementEscape(string s) => System.Security.SecurityElement.Escape(s);

        // --- The points ---------------------------------------------------------

        /// <summary>
        /// Where to spell the letter, as x,y,xVelocity,yVelocity in world coordinates.
        /// Centred on the letter's horizontal middle so they line up.
        /// </summary>
        public static List<Vector4> Points(RainbowGlyph glyph, bool center = true)
        {
            var points = new List<Vector4>();
            foreach (var shape in glyph.Shapes)
                Emit(shape, points);
            if (points.Count == 0 || !center)
                return points;
            var middle = Middle(points).X;
            return points.Select(p => new Vector4(p.X - middle, p.Y, p.Z, p.W)).ToList();
        }

        /// <summary>
        /// Returns the centre of the bounding box; Min and Max throw on an empty list, which Points
        /// guards against.
        /// </summary>
        public static Vector2 Middle(List<Vector4> points)
        {
            return new Vector2((points.Min(p => p.X) + points.Max(p => p.X)) / 2f, (points.Min(p => p.Y) + points.Max(p => p.Y)) / 2f);
        }

        /// <summary>
        /// Moves the point 13 units along the direction and gives it a velocity of length 0.02 the
        /// same way. With direction 0, location (10,0) becomes position (23,0) with velocity
        /// (0.02,0).
        /// </summary>
        private static void Add(List<Vector4> points, Vector2 location, float direction)
        {
            var velocity = new Vector2((float)Math.Cos(direction), (float)Math.Sin(direction));
            var pos = location + velocity * 13f;
            var v = velocity * 0.02f;
            points.Add(new Vector4(pos.X, pos.Y, v.X, v.Y));
        }

        /// <summary>9 world units between points.</summary>
        private static void Emit(RainbowShape shape, List<Vector4> points)
        {
            switch (shape.Kind)
            {
                case RainbowShape.ShapeKind.Line:
                {
                    // A line is split into ceil(length / Step) segments, and both ends are
                    // emitted. Length 20 gives 3 segments and points at 0, 6.67, 13.33 and 20.
                    // Lines shorter than 0.001 emit nothing.
                    var delta = shape.B - shape.A;
                    var length = delta.Length();
                    if (length <= 0.001f)
                        break;
                    var count = Math.Max(1, (int)Math.Ceiling(length / Step));
                    var direction = (float)Math.Atan2(delta.Y, delta.X);
                    for (var i = 0; i <= count; i++)
                        Add(points, shape.A + delta * ((float)i / count), direction);
                    break;
                }
                // Steps by Step / radius radians in the direction of the sweep, facing along the
                // tangent, until it passes End, then adds one point exactly at End, so the last
                // gap can be shorter. Radius 18 from 0 to pi steps 0.5: 0, 0.5 … 3.0, then pi,
                // giving 8 points.
                case RainbowShape.ShapeKind.Arc:
                {
                    var sweep = shape.End - shape.Start;
                    if (shape.Radius <= 0.001f || Math.Abs(sweep) <= 1e-6f)
                        break;
                    var sign = sweep >= 0 ? 1f : -1f;
                    var step = sign * (Step / shape.Radius);
                    var angle = shape.Start;
                    while (sign > 0 ? angle < shape.End : angle > shape.End)
                    {
                        Add(points, shape.At(angle), angle + sign * MathHelper.PiOver2);
                        angle += step;
                    }
                    Add(points, shape.At(shape.End), shape.End + sign * MathHelper.PiOver2);
                    break;
                }
                default:
                    // A point emits a single spawn at A, using Start as its direction.
                    Add(points, shape.A, shape.Start);
                    break;
            }
        }
    }

    public static partial class RainbowText
    {
        /// <summary>
        /// Projectile type passed to NewProjectile for every queued point.
        /// </summary>
        private const int RainbowProjectile = 251;

        /// <summary>
        /// Filled by Draw and drained by UpdateRainbow; while it is not empty, both public Draw
        /// overloads refuse new text.
        /// </summary>
        private static readonly Queue<Vector4> _rainbowQueue = new Queue<Vector4>();

        /// <summary>
        /// Draw clamps this to 0.2–5 when it uses it.
        /// </summary>
        [Setting("RainbowScale")]
        public static float Scale = 1f;

        /// <summary>
        /// Added to every advance, spaces included, but not after the last letter.
        /// </summary>
        [Setting("RainbowSpacing", Min = -100, Max = 300)]
        public static int Spacing;

        /// <summary>
        /// Subtracted from the player's centre Y to place the baseline when AtCursor is off.
        /// </summary>
        [Setting("RainbowHeight", Min = -600, Max = 1200)]
        public static int Height = 200;

        /// <summary>
        /// When on, the text is centred horizontally at the mouse and vertically on its actual
        /// points.
        /// </summary>
        [Setting("RainbowAtCursor")]
        public static bool AtCursor;

        /// <summary>Whether there is still text being drawn.</summary>
        public static bool Drawing => _rainbowQueue.Count > 0;

        /// <summary>
        /// Lower case and with the accents off.
        /// </summary>
        internal static string Normalize(string text)
        {
            var source = text.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(source.Length);
            foreach (var c in source)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Get already handles case; the accent-free form is tried only when it is a single,
        /// different char, so 'é' falls back to 'e'. Returns null when neither lookup finds a
        /// glyph.
        /// </summary>
        private static RainbowGlyph GlyphFor(char c)
        {
            var glyph = RainbowFont.Get(c);
            if (glyph == null)
            {
                var normal = Normalize(c.ToString());
                if (normal.Length == 1 && normal[0] != c)
                    glyph = RainbowFont.Get(normal[0]);
            }
            return glyph;
        }

        /// <summary>
        /// Skips the first part plus two characters, then trims spaces and surrounding quotes, so a
        /// quoted argument keeps its inner spacing.
        /// </summary>
        internal static void RainbowCommand(CommandContext command)
        {
            if (command.Parts.Length < 2)
            {
                ClientChat.Error("Usage: .rainbow <text>  (.rb)");
                return;
            }
            Draw(command.Text.Substring(command.Parts[0].Length + 2).Trim().Trim('"'));
        }

        /// <summary>Writes <paramref name="text"/> in rainbows with the letters of the font; false when nothing was started.</summary>
        public static bool Draw(string text)
        {
            if (Main.gameMenu || string.IsNullOrEmpty(text))
                return false;
            if (_rainbowQueue.Count > 0)
            {
                ClientChat.Error("Wait until the current text finishes drawing.");
                return false;
            }
            return Draw(text, GlyphFor);
        }

        /// <summary>
        /// The given glyphs are used in place of the font's. If two share a char, the later one is
        /// drawn at every position with that char.
        /// </summary>
        public static bool Draw(IList<RainbowGlyph> glyphs)
        {
            if (Main.gameMenu || glyphs == null || glyphs.Count == 0)
                return false;
            if (_rainbowQueue.Count > 0)
            {
                ClientChat.Error("Wait until the current text finishes drawing.");
                return false;
            }
            var byChar = new Dictionary<char, RainbowGlyph>();
            foreach (var glyph in glyphs)
                byChar[glyph.Char] = glyph;
            return Draw(new string(glyphs.Select(g => g.Char).ToArray()), c => byChar.TryGetValue(c, out var g) ? g : GlyphFor(c));
        }

        /// <summary>
        /// A space advances 90, and every advance gets Spacing added. For "hi" at advance 150,
        /// Spacing 10 and scale 1, the advances are 160 and 160, so width is 310 and x starts at
        /// centre − 155. Letter 0 is centred at x+75 and letter 1 at x+235, which matches the glyph
        /// points centred at 0.
        /// </summary>
        private static bool Draw(string kept, Func<char, RainbowGlyph> glyphFor)
        {
            if (kept.Length > MaxLetters)
                kept = kept.Substring(0, MaxLetters);
            var scale = MathHelper.Clamp(Scale, 0.2f, 5f);
            var advances = kept.Select(c => (float)(c == ' ' ? 90 : glyphFor(c).Advance) + Spacing).ToList();
            var width = advances.Sum() - Spacing;
            var cursorWorld = !AtCursor ? new Vector2(Main.LocalPlayer.Center.X, Main.LocalPlayer.Center.Y - Height) : Main.MouseWorld;
            var x = cursorWorld.X - width * scale / 2f;
            var baseline = cursorWorld.Y;
            var all = new List<Vector4>();
            for (var i = 0; i < kept.Length; i++)
            {
                var left = x + advances[i] * scale / 2f - Spacing * scale / 2f;
                if (kept[i] != ' ')
                {
                    foreach (var p in RainbowFont.Points(glyphFor(kept[i])))
                        all.Add(new Vector4(left + p.X * scale, baseline + p.Y * scale, p.Z, p.W));
                }
                x += advances[i] * scale;
            }
            // Glyph Y is not centred, so AtCursor shifts every point to put the middle of their Y
            // range on the mouse.
            if (AtCursor && all.Count > 0)
            {
                var shift = cursorWorld.Y - (all.Min(p => p.Y) + all.Max(p => p.Y)) / 2f;
                for (var i = 0; i < all.Count; i++)
                    all[i] = new Vector4(all[i].X, all[i].Y + shift, all[i].Z, all[i].W);
            }
            foreach (var point in all)
                _rainbowQueue.Enqueue(point);
            ClientChat.Info("Drawing '" + kept + "' with " + _rainbowQueue.Count + " rainbows...");
            return true;
        }

        /// <summary>
        /// Spawns at most max(1, Speed) points per call and clears the queue in the main menu. Each
        /// projectile's rotation follows its velocity, and its timeLeft is raised to at least 180.
        /// The finish message is shown only on the call that empties the queue.
        /// </summary>
        internal static void UpdateRainbow()
        {
            if (_rainbowQueue.Count == 0)
                return;
            if (Main.gameMenu)
            {
                _rainbowQueue.Clear();
                return;
            }
            for (var times = 0; times < Math.Max(1, Speed) && _rainbowQueue.Count > 0; times++)
            {
                var point = _rainbowQueue.Dequeue();
                var projectile = Main.LocalPlayer.GetProjectileSource_Misc(0);
                var index = Projectile.NewProjectile(projectile, point.X, point.Y, point.Z, point.W, RainbowProjectile, 0, 0f, Main.myPlayer, 1f);
                if (index >= 0 && index < Main.maxProjectiles)
                {
                    var p = Main.projectile[index];
                    p.rotation = (float)Math.Atan2(point.W, point.Z);
                    p.timeLeft = Math.Max(p.timeLeft, 180);
                }
            }
            if (_rainbowQueue.Count == 0)
                ClientChat.Info("Text drawn.");
        }

        /// <summary>
        /// Projectiles spawned per UpdateRainbow call; values below 1 act as 1.
        /// </summary>
        [Setting("RainbowSpeed", Min = 1, Max = 200)]
        public static int Speed = 30;

        /// <summary>
        /// Longer text is cut to this many chars, spaces included, before layout.
        /// </summary>
        [Setting("RainbowMaxLetters", Min = 1, Max = 200)]
        public static int MaxLetters = 48;
    }
}
