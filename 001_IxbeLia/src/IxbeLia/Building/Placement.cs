/*
 * Holds client-wide building state as static fields, plus the chat command handlers that toggle or
 * set that state. Each handler reads its argument from command.Parts[1], checks it against the
 * game's ID counts, writes the matching field and reports the result through ClientChat; only the
 * placement bypass toggle also calls ClientSettings.Save. IsProtectedWall and ConvertUnsafeWall
 * are lookups over wall IDs, and the first also reads boss-progress flags from Terraria.NPC. The
 * paint and paint-coat overrides exclude each other: setting either one to a non-None value clears
 * the other.
 */
using IxbeLia.Core;
using Terraria.ID;

namespace IxbeLia.Building;

public static class Placement
{
    [Setting("ForceProtectedWalls")]
    public static bool ForceProtectedWalls = false;
    public static bool BuilderMenu = false;

    [Setting("PlaceAnywhere", Remembered = true)]
    public static bool PlaceAnywhere = false;

    public static bool PlaceAnywhereTileSync = false;

    [Setting("SpecialPaintDeep", Remembered = true)]
    public static bool RainbowPaintDeep = false;
    /// <summary>
    /// Values are limited to 0..16 through the attribute's Min and Max.
    /// </summary>
    [Setting("SpecialPaintPattern", Remembered = true, Min = 0, Max = 16)]
    public static int RainbowPaintType = 0;
    /// <summary>
    /// -1 means no tile filter, the only accepted negative value in PaintOnlyTileCommand.
    /// </summary>
    public static short PaintOnlyTile = -1;
    /// <summary>
    /// 0 means no wall filter; PaintOnlyWallCommand accepts 0 up to WallID.Count - 1.
    /// </summary>
    public static short PaintOnlyWall = 0;
    /// <summary>
    /// Holds a PaintID, where PaintID.None disables the override; it is kept exclusive with
    /// PaintCoatOverride by the two force-paint commands.
    /// </summary>
    public static byte PaintOverride = 0;
    public static byte PaintCoatOverride = 0;
    [Setting("PasteModeAirBlending", Remembered = true)]
    public static bool BlendAirTileMode = false;

    public static int TileLoopCount = 0;

    public static bool IsProtectedWall(int wall)
    {
        // The length check keeps IDs past the end of wallDungeon from indexing it, but a negative
        // wall would still index out of range, so callers must pass a non-negative ID. A dungeon
        // wall counts as protected only while NPC.downedBoss3 is false; wall 87 counts only while
        // NPC.downedGolemBoss is false.
        return (wall < Terraria.Main.wallDungeon.Length && Terraria.Main.wallDungeon[wall] && !Terraria.NPC.downedBoss3) ||
               (wall == 87 && !Terraria.NPC.downedGolemBoss);
    }

    public static ushort ConvertUnsafeWall(ushort i)
    {
        // Returns the mapped ID for each listed wall and the input unchanged for any other.
        // Several targets are shared, for example 178 and 272 both give 183, and 180 and 273 both
        // give 184, so the mapping cannot be inverted.
        return i switch
        {
            2 => 16,
            3 => 246,
            13 => 177,
            14 => 20,
            15 => 247,
            28 => 248,
            40 => 249,
            48 => 250,
            49 => 251,
            50 => 252,
            51 => 253,
            52 => 254,
            53 => 255,
            54 => 256,
            55 => 257,
            56 => 258,
            57 => 259,
            58 => 260,
            59 => 261,
            61 => 262,
            63 => 66,
            64 => 67,
            65 => 68,
            69 => 264,
            70 => 265,
            71 => 266,
            79 => 267,
            80 => 74,
            81 => 268,
            83 => 269,
            86 => 108,
            170 => 270,
            171 => 271,
            178 => 183,
            180 => 184,
            185 => 274,
            188 => 276,
            189 => 277,
            190 => 278,
            191 => 279,
            192 => 280,
            193 => 281,
            194 => 282,
            195 => 283,
            196 => 284,
            197 => 285,
            198 => 286,
            199 => 287,
            200 => 288,
            201 => 289,
            202 => 290,
            203 => 291,
            204 => 292,
            205 => 293,
            206 => 294,
            207 => 295,
            208 => 296,
            209 => 297,
            210 => 298,
            211 => 299,
            212 => 300,
            213 => 301,
            214 => 302,
            215 => 303,
            217 => 305,
            218 => 306,
            219 => 307,
            220 => 308,
            221 => 309,
            222 => 310,
            244 => 78,
            272 => 183,
            273 => 184,
            _ => (ushort)i,
        };
    }

    internal static void PlacementBypassCommand(CommandContext command)
    {
        // Flips the flag and saves settings right away, so the new state outlives the session.
        PlaceAnywhere = !PlaceAnywhere;
        ClientChat.Info($"Placement bypass {(PlaceAnywhere ? "en" : "dis")}abled.");
        ClientSettings.Save();
    }
    internal static void ForcePaintCommand(CommandContext command)
    {
        if (command.Parts.Length > 1)
        {
            // TryParse fails on anything outside 0..255, so "300" and "abc" both end here, as does
            // any byte at or above PaintID.Count.
            if (!byte.TryParse(command.Parts[1], out byte value) || value >= PaintID.Count)
            {
                ClientChat.Error("Invalid Paint ID.");
                return;
            }

            PaintOverride = value;
            // Only a non-None paint clears the coating. Setting paint to None, as with "0", leaves
            // any coating override in place.
            if (PaintCoatOverride != PaintCoatingID.None && PaintOverride != PaintID.None)
            {
                PaintCoatOverride = PaintCoatingID.None;
                ClientChat.Info("Paint coating override disabled.");
            }

            if (PaintOverride != PaintID.None)
                ClientChat.Info($"Paint override set to {PaintID.Search.GetName(value)}.");
            else
                ClientChat.Info("Paint override disabled.");
        }
        else
            ClientChat.Error("Value Required.");
    }
    internal static void ForcePaintCoatCommand(CommandContext command)
    {
        if (command.Parts.Length > 1)
        {
            if (!byte.TryParse(command.Parts[1], out byte value) || value >= PaintCoatingID.Count)
            {
                ClientChat.Error("Invalid Paint Coating ID.");
                return;
            }

            PaintCoatOverride = value;
            // Mirrors ForcePaintCommand: a coating of 3 with paint 5 active resets paint to None
            // and announces it.
            if (PaintOverride != PaintID.None && PaintCoatOverride != PaintCoatingID.None)
            {
                PaintOverride = PaintID.None;
                ClientChat.Info("Paint override disabled.");
            }

            if (PaintCoatOverride != PaintCoatingID.None)
                ClientChat.Info($"Paint coat override set to {PaintCoatingID.Search.GetName(value)}.");
            else
                ClientChat.Info("Paint coating override disabled.");
        }
        else
            ClientChat.Error("Value Required.");
    }
    internal static void TileSyncTestCommand(CommandContext command)
    {
        // Unlike PlacementBypassCommand, this toggle does not call ClientSettings.Save.
        PlaceAnywhereTileSync = !PlaceAnywhereTileSync;
        ClientChat.Info($"Test tile syncing {(PlaceAnywhereTileSync ? "enabled." : "disabled.")}");
    }
    internal static void PaintOnlyTileCommand(CommandContext command)
    {
        if (command.Parts.Length > 1)
        {
            // Accepts -1 through TileID.Count - 1, with -1 clearing the filter; "-2" fails the
            // range test and reports an invalid ID.
            if (short.TryParse(command.Parts[1], out short value) && value < TileID.Count && value >= -1)
            {
                PaintOnlyTile = value;
                if (value == -1)
                    ClientChat.Info("Super Paint Brush will no longer paint a specific tile.");
                else
                    ClientChat.Info($"Super Paint Brush will only paint the {TileID.Search.GetName(value)} tile. (ID: {value}).");
            }
            else
                ClientChat.Error("Invalid Tile ID.");
        }
        else if (PaintOnlyTile == -1)
            ClientChat.Info("No tile target to paint.");
        else
            ClientChat.Info($"Current tile to paint: {TileID.Search.GetName(PaintOnlyTile)} (ID: {PaintOnlyTile}).");
    }
    internal static void PaintOnlyWallCommand(CommandContext command)
    {
        if (command.Parts.Length > 1)
        {
            // 0 clears the filter, so the range starts at 0 rather than -1 as for tiles.
            if (short.TryParse(command.Parts[1], out short value) && value < WallID.Count && value >= 0)
            {
                PaintOnlyWall = value;
                if (value == 0)
                    ClientChat.Info("Super Paint Brush will no longer paint a specific wall.");
                else
                    ClientChat.Info($"Super Paint Brush will only paint the {WallID.Search.GetName(value)} wall. (ID: {value}).");
            }
            else
                ClientChat.Error("Invalid Wall ID.");
        }
        else if (PaintOnlyWall == 0)
            ClientChat.Info("No wall target to paint.");
        else
            ClientChat.Info($"Current wall to paint: {WallID.Search.GetName(PaintOnlyWall)} (ID: {PaintOnlyWall}).");
    }
    public static int TileSafetyIterations = 450;
}
