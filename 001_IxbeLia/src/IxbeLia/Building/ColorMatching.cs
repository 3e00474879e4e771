using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Terraria;
using Terraria.ID;
using Terraria.Map;
using IxbeLia.Core;

namespace IxbeLia.Building
{
    /// <summary>
    /// Color helpers for pixel art; CharacterArt also uses them for wall colors and non-solid
    /// tiles.
    /// </summary>
    public static class ColorMatching
    {
        /// <summary>
        /// Usable rejects these IDs.
        /// </summary>
        public static bool IsNonSolidPixelTile(int i) => i is 51 or 124 or 150 or 213 or 214 or 248 or 336 or 340 or 341 or 342 or 343 or 344 or 351 or 353 or 365 or 366 or 379 or 449 or 450 or 451 or 561 or 574 or 575 or 576 or 577 or 578;
        
        /// <summary>
        /// Takes the nearest HexValues entry by squared RGB distance; strict &lt; keeps the first
        /// entry on a tie.
        /// </summary>
        public static int ClosestBlockColor(int iteration)
        {
            int closestColorDifference = int.MaxValue;
            var closestBlock = -1;
            for(int e = 0; e < PixelArt.HexValues.Length; e++)
            {
                
                var rel = GetPixelColorDifferenceDistance(FromHex(PixelArt.PixelColorsInHex[iteration]), PixelArt.HexValues[e]);
                
                // Take the color difference, if it's smaller than the previous one, then choose it.
                if (rel < closestColorDifference)
                {
                    closestBlock = e;
                    closestColorDifference = rel;
                }


            }

            try
            {
                // Index to tile ID: 0..52 adds 1, 53..312 adds 2, and 313 or more goes through the
                // lookup table, e.g. 52 gives 53 and 53 gives 55. An empty HexValues leaves -1,
                // which gives 0.
                if (closestBlock <= 52) return closestBlock + 1; //Solid block first
                else if (closestBlock is > 52 and < 313) return closestBlock + 2; //Non-solid non platform dependent blocks
                else if (closestBlock >= 313) return TileItemLookup.IndexToNonSolidTileID[closestBlock]; //Non solid platform dependent tile

                
                ClientChat.Error($"Error, Returned 0: {closestBlock}");
                return 0;
            }
            catch
            {
                ClientChat.Error($"an error happened on , index: {closestBlock}");
                return 0;
            }
            
        }
        
        public static int GetPixelColorDifferenceDistance(Color current, Color match)
        {
            int redDiff = current.R - match.R;
            int greenDiff = current.G - match.G;
            int blueDiff = current.B - match.B;
            // The maximum is 3 * 255² = 195075, which fits in int.
            return redDiff * redDiff + greenDiff * greenDiff + blueDiff * blueDiff;
        }

        /// <summary> Gets a C# Color out of a string containing a 6 character Hexadecimal Color. </summary>
        /// <param name="hexColor"> String Containing the 6 character Hex Color. </param>
        /// <returns> The C# Color Structure. </returns>
        public static Color FromHex(string hexColor)
        {
            // Every '#' is removed, and int.Parse throws on anything that is not hex.
            var intValue = int.Parse(hexColor.Contains("#") ? hexColor.Replace("#", "") : hexColor, System.Globalization.NumberStyles.HexNumber);
            // Only the low 24 bits are used, e.g. "FF8000" gives (255, 128, 0).
            var r = (byte)((intValue & 16711680) >> 16);
            var g = (byte)((intValue & 65280) >> 8);
            var b = (byte)(intValue & byte.MaxValue);
            return new Color((int)r, (int)g, (int)b);
        }

        /// <summary> Loads the colors of every wall in every paint into PixelArt.WallColors,
        /// so they don't have to be computed again for every pixel. </summary>
        public static void SetupWallColors()
        {
            // Exceptions are swallowed, so WallColors keeps the tables added before a failure.
            try
            {
                for (ushort j = 1; j < WallID.Count; ++j)  // ID changes per game version
                {
                    var t = new WallColorTable(j);
                    for (byte k = 0; k < 31; ++k)  // Paint count changes per game version
                    {
                        t.Colors.Add(ColorMatching.MapTileWallColor(j, k));
                    }
                    PixelArt.WallColors.Add(t);
                }
            }
            catch { }
        }

        /// <summary> Gets Color from MapHelper's MapTileXnaColor method (specifically for walls).</summary>
        /// <param name="wallId"> The Wall ID to get the color of. </param>
        /// <param name="wallColor"> The Paint Color of the Wall. </param>
        /// <returns> The Color of the Wall With the Given ID and Paint. </returns>
        public static Color MapTileWallColor(ushort wallId, byte wallColor)
        {

            int lightness = 0;
            int extraWallStuff = 0;
            int saturation = 255;
            // Out-of-range IDs keep lookup 0 and paint 0.
            if(wallId > 0 && wallId < WallID.Count)
            {
                
                extraWallStuff = Terraria.Map.MapHelper.wallLookup[wallId];
                lightness = wallColor;
                // These walls always use paint 0.
                switch (wallId)
                {
                    case 21:
                    case 88:
                    case 89:
                    case 90:
                    case 91:
                    case 92:
                    case 93:
                    case 168:
                    case 241:
                        lightness = 0;
                        break;
                }
            }
            return Terraria.Map.MapHelper.GetMapTileXnaColor(Terraria.Map.MapTile.Create((ushort)extraWallStuff, (byte)saturation, (byte)lightness), 0, 0);
        }
        
        /// <summary> Returns the first wall and paint whose color lies within the smallest range of a pixel Color.</summary>
        /// <param name="color"> The Color to lookup a close wall color of. </param>
        /// <returns> The wall color table and paint closest to the specified pixel Color, or null if none matches. </returns>
        public static KeyValuePair<WallColorTable, byte>? GetClosestWallColor(Color color)
        {
            // Widens the range step by step and returns the first wall and paint inside it, in
            // table order; this is not the nearest color within the range. Gives null if nothing
            // is within 254.
            for (int g = 0; g < 255; g++)
            {
                for (int i = 0; i < PixelArt.WallColors.Count; i++)
                {
                    for (byte j = 0; j < 31; ++j)
                    {
                        var wColor = PixelArt.WallColors[i].Colors[j];
                        if (ColorWithinRange(color, wColor, g))
                        {

                            return new KeyValuePair<WallColorTable, byte>(PixelArt.WallColors[i], j);
                        }

                    }
                }
            }

            return null;
        }

        /// <summary> Returns whether the color of a wall matches the Color of a pixel.</summary>
        /// <param name="color"> The pixel color to match. </param>
        /// <param name="wColor"> The wall color. </param>
        /// <param name="range"> The Range of the match. </param>
        /// <returns> Whether or not the pixel is close to the wallcolor. </returns>
        public static bool ColorWithinRange(Color color, Color wColor, int range)
        {
            // Bounds are strict, so range r allows differences up to r-1, and range 0 never
            // matches. The wall color also needs alpha above 180.
            if (wColor.R > color.R - range && wColor.R < color.R + range && wColor.B > color.B - range &&
                wColor.B < color.B + range && wColor.G > color.G - range && wColor.G < color.G + range && wColor.A > 180)
            {
                return true;
            }
            return false;
        }

        /// <summary> A Structure containing a wall ID and its colors in every paint. </summary>
        public struct WallColorTable
        {
            public ushort Wall;
                
            public List<Color> Colors;
            public WallColorTable(ushort wallId)
            {
                Wall = 1;
                Colors = new List<Color>();
                Wall = wallId;
            }
        }
    }
}
