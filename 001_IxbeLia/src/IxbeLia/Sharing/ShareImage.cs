using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxbeLia.ChatImages;
using IxbeLia.Core;
using IxbeLia.Gameplay;
using IxbeLia.Languages;

namespace IxbeLia.Sharing
{
	/// <summary>
	/// A picture that carries a shared file: a cover drawn as pixel art with the file hidden inside it, sent through
	/// Imgur as PNG (lossless, so the hidden part survives) and read back out of the downloaded picture.
	/// </summary>
	public static class ShareImage
	{
		/// <summary>
		/// 4194304 is 4 MiB, the largest PNG sent. MaxPixels caps how far Fit grows the cover.
		/// </summary>
		private const int MaxPng = 4194304;
		private const int MaxPixels = 1600000;

		// One upload (or one download) per kind and key: everyone looking at the same style or schematic in the
		// same session shares it, and web requests do not stack up behind a repeated click.
		private static readonly Dictionary<string, ArchiveStore.Job> _uploads = new Dictionary<string, ArchiveStore.Job>();
		private static readonly Dictionary<string, ArchiveStore.Job> _fetches = new Dictionary<string, ArchiveStore.Job>();
		/// <summary>
		/// The kind's letter prefixes the key, so the same key under two kinds keeps two separate
		/// jobs.
		/// </summary>
		private static string Key(ShareKind kind, string key) { return ShareKinds.Letter(kind) + ":" + key; }

		/// <summary>The upload in progress or already made for this kind and key, if there is one.</summary>
		public static ArchiveStore.Job Uploaded(ShareKind kind, string key)
		{
			lock (_uploads) return _uploads.TryGetValue(Key(kind, key), out var job) ? job : null;
		}

		/// <summary>
		/// Encode the picture with the kind's file folded into it and send it to Imgur, returning the job at once
		/// (its Link is there when it is done). <paramref name="payload"/> makes the bytes only on the sending
		/// thread, since a schematic's file is read off the disk first.
		/// </summary>
		public static ArchiveStore.Job Upload(ShareKind kind, string key, Func<byte[]> payload, Func<Pixels> cover)
		{
			lock (_uploads)
			{
				// A job that did not fail is always reused. A failed one is handed back for two
				// minutes after it started, so a retry in that window gets the same failure. After
				// that, a new upload replaces it.
				if (_uploads.TryGetValue(Key(kind, key), out var existing) && (!existing.Failed || (DateTime.Now - existing.Started).TotalMinutes < 2)) return existing;
				var job = new ArchiveStore.Job();
				// The job is stored under the lock before the task starts, so a second call at the
				// same moment finds it.
				_uploads[Key(kind, key)] = job;
				Task.Run(() =>
				{
					try
					{
						// The payload is made here, on the worker thread. The job is done only
						// with a link; a null link marks it failed.
						job.Link = Send(kind, payload(), cover, job);
						job.Done = job.Link != null;
						job.Failed = !job.Done;
					}
					catch (Exception ex)
					{
						job.Failed = true;
						job.Error = ex.Message;
						ClientLog.LogOnce(ex);
					}
					finally { job.Progress = 1f; job.Busy = false; }
				});
				return job;
			}
		}

		private static string Send(ShareKind kind, byte[] payload, Func<Pixels> cover, ArchiveStore.Job job)
		{
			// An empty payload fails without setting Error.
			if (payload == null || payload.Length == 0) return null;
			byte[] bytes;
			var art = cover();
			// A null cover and a file too large for any cover size both end as "too big for a
			// picture".
			var card = art != null ? Fit(art, payload.Length) : null;
			bytes = card != null ? PixelVault.Hide(card, (byte)kind, payload) : null;
			if (bytes == null || bytes.Length > MaxPng) { job.Error = "too big for a picture"; return null; }
			// At most two uploads, each read back up to four times with waits of 0, 1.5, 3 and 4.5
			// s. The upload reports progress up to 0.85. Only a byte-for-byte match counts. An
			// exception from the upload itself is not caught here; it ends the job through
			// Upload's catch.
			for (int attempt = 0; attempt < 2; attempt++)
			{
				var result = ImgurClient.Send(bytes, "ixbelia.png", "image/png", p => job.Progress = p * 0.85f, null);
				// The picture is fetched back and matched against what went up, a few times apart, before anyone is
				// told it is shared.
				for (int i = 0; i < 4; i++)
				{
					if (i > 0) Thread.Sleep(1500 * i);
					try
					{
						// 8388608 is 8 MiB, the download cap. Only the bytes are compared here;
						// the kind read back is not checked.
						var got = PixelVault.Extract(ImgurClient.Download(result.Link, 8388608, null, "image/png"), out byte kindBack);
						if (got != null && got.AsSpan().SequenceEqual(payload)) return result.Link;
					}
					catch (Exception) { }
				}
				ClientLog.LogOnce(new InvalidOperationException("Imgur didn't give back a shared file intact (" + result.Link + ")."));
			}
			job.Error = "Imgur changed the picture";
			return null;
		}

		/// <summary>
		/// The art, grown until it could hold three times the file or reaches the pixel limit, and left as it is when
		/// it already can. Null when even then the file does not fit.
		/// </summary>
		private static Pixels Fit(Pixels art, int payload)
		{
			int w = art.Width, h = art.Height;
			float scale = 1f;
			while (PixelVault.Capacity((int)(w * scale), (int)(h * scale)) < payload * 3 && w * scale * (h * scale) * 1.21f <= MaxPixels) scale *= 1.1f;
			int grownW = (int)(w * scale), grownH = (int)(h * scale);
			// A cover that could not reach three times the file still serves if it holds the file
			// once.
			if (PixelVault.Capacity(grownW, grownH) < payload) return null;
			return art.Resized(grownW, grownH, false);
		}

		/// <summary>
		/// Download the picture from Imgur and hand back its file, retrying the download a few times, further apart
		/// each time, until the file comes out of it.
		/// </summary>
		public static ArchiveStore.Job Fetch(ShareKind kind, string key, string link, Func<byte[], bool> take, Action failed)
		{
			lock (_fetches)
			{
				// An existing fetch is always returned, failed or not, so a kind and key are
				// fetched at most once per session.
				if (_fetches.TryGetValue(Key(kind, key), out var existing)) return existing;
				var job = new ArchiveStore.Job();
				_fetches[Key(kind, key)] = job;
				Task.Run(() =>
				{
					try
					{
						// At most six downloads, with waits of 1.5, 3, 4.5, 6 and 7.5 s between
						// them. The 10 s cap is never reached at this count.
						for (int attempt = 0; attempt < 6 && !job.Done; attempt++)
						{
							if (attempt > 0) Thread.Sleep(Math.Min(10000, 1500 * attempt));
							try
							{
								var png = ImgurClient.Download(link, 8388608, null, "image/png");
								job.Progress = 0.9f;
								var got = PixelVault.Extract(png, out byte kindBack);
								// A wrong kind, a null read, or take refusing the bytes all lead
								// to another download.
								if (got != null && kindBack == (byte)kind && take(got)) job.Done = true;
							}
							catch (Exception) { }
						}
					}
					finally
					{
						job.Failed = !job.Done;
						job.Progress = 1f;
						job.Busy = false;
						// failed runs on the worker thread, after Failed is set.
						if (job.Failed) failed?.Invoke();
					}
				});
				return job;
			}
		}

		// --------------------------------------------------------------------- the picture's faces

		private static readonly Color Muted = new Color(154, 167, 190);

		private static Pixels Canvas(int w, int h, Color top, Color bottom)
		{
			var c = new Pixels(w, h);
			c.FillGradient(new Rectangle(0, 0, w, h), top, bottom);
			// A 4 px frame, inset 2 px from the edge.
			c.Frame(new Rectangle(2, 2, w - 4, h - 4), new Color(73, 94, 171), 4);
			return c;
		}

		private static void Footer(Pixels b, int w, int h, string text) { TextPixels.Draw(b, text, 12, h - 26, Muted, 0.72f, false, false); }

		private static string Short(string s, int max)
		{
			if (s == null) return "";
			s = s.Trim();
			// The string is cut to max − 1 characters plus the ellipsis, so the result is max
			// characters long: Short("abcdef", 4) is "abc…". Null gives an empty string.
			return s.Length <= max ? s : s.Substring(0, max - 1) + "…";
		}

		/// <summary>A small pixel-art figure in the character's colors, over a dark panel with its name and colors.</summary>
		public static Pixels CharacterCover(string name, StyleLook look)
		{
			// A missing look draws in a default StyleLook's colors.
			if (look == null) look = new StyleLook();
			const int w = 360, h = 200;
			var cover = Canvas(w, h, new Color(44, 58, 108), new Color(22, 28, 56));
			cover.Fill(new Rectangle(16, 16, 112, 168), new Color(0, 0, 0, 70));
			// The figure as a grid of letters, each standing for one of the look's colors; dots stay empty.
			string[] figure = { "..hhhh..", ".hhhhhh.", "hhsssshh", "hseseshh", ".hsssshh", "..ssss..", ".uttttu.", "uttttttu", "sttttttS", "sttttttS", "..pppp..", "..pppp..", "..p..p..", "..p..p..", ".oo..oo." };
			var palette = new Dictionary<char, Color>
			{
				['h'] = look.HairColor,
				['s'] = look.SkinColor,
				['S'] = look.SkinColor,
				['e'] = look.EyeColor,
				['t'] = look.ShirtColor,
				['u'] = look.UnderShirtColor,
				['p'] = look.PantsColor,
				['o'] = look.ShoeColor
			};
			for (int row = 0; row < figure.Length; row++)
				for (int col = 0; col < figure[row].Length; col++)
				{
					if (!palette.TryGetValue(figure[row][col], out var cell)) continue;
					// Alpha is forced to 255 so a look color with low alpha still shows.
					cell.A = 255;
					cover.Fill(new Rectangle(40 + col * 8, 32 + row * 9, 8, 9), cell);
				}
			TextPixels.Draw(cover, Short(name, 18), 138, 18, Color.White, 1.25f, false, true);
			TextPixels.Draw(cover, "IxbeLia character", 140, 54, Muted, 0.8f, false, false);
			var colors = new[] { look.HairColor, look.SkinColor, look.EyeColor, look.ShirtColor, look.UnderShirtColor, look.PantsColor, look.ShoeColor };
			for (int i = 0; i < colors.Length; i++)
			{
				var color = colors[i];
				color.A = 255;
				// A black disc one pixel wider sits behind each color as its outline. The seven
				// discs are 28 px apart and run from x = 154 to 322.
				Disc(cover, 154 + i * 28, 106, radius: 10.5f, color: Color.Black);
				Disc(cover, 154 + i * 28, 106, radius: 9.5f, color: color);
			}
			Footer(cover, w, h, "Open it in IxbeLia: the whole character is inside this picture.");
			return cover;
		}

		private static void Disc(Pixels b, float cx, float cy, float radius, Color color)
		{
			for (int y = (int)(cy - radius - 1); y <= (int)(cy + radius + 1); y++)
				for (int x = (int)(cx - radius - 1); x <= (int)(cx + radius + 1); x++)
				{
					// This is the distance from the pixel's center. Coverage, radius − d + 0.5
					// clamped to 0..1, softens the edge over one pixel: d equal to radius gives
					// half.
					float d = (float)Math.Sqrt((x + 0.5f - cx) * (x + 0.5f - cx) + (y + 0.5f - cy) * (y + 0.5f - cy));
					float a = Math.Max(0f, Math.Min(1f, radius - d + 0.5f));
					if (a > 0f) b.Blend(x, y, new Color(color.R, color.G, color.B, (byte)(a * 255)));
				}
		}

		/// <summary>The schematic drawn like its map preview, over a dark panel with its name and size.</summary>
		public static Pixels SchematicCover(SchematicShare.Entry e)
		{
			const int w = 480, h = 320;
			var cover = Canvas(w, h, new Color(34, 52, 84), new Color(18, 24, 44));
			var frame = new Rectangle(16, 16, w - 32, h - 80);
			cover.Fill(frame, new Color(10, 14, 28));
			var px = e != null ? e.Pixels : null;
			// With no entry or no preview, the frame stays an empty dark panel.
			if (px != null && e.PreviewWidth > 0 && e.PreviewHeight > 0)
			{
				var drawing = new Pixels(e.PreviewWidth, e.PreviewHeight);
				for (int i = 0; i < e.PreviewWidth * e.PreviewHeight; i++)
				{
					var c = px[i];
					// Transparent preview pixels take the frame's own color; all others drop their
					// alpha.
					drawing[i % e.PreviewWidth, i / e.PreviewWidth] = c.A == 0 ? new Color(10, 14, 28) : new Color(c.R, c.G, c.B);
				}
				// The 448×240 frame holds the drawing with its aspect kept, centered.
				float scale = Math.Min((float)frame.Width / drawing.Width, (float)frame.Height / drawing.Height);
				int dw = Math.Max(1, (int)(drawing.Width * scale)), dh = Math.Max(1, (int)(drawing.Height * scale));
				cover.Draw(drawing, new Rectangle(frame.X + (frame.Width - dw) / 2, frame.Y + (frame.Height - dh) / 2, dw, dh), smooth: false);
			}
			TextPixels.Draw(cover, Short((e != null ? e.Name : null) ?? "Schematic", 34), 14, h - 60, Color.White, 1.05f, false, true);
			Footer(cover, w, h, (e != null ? e.Width + "x" + e.Height + " tiles. " : "") + "Open it in IxbeLia: the schematic is inside this picture.");
			return cover;
		}
	}
}
