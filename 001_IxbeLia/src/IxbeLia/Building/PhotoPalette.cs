using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Terraria.ID;

namespace IxbeLia.Building
{
	/// <summary>
	/// The blocks and walls a picture may be made of under the picture settings (look, kind, paints,
	/// gemspark, glow), with a nearest-colour search in the chosen colour space. Plain blocks are
	/// preferred over busy textures by the Plain setting.
	/// </summary>
	internal sealed class PhotoPalette
	{
		public BlockColor[] Entries;
		/// <summary>Each entry's colour, 0-255 a channel.</summary>
		public Vector3[] Rgb;
		/// <summary>The tile each entry pastes as; one shared copy an entry.</summary>
		public TileCopy[] Tiles;
		public int Count => Entries.Length;

		private Vector3[] _space;
		private int _match;
		private float _plain;
		private readonly ConcurrentDictionary<int, int> _nearest = new ConcurrentDictionary<int, int>();

		private static PhotoPalette _current;
		private static string _currentKey;
		private static readonly object _lock = new object();

		/// <summary>The palette for the settings as they are now; built again when they change.</summary>
		public static PhotoPalette Current()
		{
			string key = string.Join(",", PhotoImport.Target, PixelArt.DrawPhotoType, PhotoImport.Match, PhotoImport.Plain,
				PhotoImport.UsePaint, PhotoImport.OddPaints, PhotoImport.Glow, PhotoImport.GemsparkOnly);
			lock (_lock)
			{
				if (_current == null || _currentKey != key)
				{
					_current = Build(PhotoImport.Target == 1 ? BlockColors.All : BlockColors.Map);
					_currentKey = key;
				}
				return _current;
			}
		}

		private static PhotoPalette Build(List<BlockColor> colors)
		{
			var entries = new List<BlockColor>();
			foreach (BlockColor c in colors)
			{
				if (c.Wall ? PixelArt.DrawPhotoType == 0 : PixelArt.DrawPhotoType == 1)
					continue;
				if (c.Paint != 0 && !PhotoImport.UsePaint)
					continue;
				if ((c.Paint == PaintID.ShadowPaint || c.Paint == PaintID.NegativePaint) && !PhotoImport.OddPaints)
					continue;
				if (PhotoImport.GemsparkOnly && !PhotoImport.IsGemspark(c.Wall, c.Type))
					continue;
				entries.Add(c);
			}
			if (entries.Count == 0)
				throw new InvalidOperationException("no block or wall fits these picture settings");
			var palette = new PhotoPalette
			{
				Entries = entries.ToArray(),
				Rgb = new Vector3[entries.Count],
				Tiles = new TileCopy[entries.Count],
				_space = new Vector3[entries.Count],
				_match = PhotoImport.Match,
				_plain = PhotoImport.Plain / 100f,
			};
			for (int i = 0; i < entries.Count; i++)
			{
				BlockColor e = entries[i];
				palette.Rgb[i] = e.Rgb;
				palette._space[i] = ColorSpace.For(palette._match, e.Rgb);
				var tile = new TileCopy();
				if (e.Wall)
				{
					tile.wall = e.Type;
					tile.wallColor(e.Paint);
					tile.fullbrightWall(PhotoImport.Glow);
				}
				else
				{
					tile.active(true);
					tile.type = e.Type;
					tile.color(e.Paint);
					tile.frameX = tile.frameY = 18;
					tile.fullbrightBlock(PhotoImport.Glow);
				}
				palette.Tiles[i] = tile;
			}
			return palette;
		}

		/// <summary>The entry nearest to the colour, with each entry's texture noise counted against it by the Plain setting.</summary>
		public int Nearest(int r, int g, int b)
		{
			int key = r << 16 | g << 8 | b;
			if (_nearest.TryGetValue(key, out int found))
				return found;
			Vector3 want = ColorSpace.For(_match, new Vector3(r, g, b));
			int best = 0;
			float bestDistance = float.MaxValue;
			for (int i = 0; i < _space.Length; i++)
			{
				float d = Vector3.Distance(want, _space[i]) + Entries[i].Noise * _plain;
				if (d < bestDistance)
				{
					bestDistance = d;
					best = i;
				}
			}
			_nearest[key] = best;
			return best;
		}
	}
}
