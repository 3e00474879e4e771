/*
 * Drives the floating video player that sits beside the music player's surfaces. It is drawn in
 * one of three layouts: a normal window, a small mini window, or full screen. Register hands a
 * surface with Draw and the current screen rectangle to MusicPlayerWindow, which calls Draw every
 * frame. Draw picks the layout; each layout then lays out the picture, the control bar and the
 * header, and handles input immediately as it draws. A browse page shares the picture area and
 * lists search results, recent history and saved downloads. All state lives in static fields, and
 * searches are the only work that runs off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Music;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Terraria;
using Terraria.Audio;
using Terraria.GameContent;
using Terraria.ID;

namespace IxbeLia.Video
{
	/// <summary>
	/// The video player: the same popup as the music player (normal, mini, full screen), showing the
	/// video instead of the album art, plus a browse page.
	/// </summary>
	public static class VideoWindow
	{
		/// <summary>
		/// The three layouts Draw chooses between; Mode keeps the one in use and is saved as a
		/// setting.
		/// </summary>
		public enum WindowMode
		{
			Normal,
			Mini,
			Maximized,
		}

		/// <summary>
		/// What the picture area of the normal window holds: the video or the browse lists.
		/// </summary>
		private enum Page
		{
			/// <summary>The video itself, with the controls.</summary>
			Player,
			/// <summary>Search, continue watching, saved.</summary>
			Browse,
		}

		/// <summary>
		/// Which list the browse page shows below the search field.
		/// </summary>
		private enum BrowseTab
		{
			Results,
			Recent,
			Saved,
		}

		/// <summary>
		/// Saved through ClientSettings; Register turns a saved Maximized back into Normal.
		/// </summary>
		[Setting("VideoWindowMode")]
		public static WindowMode Mode = WindowMode.Normal;
		/// <summary>
		/// Not a setting, so the window starts hidden each session until Show, Search or SetMode
		/// makes it visible.
		/// </summary>
		public static bool Visible;

		/// <summary>
		/// A negative value means no position has been saved; DrawNormal passes it on as NaN next
		/// to its centred default position.
		/// </summary>
		[Setting("VideoWindowX")]
		public static float WindowX = -1f;
		[Setting("VideoWindowY")]
		public static float WindowY = -1f;
		/// <summary>
		/// Only the width is stored. DrawNormal derives the height from it with a 16:9 picture.
		/// </summary>
		[Setting("VideoWindowWidth", Min = 420, Max = 4000)]
		public static int WindowWidth = 720;

		/// <summary>
		/// Same convention as WindowX and WindowY: negative means unset, and it becomes NaN for
		/// ClampToScreen.
		/// </summary>
		[Setting("VideoMiniX")]
		public static float MiniX = -1f;
		[Setting("VideoMiniY")]
		public static float MiniY = -1f;
		/// <summary>
		/// The mini picture is always MiniWidth * 9 / 16 high, so only the width is kept.
		/// </summary>
		[Setting("VideoMiniWidth", Min = 220, Max = 1200)]
		public static int MiniWidth = 340;

		/// <summary>
		/// Surface key used with MusicPlayerWindow to register the surface and to bring it to the
		/// front.
		/// </summary>
		private const string Layer = "video";
		/// <summary>
		/// The accent used for the watched part of the seekbar, error text and failed download
		/// tints.
		/// </summary>
		private static readonly Color _red = new( 255, 82, 92 );

		private static Page _page = Page.Browse;
		private static BrowseTab _tab = BrowseTab.Recent;
		/// <summary>
		/// Time of the last click in Main.timeForVisualEffects units. It starts far in the past so
		/// the first click can never count as a double click.
		/// </summary>
		private static double _lastClick = -100;

		/// <summary>
		/// Call once at load. It registers the surface with callbacks, so visibility and the hit
		/// rectangle are read fresh each frame rather than copied.
		/// </summary>
		internal static void Register()
		{
			// A leftover "Maximized" from another build means nothing: full screen needs
			// something to be over.
			if( Mode == WindowMode.Maximized )
				Mode = WindowMode.Normal;

			// ScreenRect returns _screenRect, which each Draw layout sets and Hide clears to
			// empty.
			MusicPlayerWindow.AddSurface( new MusicPlayerWindow.FloatingSurface
			{
				Layer = Layer,
				Shown = () => Visible,
				ScreenRect = () => _screenRect,
				Draw = Draw,
			} );
		}

		/// <summary>
		/// The open sound plays only when the window goes from hidden to visible, so calling Show
		/// again while open stays silent.
		/// </summary>
		public static void Show()
		{
			if( !Visible )
				SoundEngine.PlaySound( SoundID.MenuOpen );

			Visible = true;
			// Opens on the video when one is playing or loading, otherwise on the browse page.
			_page = VideoPlayer.HasVideo || VideoPlayer.Loading ? Page.Player : Page.Browse;
			MusicPlayerWindow.BringSurfaceToFront( Layer );
		}

		/// <summary>
		/// Forces the player page after Show. If there is no video and nothing is loading, Draw
		/// falls back to Browse on the next frame anyway.
		/// </summary>
		public static void ShowPlayer()
		{
			Show();
			_page = Page.Player;
		}

		/// <summary>
		/// Clearing _screenRect empties the surface's hit area at once. Clearing FocusedField stops
		/// the search field from taking typed text after the window is gone.
		/// </summary>
		public static void Hide()
		{
			if( Visible )
				SoundEngine.PlaySound( SoundID.MenuClose );

			Visible = false;
			_screenRect = Rectangle.Empty;
			MusicPlayerWindow.FocusedField = null;
		}

		public static void Toggle()
		{
			if( Visible ) Hide(); else Show();
		}

		/// <summary>
		/// Makes the window visible in the given layout and saves the settings straight away. The
		/// non-normal layouts switch to the player page only when a video exists, because they have
		/// no browse page.
		/// </summary>
		public static void SetMode( WindowMode mode )
		{
			Mode = mode;
			Visible = true;

			if( mode != WindowMode.Normal && VideoPlayer.HasVideo )
				_page = Page.Player;

			MusicPlayerWindow.BringSurfaceToFront( Layer );
			ClientSettings.Save();
		}

		/// <summary>Opens on a search. A link plays straight away.</summary>
		public static void Search( string query )
		{
			// The window opens on the Results tab even for an empty query. This way an empty query
			// still brings up the search page.
			Visible = true;
			Mode = WindowMode.Normal;
			_page = Page.Browse;
			_tab = BrowseTab.Results;
			MusicPlayerWindow.BringSurfaceToFront( Layer );

			// A null query is treated as empty. Surrounding whitespace is trimmed before the link
			// test and before the search.
			query = ( query ?? "" ).Trim();
			if( query.Length == 0 )
				return;

			// Copies the query into the search field so that a search started from elsewhere shows
			// what was searched.
			_searchText = query;

			// A link goes straight to the player; _searching and _searchId stay untouched, so a
			// search already running still completes normally.
			if( VideoSource.IsLink( query ) )
			{
				VideoPlayer.Play( query );
				return;
			}

			_searching = true;
			_searchedFor = query;
			// Every new search bumps the volatile id. Only the task whose id still matches may
			// publish its results, so a slow older search can't overwrite a newer one's list.
			int searchId = ++_searchId;

			// Runs on the thread pool once yt-dlp is available. In finally, only the latest search
			// replaces the list as a whole and clears _searching, even on failure. A failed search
			// therefore ends in an empty list and "Nothing found".
			YtDlp.EnsureYtDlp( () => Task.Run( () =>
			{
				// Starts empty so that an exception leaves an empty list rather than the previous
				// results.
				List<VideoInfo> results = new();
				// Asks for up to 15 results.
				try { results = VideoSource.Search( query, 15 ); }
				catch( Exception exception ) { ClientLog.LogException( exception ); }
				finally
				{
					// Compares against the current id read from the worker thread. This is why
					// _searchId is volatile.
					if( searchId == _searchId )
					{
						_results = results;
						_searching = false;
					}
				}
			} ) );
		}

		// ===================================================================
		// Drawing
		// ===================================================================

		private static Rectangle _screenRect;
		/// <summary>
		/// Input-capture flags. Each is set when a press starts on its control and cleared when the
		/// mouse button is released. While any is set, Draw reports SurfaceDragging to the host.
		/// </summary>
		private static bool _dragWindow, _dragMini, _seeking, _volumeDrag, _resizing;
		/// <summary>
		/// The seek fraction (0 to 1) under the mouse while dragging the seekbar, applied when the
		/// button is released.
		/// </summary>
		private static float _seekValue;
		/// <summary>
		/// Width and mouse X at the start of a resize, so the new width follows the mouse offset
		/// from where the drag began.
		/// </summary>
		private static int _resizeStartWidth, _resizeStartX;
		/// <summary>
		/// Whether a drag was active last frame, so settings are saved once when a drag ends.
		/// </summary>
		private static bool _wasMoving;

		/// <summary>
		/// Last mouse position and the time it last changed. Full screen uses them to hide the
		/// controls when the mouse is still.
		/// </summary>
		private static Point _lastMouse;
		private static double _lastMouseMove;
		/// <summary>
		/// The volume overlay on the picture stays up until this time; a wheel change pushes it 70
		/// units ahead.
		/// </summary>
		private static double _volumeShownUntil;

		/// <summary>
		/// Created once and reused: a rasterizer with scissor testing on, for DrawSmooth while a
		/// clip is active.
		/// </summary>
		private static RasterizerState _scissor;

		/// <summary>
		/// The per-frame entry point given to MusicPlayerWindow. It draws and also handles all
		/// input for this window.
		/// </summary>
		private static void Draw( SpriteBatch sb, int screenW, int screenH )
		{
			Point mouse = MusicPlayerWindow.MousePoint;
			// Records when the mouse last moved. Full screen compares this with the current time
			// to decide whether its controls show.
			if( mouse != _lastMouse )
			{
				_lastMouse = mouse;
				_lastMouseMove = Main.timeForVisualEffects;
			}

			// If the video was closed or failed to start, the player page would be empty, so the
			// browse page takes its place.
			if( _page == Page.Player && !VideoPlayer.HasVideo && !VideoPlayer.Loading )
				_page = Page.Browse;

			switch( Mode )
			{
				case WindowMode.Mini: DrawMini( sb, screenW, screenH ); break;
				case WindowMode.Maximized: DrawMaximized( sb, screenW, screenH ); break;
				default: DrawNormal( sb, screenW, screenH ); break;
			}

			// Reported after drawing because the layouts may have started or ended a drag this
			// frame.
			bool dragging = _dragWindow || _dragMini || _resizing || _seeking || _volumeDrag;
			if( dragging )
				MusicPlayerWindow.SurfaceDragging = true;
			// Saves once on the frame a drag ends, not on every frame of it. This covers moved or
			// resized windows and also volume changes.
			if( _wasMoving && !dragging )
				ClientSettings.Save();
			_wasMoving = dragging;
		}

		/// <summary>
		/// Each call counts as one click. Two calls within 18 units of Main.timeForVisualEffects
		/// count as a double click. After a double, the stored time resets to -100 so a third quick
		/// click starts a new pair instead of forming another double.
		/// </summary>
		private static bool DoubleClicked()
		{
			bool doubled = Main.timeForVisualEffects - _lastClick < 18.0;
			_lastClick = doubled ? -100 : Main.timeForVisualEffects;
			return doubled;
		}

		// ---------------------------------------------------------------
		// Normal window
		// ---------------------------------------------------------------

		private static void DrawNormal( SpriteBatch sb, int screenW, int screenH )
		{
			// Lays out a 40 px header, a 16:9 picture and a control bar. For example, WindowWidth
			// 720 on a 1920x1080 screen gives picture (720 - 16) * 9 / 16 = 396 and height 42 +
			// 396 + 70 = 508.
			int width = Math.Min( WindowWidth, screenW - 16 );
			int picture = ( width - 16 ) * 9 / 16;
			int height = 42 + picture + 70;
			// When the window would be taller than the screen, the picture height is fitted first
			// and the width is recomputed from it. For a 500 px high screen: picture 500 - 16 -
			// 112 = 372, width 372 * 16 / 9 + 16 = 677, height 484.
			if( height > screenH - 16 )
			{
				picture = screenH - 16 - 42 - 70;
				width = picture * 16 / 9 + 16;
				height = screenH - 16;
			}

			// Negative saved coordinates become NaN. The last argument of ClampToScreen is the
			// default spot, centred horizontally and 40 px above centre, at least 8 px from the
			// top.
			Vector2 position = new( WindowX < 0 ? float.NaN : WindowX, WindowY < 0 ? float.NaN : WindowY );
			Rectangle rect = MusicPlayerWindow.ClampToScreen( ref position, width, height, screenW, screenH,
				new Vector2( ( screenW - width ) / 2, Math.Max( 8, ( screenH - height ) / 2 - 40 ) ) );
			// Stored for the surface's ScreenRect callback, converted from UI space to screen
			// space.
			_screenRect = MusicPlayerWindow.ToScreen( rect );

			MusicDrawing.Box( sb, rect, MusicPlayerWindow.BackColor * 0.97f );

			Rectangle header = new( rect.X, rect.Y, rect.Width, 40 );
			Rectangle pictureArea = new( rect.X + 8, header.Bottom, rect.Width - 16, picture );
			Rectangle controls = new( rect.X + 8, pictureArea.Bottom + 4, rect.Width - 16, 62 );

			// Stops here when the close button was pressed, because the video has already been
			// closed and the window hidden.
			if( !DrawHeader( sb, header ) )
				return;

			if( _page == Page.Browse )
				DrawBrowse( sb, pictureArea );
			else
				DrawPicture( sb, pictureArea, true );

			// The bar counts as roomy from 600 px. That widens the volume slider from 56 to 90 px.
			DrawControls( sb, controls, rect.Width >= 600 );

			DrawResizeHandle( sb, rect );

			// Dragging is done by the header only. The position may be changed by HandleDrag and
			// is written back as the setting.
			MusicPlayerWindow.HandleDrag( ref _dragWindow, ref position, header, null );
			WindowX = position.X;
			WindowY = position.Y;
		}

		/// <returns>Whether the header survived (the close button ends the session).</returns>
		private static bool DrawHeader( SpriteBatch sb, Rectangle header )
		{
			// Fills the header from left to right with icon, label and a scrolling title. The four
			// buttons start 112 px from the right edge, 28 px apart.
			MusicDrawing.Icon( sb, MusicDrawing.Tex( "Images/UI/Camera_0" ), null,
				new Rectangle( header.X + 10, header.Y + 8, 26, 24 ), Color.White, 2 );
			Utils.DrawBorderStringBig( sb, L10n.T( "Video" ), new Vector2( header.X + 42, header.Y + 6 ),
				MusicPlayerWindow.AccentColor, 0.5f );

			int away = header.Right - 112 - 8;
			// While loading, the header shows what is being loaded. Otherwise it shows the video
			// title, or a prompt when nothing is open; the prompt is drawn muted.
			string title = VideoPlayer.Loading
				? VideoPlayer.LoadingWhat
				: VideoPlayer.Current?.Title ?? "Search a video or paste a link";
			MiniPlayer.Marquee( sb, title,
				new Rectangle( header.X + 118, header.Y + 9, away - header.X - 128, 20 ),
				VideoPlayer.Current != null ? Color.White : MusicPlayerWindow.MutedColor, 0.82f );

			int x = away;

			// Leaving the browse page goes back to the player only when there is a video or one is
			// loading. Otherwise the click keeps the browse page.
			if( MusicDrawing.BareIcon( sb, "video:browse", new Rectangle( x, header.Y + 10, 20, 20 ),
					ItemTexture( ItemID.Binoculars ), null,
					_page == Page.Browse ? "Back to the video" : "Search, continue watching, saved videos",
					_page == Page.Browse ? MusicPlayerWindow.AccentColor : Color.White ) )
				_page = _page == Page.Browse && ( VideoPlayer.HasVideo || VideoPlayer.Loading ) ? Page.Player : Page.Browse;
			x += 28;

			if( MusicDrawing.BareIcon( sb, "video:mini", new Rectangle( x, header.Y + 10, 20, 20 ),
					MusicDrawing.Tex( "Images/UI/TexturePackButtons" ), new Rectangle( 32, 0, 32, 32 ),
					"Mini player (keeps playing in a small window)", Color.White ) )
				SetMode( WindowMode.Mini );
			x += 28;

			if( MusicDrawing.BareIcon( sb, "video:max", new Rectangle( x, header.Y + 10, 20, 20 ),
					MusicDrawing.Tex( "Images/UI/TexturePackButtons" ), new Rectangle( 0, 0, 32, 32 ),
					"Full screen (double click the video)", Color.White ) )
				SetMode( WindowMode.Maximized );
			x += 28;

			// Closing stops the video as well as hiding the window. The false return tells
			// DrawNormal to draw nothing more this frame.
			if( MusicDrawing.BareIcon( sb, "video:close", new Rectangle( x + 2, header.Y + 11, 17, 18 ),
					MusicDrawing.Tex( "Images/MapDeath" ), null, "Close the video", Color.White ) )
			{
				VideoPlayer.Close();
				Hide();
				return false;
			}

			return true;
		}

		/// <summary>The small corner grip.</summary>
		private static void DrawResizeHandle( SpriteBatch sb, Rectangle r )
		{
			// The grip is a 14 px square in the bottom right corner, 2 px in from the edges.
			Rectangle handle = new( r.Right - 16, r.Bottom - 16, 14, 14 );
			bool hover = MusicPlayerWindow.MouseIn( handle );

			if( hover )
			{
				MusicDrawing.Hover( "video:resize", "Drag to resize" );
				// A press on the grip starts the resize and captures the mouse through
				// StartSurfaceDrag, so the drag continues when the mouse leaves the grip.
				if( MusicPlayerWindow.Clicked )
				{
					_resizing = true;
					_resizeStartWidth = r.Width;
					_resizeStartX = MusicPlayerWindow.MousePoint.X;
					MusicPlayerWindow.StartSurfaceDrag();
				}
			}

			if( _resizing )
			{
				if( !MusicPlayerWindow.MouseDown )
					_resizing = false;
				else
					WindowWidth = Math.Max( 420, _resizeStartWidth + MusicPlayerWindow.MousePoint.X - _resizeStartX );
			}

			Color grip = hover || _resizing ? Color.White : MusicPlayerWindow.MutedColor * 0.8f;
			// Draws three L-shaped strokes of 4, 8 and 12 px along the bottom and right edges.
			for( int i = 0; i < 3; i++ )
			{
				int len = 4 + i * 4;
				MusicDrawing.Fill( sb, new Rectangle( handle.Right - len, handle.Bottom - 2, len, 2 ), grip );
				MusicDrawing.Fill( sb, new Rectangle( handle.Right - 2, handle.Bottom - len, 2, len ), grip );
			}
		}

		// ---------------------------------------------------------------
		// The picture
		// ---------------------------------------------------------------

		private static void DrawPicture( SpriteBatch sb, Rectangle area, bool canMaximize )
		{
			// The area is cleared to black first, which gives letterbox bars around a picture of a
			// different aspect ratio.
			MusicDrawing.Fill( sb, area, Color.Black );

			Texture2D frame = VideoPlayer.Frame();
			// A decoded frame is shown when there is one. Before the first frame, the current
			// video's thumbnail is drawn at 45 % as a placeholder when it has loaded.
			if( frame != null )
				DrawSmooth( sb, frame, Fit( frame.Width, frame.Height, area ), Color.White );
			else if( VideoPlayer.Current?.Thumbnail != null )
			{
				Texture2D thumbnail = VideoThumbnails.Get( VideoPlayer.Current.Thumbnail );
				if( thumbnail != null )
					DrawSmooth( sb, thumbnail, Fit( thumbnail.Width, thumbnail.Height, area ), Color.White * 0.45f );
			}

			bool over = MusicPlayerWindow.MouseIn( area );

			// Only one overlay is drawn, in this order of priority: error, loading or buffering,
			// ended, paused. The error case returns early, so the picture takes no clicks or wheel
			// input while an error shows.
			if( VideoPlayer.Error != null )
			{
				MusicDrawing.Fill( sb, area, Color.Black * 0.55f );
				CenteredText( sb, VideoPlayer.Error, area, area.Center.Y - 26, _red, 0.85f );

				Rectangle retry = new( area.Center.X - 60, area.Center.Y + 4, 120, 32 );
				// Retry replays the same video info and is offered only when a current video
				// exists.
				if( VideoPlayer.Current != null
					&& MusicDrawing.TextButton( sb, "video:retry", retry, "Try again", MusicPlayerWindow.PanelColor ) )
					VideoPlayer.Play( VideoPlayer.Current );
				return;
			}
			else if( VideoPlayer.Loading || VideoPlayer.IsBuffering )
			{
				// The spinner scale grows with the picture height up to 1.4; for example, a 396 px
				// picture gives 396 / 220 = 1.8, so 1.4 is used.
				Spinner( sb, new Vector2( area.Center.X, area.Center.Y ), Math.Min( 1.4f, area.Height / 220f ) );
				if( VideoPlayer.Loading )
					CenteredText( sb, VideoPlayer.LoadingWhat, area, area.Center.Y + 36, Color.White, 0.8f );
			}
			else if( VideoPlayer.Ended )
			{
				MusicDrawing.Fill( sb, area, Color.Black * 0.5f );
				Rectangle again = new( area.Center.X - 64, area.Center.Y - 16, 128, 34 );
				if( MusicDrawing.TextButton( sb, "video:replay", again, "Watch again",
					new Color( 150, 45, 60 ) ) )
					VideoPlayer.Replay();
			}
			else if( VideoPlayer.IsPaused )
			{
				// The pause icon size is a fifth of the picture height, kept between 28 and 64 px.
				int size = Math.Max( 28, Math.Min( 64, area.Height / 5 ) );
				MusicDrawing.Fill( sb, area, Color.Black * 0.25f );
				MusicDrawing.Icon( sb, MusicDrawing.Tex( "Images/UI/IconPlayPause" ), new Rectangle( 0, 0, 16, 16 ),
					new Rectangle( area.Center.X - size / 2, area.Center.Y - size / 2, size, size ),
					Color.White * 0.9f, 8 );
			}

			if( Main.timeForVisualEffects < _volumeShownUntil )
			{
				// Shows either "Muted" or the volume as a rounded percent, for example 0.35
				// becomes "Volume 35%".
				string amount = VideoPlayer.Muted ? "Muted" : "Volume " + (int)Math.Round( VideoPlayer.Volume * 100 ) + "%";
				float w = MusicDrawing.Measure( amount, 0.8f );
				Rectangle pill = new( area.Center.X - (int)w / 2 - 12, area.Y + 14, (int)w + 24, 28 );
				MusicDrawing.Box( sb, pill, Color.Black * 0.6f );
				MusicDrawing.Text( sb, amount, pill.X + 12, pill.Y + 6, Color.White, 0.8f );
			}

			if( !over )
				return;

			// The wheel changes the volume by 5 % per notch when the mouse is over the picture.
			// Resetting WheelDelta keeps the host from also scrolling with the same notch.
			if( MusicPlayerWindow.WheelDelta != 0 && VideoPlayer.HasVideo )
			{
				VideoPlayer.SetVolume( VideoPlayer.Volume + Math.Sign( MusicPlayerWindow.WheelDelta ) * 0.05f );
				MusicPlayerWindow.WheelDelta = 0;
				_volumeShownUntil = Main.timeForVisualEffects + 70;
			}

			// Picture clicks count only when no button on top of the picture is hovered, so
			// overlay buttons such as Retry or Watch again don't also toggle pause.
			if( MusicPlayerWindow.HoveredControl == null )
			{
				MusicDrawing.Hover( "video:picture", null );

				if( MusicPlayerWindow.Clicked && VideoPlayer.HasVideo && !VideoPlayer.Ended )
				{
					// Consumes the click so nothing else handles it in the same frame.
					MusicPlayerWindow.Clicked = false;
					VideoPlayer.TogglePause();

					// A double click on the picture switches full screen on or off.
					if( DoubleClicked() & canMaximize )
					{
						VideoPlayer.TogglePause();
						SetMode( Mode == WindowMode.Maximized ? WindowMode.Normal : WindowMode.Maximized );
					}
				}
			}
		}

		/// <summary>
		/// Scales the source to the largest size that fits inside the area, keeping its aspect
		/// ratio, and centres it. For example, 640x480 in a 704x396 area uses scale min(1.1, 0.825)
		/// = 0.825, giving 528x396 offset 88 px from the left. Max(1, …) keeps a zero size from
		/// dividing by zero.
		/// </summary>
		private static Rectangle Fit( int width, int height, Rectangle area )
		{
			float scale = Math.Min( area.Width / (float)Math.Max( 1, width ), area.Height / (float)Math.Max( 1, height ) );
			int w = (int)( width * scale ), h = (int)( height * scale );
			return new Rectangle( area.X + ( area.Width - w ) / 2, area.Y + ( area.Height - h ) / 2, w, h );
		}

		/// <summary>SpriteBatch scales with a point sampler, which turns a video into pixel blocks.</summary>
		private static void DrawSmooth( SpriteBatch sb, Texture2D texture, Rectangle destination, Color color )
		{
			// While a clip is active, the batch must keep scissor testing or the picture would
			// spill outside the scrolled list.
			RasterizerState raster = MusicPlayerWindow.Clipping ? _scissor ??= new RasterizerState
			{
				CullMode = CullMode.None,
				ScissorTestEnable = true,
			} : RasterizerState.CullCounterClockwise;

			// The batch has to be ended and restarted to change the sampler. After the draw it
			// restarts with linear sampling in game and point sampling on the main menu, so the
			// following UI draws continue with the sampler used there.
			sb.End();
			sb.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
				DepthStencilState.None, raster, null, Main.UIScaleMatrix );
			sb.Draw( texture, destination, color );
			sb.End();
			sb.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend,
				Main.gameMenu ? SamplerState.PointClamp : SamplerState.LinearClamp,
				DepthStencilState.None, raster, null, Main.UIScaleMatrix );
		}

		/// <summary>
		/// The loading sunflower is a vertical strip of 19 frames. It advances one frame every 3
		/// units of Main.timeForVisualEffects and is drawn around its centre.
		/// </summary>
		private static void Spinner( SpriteBatch sb, Vector2 center, float scale )
		{
			Texture2D texture = TextureAssets.LoadingSunflower.Value;
			Rectangle frame = texture.Frame( 1, 19, 0, (int)( Main.timeForVisualEffects / 3.0 ) % 19 );
			sb.Draw( texture, center, frame, Color.White, 0, frame.Size() / 2, scale, SpriteEffects.None, 0 );
		}

		/// <summary>
		/// Centres a line of text horizontally, counting its width as at most the area width minus
		/// 24, and limits the drawn text to that same width.
		/// </summary>
		private static void CenteredText( SpriteBatch sb, string text, Rectangle area, int y, Color color, float scale )
		{
			float width = Math.Min( MusicDrawing.Measure( text, scale ), area.Width - 24 );
			MusicDrawing.Text( sb, text, area.Center.X - width / 2, y, color, scale, area.Width - 24 );
		}

		// ---------------------------------------------------------------
		// Controls
		// ---------------------------------------------------------------

		private static void DrawControls( SpriteBatch sb, Rectangle bar, bool roomy )
		{
			// Buttons that act on the video are disabled until a video is loaded; the loop,
			// quality, language and speed controls stay usable.
			bool ready = VideoPlayer.HasVideo && !VideoPlayer.Loading;

			// -------- Seekbar over the full width, like YouTube ----------
			Seekbar( sb, new Rectangle( bar.X + 6, bar.Y + 8, bar.Width - 12, 6 ), ready );

			// The buttons sit on a row 24 px below the top of the bar. The left side is filled
			// from the left and the right side from the right edge inwards.
			int row = bar.Y + 24;
			int x = bar.X + 4;

			Texture2D playIcon = MusicDrawing.Tex( "Images/UI/IconPlayPause" );
			bool playing = VideoPlayer.IsPlaying;
			// The icon sheet holds play at y 0 and pause at y 16, so the source rectangle follows
			// the playing state.
			if( MusicDrawing.IconButton( sb, "video:play", new Rectangle( x, row, 34, 34 ), playIcon,
					new Rectangle( 0, playing ? 16 : 0, 16, 16 ),
					VideoPlayer.Ended ? "Watch again" : playing ? "Pause" : "Play", playing, ready ) )
				VideoPlayer.TogglePause();
			x += 40;

			if( MusicDrawing.IconButton( sb, "video:back", new Rectangle( x, row + 3, 28, 28 ),
					MusicDrawing.Tex( "Images/UI/IconPrev" ), null, "Back 10 seconds", false, ready ) )
				VideoPlayer.SeekBy( -10 );
			x += 32;
			if( MusicDrawing.IconButton( sb, "video:forward", new Rectangle( x, row + 3, 28, 28 ),
					MusicDrawing.Tex( "Images/UI/IconNext" ), null, "Forward 10 seconds", false, ready ) )
				VideoPlayer.SeekBy( 10 );
			x += 38;

			// Position and length are shown only when ready, but the text is still measured below
			// to decide whether the volume slider fits.
			string time = MusicPlayer.FormatTime( VideoPlayer.Position ) + " / "
				+ MusicPlayer.FormatTime( VideoPlayer.Length );
			if( ready )
				MusicDrawing.Text( sb, time, x, row + 9, Color.White, 0.72f );

			// -------- on the right ----------------
			int right = bar.Right - 4;

			// DownloadButton returns the left edge of what it drew, so the next control is placed
			// to the left of it.
			right = DownloadButton( sb, right, row + 3 );
			right -= 4;

			Rectangle loopRect = new( right - 28, row + 3, 28, 28 );
			if( MusicDrawing.IconButton( sb, "video:loop", loopRect,
					MusicDrawing.Tex( "Images/UI/IconReset" ), null,
					"Loop: " + ( VideoPlayer.Loop ? "on" : "off" ), VideoPlayer.Loop ) )
				VideoPlayer.Loop = !VideoPlayer.Loop;

			right = loopRect.X - 4;

			// Quality and language sit together, as on YouTube.
			bool local = VideoPlayer.Current?.IsLocal ?? false;
			bool web = VideoPlayer.Current?.Web ?? false;

			// A video that came from a site plays in the quality it was downloaded in, up to the
			// Quality setting; a file on the computer plays as it was saved.
			string qualityText = web && VideoPlayer.VideoHeight > 0 ? VideoPlayer.VideoHeight + "p"
				: local ? "File"
				: VideoPlayer.CurrentHeight > 0 ? VideoPlayer.CurrentHeight + "p"
				: VideoPlayer.Quality + "p";

			// The quality button is disabled for a plain local file.
			Rectangle qualityRect = new( right - 58, row + 4, 58, 26 );
			if( MusicDrawing.TextButton( sb, "video:quality", qualityRect, qualityText,
				MusicPlayerWindow.PanelColor,
				web
					? "Videos from this site play in the quality they were downloaded in (the Quality setting, up to "
						+ VideoPlayer.Quality + "p)"
					: local ? "A file on this computer plays in its own quality" : "Quality", !local ) )
				OpenQualityMenu( new Vector2( qualityRect.X, qualityRect.Y ) );

			right = qualityRect.X - 4;

			List<VideoFormat> sounds = VideoPlayer.Current?.Sounds;
			// The language button shows only when the video offers more than one sound track and
			// one is chosen. Its label is the language's first subtag in capitals, for example
			// "en-US" becomes "EN", or "?" when the language is unknown. The button is highlighted
			// when the track is not the original.
			if( sounds != null && sounds.Count > 1 && VideoPlayer.Current.Sound != null )
			{
				VideoFormat sound = VideoPlayer.Current.Sound;
				string lang = ( sound.Language ?? "?" ).Split( '-' )[0].ToUpperInvariant();

				Rectangle langRect = new( right - 44, row + 4, 44, 26 );
				if( MusicDrawing.TextButton( sb, "video:language", langRect, lang,
					sound.Original ? MusicPlayerWindow.PanelColor : MusicPlayerWindow.SelectedColor,
					"Audio: " + sound.LanguageName + ( sound.Original ? " (original)" : " (dubbed)" )
						+ "  -  " + sounds.Count + " languages" ) )
					OpenLanguageMenu( new Vector2( langRect.X, langRect.Y ), sounds, sound );

				right = langRect.X - 4;
			}

			// -------- Speed ----------
			Rectangle speedRect = new( right - 48, row + 4, 48, 26 );
			if( MusicDrawing.TextButton( sb, "video:speed", speedRect,
				VideoPlayer.SpeedLabel( VideoPlayer.Speed ),
				Math.Abs( VideoPlayer.Speed - 1 ) > 0.01f ? MusicPlayerWindow.SelectedColor : MusicPlayerWindow.PanelColor,
				"Speed (the voice keeps its pitch)" ) )
				OpenSpeedMenu( new Vector2( speedRect.X, speedRect.Y ) );

			right = speedRect.X - 8;

			// The volume slider takes its width plus 26 px for the mute icon. It is drawn only if
			// that still leaves 8 px clear of the time text; otherwise it is dropped rather than
			// overlapping.
			bool space = right - ( roomy ? 90 : 56 ) - 26 > x + MusicDrawing.Measure( time, 0.72f ) + 8;

			int width = roomy ? 90 : 56;
			if( space )
				VolumeControl( sb, new Rectangle( right - width - 26, row + 9, width + 26, 14 ) );
		}

		private static void Seekbar( SpriteBatch sb, Rectangle bar, bool enabled )
		{
			// The watched part is drawn as a fraction of the length, or 0 while the length is
			// unknown.
			TimeSpan length = VideoPlayer.Length;
			float position = length.TotalSeconds > 0 ? (float)( VideoPlayer.Position.TotalSeconds / length.TotalSeconds ) : 0;

			// The clickable strip reaches 6 px above and below the thin bar, so it is easier to
			// hit.
			Rectangle hit = new( bar.X, bar.Y - 6, bar.Width, bar.Height + 12 );
			bool hover = enabled && MusicPlayerWindow.MouseIn( hit );
			// Turns the mouse X into a fraction along the bar, clamped to 0..1. With a 200 s video
			// and the mouse a quarter of the way along, the tooltip and a release both mean 50 s.
			float value = MathHelper.Clamp( ( MusicPlayerWindow.MousePoint.X - bar.X ) / (float)bar.Width, 0, 1 );

			if( hover )
			{
				MusicDrawing.Hover( "video:seek",
					MusicPlayer.FormatTime( TimeSpan.FromSeconds( length.TotalSeconds * value ) ) );
				if( MusicPlayerWindow.Clicked )
				{
					_seeking = true;
					MusicPlayerWindow.StartSurfaceDrag();
				}
			}

			// While dragging, the bar follows the mouse. The player seeks only once, when the
			// button is released.
			if( _seeking )
			{
				_seekValue = value;
				position = value;
				if( !MusicPlayerWindow.MouseDown )
				{
					_seeking = false;
					VideoPlayer.Seek( TimeSpan.FromSeconds( length.TotalSeconds * _seekValue ) );
				}
			}

			bool active = hover || _seeking;
			Rectangle track = active ? new Rectangle( bar.X, bar.Y - 1, bar.Width, bar.Height + 2 ) : bar;

			// The part that is nothing yet, then the part that is buffered, then the part watched.
			MusicDrawing.Fill( sb, track, new Color( 15, 20, 40 ) * 0.95f );
			// Each buffered range is a pair of start and end fractions. It is drawn at least 1 px
			// wide so that short ranges stay visible.
			foreach( KeyValuePair<float, float> range in VideoPlayer.Buffered() )
				MusicDrawing.Fill( sb, new Rectangle( track.X + (int)( track.Width * range.Key ), track.Y,
					Math.Max( 1, (int)( track.Width * ( range.Value - range.Key ) ) ), track.Height ),
					new Color( 120, 130, 165 ) * 0.55f );

			int fill = (int)( track.Width * MathHelper.Clamp( position, 0, 1 ) );
			MusicDrawing.Fill( sb, new Rectangle( track.X, track.Y, fill, track.Height ), _red );

			if( enabled )
			{
				// The knob grows from 10 to 14 px and turns white while hovered or dragged.
				int knob = active ? 14 : 10;
				MusicDrawing.Fill( sb, new Rectangle( track.X + fill - knob / 2, track.Center.Y - knob / 2, knob, knob ),
					active ? Color.White : new Color( 255, 200, 205 ) );
			}
		}

		private static void VolumeControl( SpriteBatch sb, Rectangle r )
		{
			Rectangle icon = new( r.X, r.Y - 4, 18, 22 );
			if( MusicDrawing.BareIcon( sb, "video:mute", icon, MusicDrawing.Tex( "Images/UI/CharCreation/Voice" ), null,
				VideoPlayer.Muted ? "Unmute" : "Mute",
				VideoPlayer.Muted ? MusicPlayerWindow.MutedColor * 0.6f : Color.White ) )
				VideoPlayer.ToggleMute();

			// A small cross is drawn over the speaker icon while muted.
			if( VideoPlayer.Muted )
				MusicDrawing.Icon( sb, MusicDrawing.Tex( "Images/MapDeath" ), null,
					new Rectangle( icon.X + 8, icon.Y + 10, 12, 12 ), Color.White, 2 );

			Rectangle slider = new( r.X + 26, r.Y + 4, r.Width - 26, 6 );
			// The slider's hit area is taller and 4 px wider on each side than the 6 px bar.
			bool hover = MusicPlayerWindow.MouseIn( new Rectangle( slider.X - 4, r.Y - 4, slider.Width + 8, 22 ) );

			if( hover )
			{
				MusicDrawing.Hover( "video:volume", "Volume " + (int)Math.Round( VideoPlayer.Volume * 100 ) + "%" );
				if( MusicPlayerWindow.Clicked )
				{
					_volumeDrag = true;
					MusicPlayerWindow.StartSurfaceDrag();
				}
			}

			if( _volumeDrag )
			{
				// While dragging, the volume is set every frame from the mouse position along the
				// slider, clamped to 0..1.
				VideoPlayer.SetVolume( MathHelper.Clamp( ( MusicPlayerWindow.MousePoint.X - slider.X ) / (float)slider.Width, 0, 1 ) );
				if( !MusicPlayerWindow.MouseDown )
					_volumeDrag = false;
			}

			// The bar is drawn empty while muted, even though the stored volume stays unchanged.
			MusicDrawing.ProgressBar( sb, slider, VideoPlayer.Muted ? 0 : VideoPlayer.Volume,
				new Color( 120, 190, 255 ), hover || _volumeDrag );
		}

		/// <summary>The chest button: saves the video into Videos as an .mp4.</summary>
		private static int DownloadButton( SpriteBatch sb, int right, int y )
		{
			VideoInfo video = VideoPlayer.Current;
			// A plain local file has nothing to download. A site video that was saved locally
			// still counts as downloadable.
			bool canDownload = video != null && ( !video.IsLocal || video.Web ) && !VideoPlayer.Loading;
			// Downloads are looked up by video id, so a job started from a browse row shows here
			// too.
			VideoDownloads.Job job = video != null ? VideoDownloads.Find( video.Id ) : null;

			string tip = "Download (saves an .mp4 in Videos)";
			Color tint = Color.White;
			if( job != null && job.Done )
			{
				tip = "Saved: click to open the folder";
				tint = new Color( 140, 255, 150 );
			}
			else if( job != null )
				tip = job.Status + " " + (int)( job.Progress * 100 ) + "%  (click to cancel)";

			Rectangle rect = new( right - 28, y, 28, 28 );
			if( MusicDrawing.IconButton( sb, "video:download", rect, ItemTexture( ItemID.Chest ), null,
				tip, active: job != null && !job.Done, enabled: canDownload, tint: tint ) )
			{
				// A click has three meanings, in order: open the Videos folder once saved, cancel
				// while running, otherwise start a download. The start uses the height currently
				// playing, or the Quality setting when that is unknown.
				if( job != null && job.Done )
				{
					Directory.CreateDirectory( VideoPlayer.VideosFolder );
					Utils.OpenFolder( VideoPlayer.VideosFolder );
				}
				else if( job != null )
					VideoDownloads.Cancel( job );
				else
					VideoDownloads.Start( video, VideoPlayer.CurrentHeight > 0 ? VideoPlayer.CurrentHeight : VideoPlayer.Quality );
			}

			// A running download shows its percent left of the button, and the returned edge moves
			// left past that text.
			if( job != null && !job.Done )
			{
				string percent = (int)( job.Progress * 100 ) + "%";
				float w = MusicDrawing.Measure( percent, 0.62f );
				MusicDrawing.Text( sb, percent, rect.X - w - 4, y + 8, MusicPlayerWindow.AccentColor, 0.62f );
				return rect.X - (int)w - 8;
			}
			return rect.X;
		}

		/// <summary>
		/// Builds a header and one entry per speed, marking the current one with "&gt; ". The menu
		/// opens above the button: each entry is 26 px plus 8 px, so 5 entries sit 138 px higher.
		/// </summary>
		private static void OpenSpeedMenu( Vector2 at )
		{
			List<MusicPlayerWindow.MenuEntry> entries = new()
			{
				new MusicPlayerWindow.MenuEntry { Label = "Speed", Header = true },
			};
			foreach( float speed in VideoPlayer.Speeds )
			{
				// The loop variable is copied so that each entry's action keeps its own speed.
				float chosen = speed;
				entries.Add( new MusicPlayerWindow.MenuEntry
				{
					Label = ( Math.Abs( VideoPlayer.Speed - speed ) < 0.01f ? "> " : "   ")
						+ ( speed == 1 ? "Normal" : VideoPlayer.SpeedLabel( speed ) ),
					Action = () => VideoPlayer.SetSpeed( chosen ),
				} );
			}
			MusicPlayerWindow.OpenMenu( entries, at - new Vector2( 0, entries.Count * 26 + 8 ) );
		}

		/// <summary>
		/// The first entry clears the stored language and picks a track with ChooseSound for an
		/// empty preference, without remembering it. Picking a listed track plays it and asks for
		/// it to be remembered.
		/// </summary>
		private static void OpenLanguageMenu( Vector2 at, List<VideoFormat> tracks, VideoFormat playing )
		{
			List<MusicPlayerWindow.MenuEntry> entries = new()
			{
				new MusicPlayerWindow.MenuEntry { Label = "Audio language", Header = true },
				new MusicPlayerWindow.MenuEntry
				{
					Label = ( string.IsNullOrEmpty( VideoPlayer.AudioLanguage ) ? "* " : "   " ) + "Game's language when there is one",
					Action = () =>
					{
						VideoPlayer.AudioLanguage = "";
						VideoPlayer.SetSoundTrack( VideoSource.ChooseSound( tracks, "" ), remember: false );
					},
				},
			};

			foreach( VideoFormat track in tracks )
			{
				VideoFormat chosen = track;
				entries.Add( new MusicPlayerWindow.MenuEntry
				{
					Label = ( track == playing ? "> " : "   " ) + track.LanguageName + ( track.Original ? " (original)" : "" ),
					Action = () => VideoPlayer.SetSoundTrack( chosen, remember: true ),
				} );
			}
			MusicPlayerWindow.OpenMenu( entries, at - new Vector2( 0, entries.Count * 26 + 8 ) );
		}

		private static void OpenQualityMenu( Vector2 at )
		{
			VideoInfo video = VideoPlayer.Current;
			// When the video lists its pictures, the menu offers its own heights; otherwise it
			// offers a fixed list from 1080 down to 144. The entry equal to CurrentHeight is
			// marked, and 720 and above are labelled HD.
			List<int> heights = video != null && video.Pictures.Count > 0
				? video.Heights
				: new List<int> { 1080, 720, 480, 360, 240, 144 };

			List<MusicPlayerWindow.MenuEntry> entries = new()
			{
				new MusicPlayerWindow.MenuEntry { Label = "Quality", Header = true },
			};
			foreach( int height in heights )
			{
				int chosen = height;
				bool current = height == VideoPlayer.CurrentHeight;
				entries.Add( new MusicPlayerWindow.MenuEntry
				{
					Label = ( current ? "> " : "   " ) + height + "p" + ( height >= 720 ? " HD" : "" ),
					Action = () => VideoPlayer.SetQuality( chosen ),
				} );
			}
			MusicPlayerWindow.OpenMenu( entries, at - new Vector2( 0, entries.Count * 26 + 8 ) );
		}

		// ---------------------------------------------------------------
		// Mini
		// ---------------------------------------------------------------

		private static void DrawMini( SpriteBatch sb, int screenW, int screenH )
		{
			// The mini picture is 16:9 under a 4 px border, for example MiniWidth 340 gives 340 *
			// 9 / 16 = 191. The box is 8 px wider and 14 px taller, which leaves room at the
			// bottom for a thin seekbar.
			int width = Math.Min( MiniWidth, screenW - 16 );
			int picture = width * 9 / 16;

			Vector2 position = new( MiniX < 0 ? float.NaN : MiniX, MiniY < 0 ? float.NaN : MiniY );
			// The default spot is near the bottom right of the screen, 30 px from the right edge
			// and 170 px above the bottom.
			Rectangle rect = MusicPlayerWindow.ClampToScreen( ref position, width + 8, picture + 14,
				screenW, screenH, new Vector2( screenW - width - 30, screenH - picture - 170 ) );
			_screenRect = MusicPlayerWindow.ToScreen( rect );

			MusicDrawing.Box( sb, rect, MusicPlayerWindow.BackColor * 0.97f );

			Rectangle area = new( rect.X + 4, rect.Y + 4, width, picture );
			MusicDrawing.Fill( sb, area, Color.Black );

			Texture2D frame = VideoPlayer.Frame();
			if( frame != null )
				DrawSmooth( sb, frame, Fit( frame.Width, frame.Height, area ), Color.White );
			if( VideoPlayer.Loading || VideoPlayer.IsBuffering )
				Spinner( sb, new Vector2( area.Center.X, area.Center.Y ), 0.8f );

			// The controls stay shown while the window is being dragged, even when the mouse
			// outruns the box.
			bool over = MusicPlayerWindow.MouseIn( rect ) || _dragMini;
			if( over )
			{
				MusicDrawing.Fill( sb, area, Color.Black * 0.35f );

				Texture2D icons = MusicDrawing.Tex( "Images/UI/IconPlayPause" );
				bool playing = VideoPlayer.IsPlaying;
				if( MusicDrawing.BareIcon( sb, "videomini:play", new Rectangle( area.Center.X - 18, area.Center.Y - 18, 36, 36 ),
					icons, new Rectangle( 0, playing ? 16 : 0, 16, 16 ), playing ? "Pause" : "Play", Color.White ) )
					VideoPlayer.TogglePause();

				if( MusicDrawing.BareIcon( sb, "videomini:back", new Rectangle( area.Center.X - 62, area.Center.Y - 12, 24, 24 ),
					MusicDrawing.Tex( "Images/UI/IconPrev" ), null, "Back 10 seconds", Color.White ) )
					VideoPlayer.SeekBy( -10 );
				if( MusicDrawing.BareIcon( sb, "videomini:forward", new Rectangle( area.Center.X + 38, area.Center.Y - 12, 24, 24 ),
					MusicDrawing.Tex( "Images/UI/IconNext" ), null, "Forward 10 seconds", Color.White ) )
					VideoPlayer.SeekBy( 10 );

				if( MusicDrawing.BareIcon( sb, "videomini:restore", new Rectangle( area.Right - 50, area.Y + 6, 18, 18 ),
					MusicDrawing.Tex( "Images/UI/TexturePackButtons" ), new Rectangle( 0, 0, 32, 32 ),
					"Back to the window (double click)", Color.White ) )
					SetMode( WindowMode.Normal );

				if( MusicDrawing.BareIcon( sb, "videomini:close", new Rectangle( area.Right - 25, area.Y + 6, 16, 17 ),
					MusicDrawing.Tex( "Images/MapDeath" ), null, "Close the video", Color.White ) )
				{
					VideoPlayer.Close();
					Hide();
					return;
				}

				if( VideoPlayer.Current != null )
					MusicDrawing.Text( sb, VideoPlayer.Current.Title, area.X + 8, area.Y + 8,
						Color.White, 0.7f, area.Width - 70 );

				// A double click on an empty part of the mini window goes back to the normal
				// window.
				if( MusicPlayerWindow.HoveredControl == null && MusicPlayerWindow.Clicked && DoubleClicked() )
				{
					MusicPlayerWindow.Clicked = false;
					SetMode( WindowMode.Normal );
				}
			}

			// The mini seekbar reacts to the mouse only while the window is hovered.
			Seekbar( sb, new Rectangle( rect.X + 6, rect.Bottom - 8, rect.Width - 12, 3 ), VideoPlayer.HasVideo && over );

			// The whole box is the drag handle. Buttons that were clicked earlier in this method
			// have already used their click.
			MusicPlayerWindow.HandleDrag( ref _dragMini, ref position, rect, null );
			MiniX = position.X;
			MiniY = position.Y;
		}

		// ---------------------------------------------------------------
		// Full screen
		// ---------------------------------------------------------------

		private static void DrawMaximized( SpriteBatch sb, int screenW, int screenH )
		{
			Rectangle full = new( 0, 0, screenW, screenH );
			_screenRect = MusicPlayerWindow.ToScreen( full );

			// The controls show for 150 units after the mouse last moved, and always while paused,
			// seeking, changing volume or with a menu open.
			bool over = Main.timeForVisualEffects - _lastMouseMove < 150 || !VideoPlayer.IsPlaying
				|| _seeking || _volumeDrag || MusicPlayerWindow.MenuEntries != null;

			Rectangle controls = new( full.X + 16, full.Bottom - 74, full.Width - 32, 62 );
			Rectangle top = new( full.X, full.Y, full.Width, 48 );

			// The controls and the top bar only show while the mouse moved lately, the video
			// is not playing or something is being used - otherwise the whole screen is the picture.
			Rectangle pictureArea = full;
			// With controls shown, the picture shrinks to the space between the 48 px top bar and
			// the control box, so nothing covers it.
			if( over )
				pictureArea = new Rectangle( full.X, top.Bottom, full.Width, controls.Y - top.Bottom - 8 );

			MusicDrawing.Fill( sb, full, Color.Black );
			// canMaximize is true here too, so a double click on the picture leaves full screen
			// through DrawPicture.
			DrawPicture( sb, pictureArea, true );

			if( !over )
				return;

			MusicDrawing.Fill( sb, top, Color.Black * 0.55f );
			VideoInfo video = VideoPlayer.Current;
			Utils.DrawBorderStringBig( sb, L10n.T( "Video" ), new Vector2( top.X + 16, top.Y + 9 ),
				MusicPlayerWindow.AccentColor, 0.5f );
			if( video != null )
			{
				// Title and channel are limited to the bar width minus room for the label on the
				// left and the two buttons on the right.
				MusicDrawing.Text( sb, video.Title, top.X + 96, top.Y + 9, Color.White, 0.9f,
					top.Width - 96 - 100 );
				MusicDrawing.Text( sb, video.Channel, top.X + 96, top.Y + 28, MusicPlayerWindow.MutedColor,
					0.68f, top.Width - 96 - 100 );
			}

			if( MusicDrawing.BareIcon( sb, "videomax:restore", new Rectangle( top.Right - 66, top.Y + 13, 22, 22 ),
				MusicDrawing.Tex( "Images/UI/TexturePackButtons" ), new Rectangle( 32, 0, 32, 32 ),
				"Exit full screen (double click)", Color.White ) )
				SetMode( WindowMode.Normal );
			if( MusicDrawing.BareIcon( sb, "videomax:close", new Rectangle( top.Right - 34, top.Y + 14, 19, 20 ),
				MusicDrawing.Tex( "Images/MapDeath" ), null, "Close the video", Color.White ) )
			{
				VideoPlayer.Close();
				Hide();
				return;
			}

			// The dark box reaches 8 px beyond the controls at the sides and 4 px above and below.
			MusicDrawing.Box( sb, new Rectangle( controls.X - 8, controls.Y - 4, controls.Width + 16, controls.Height + 8 ),
				MusicPlayerWindow.BackColor * 0.85f );
			DrawControls( sb, controls, true );
		}

		// ---------------------------------------------------------------
		// Browse
		// ---------------------------------------------------------------

		private static string _searchText = "";
		/// <summary>
		/// The query of the last search, used for the "Searching" and "Nothing found" messages.
		/// </summary>
		private static string _searchedFor = "";
		/// <summary>
		/// Replaced as a whole by the search task and never changed in place, so drawing reads
		/// either the old list or the new one.
		/// </summary>
		private static List<VideoInfo> _results = new();
		private static bool _searching;
		private static volatile int _searchId;

		/// <summary>
		/// One line of a browse list, built from a search result, a history entry, a download job
		/// or a saved file. A null action hides its button.
		/// </summary>
		private sealed class Row
		{
			public string Key;
			public string Title;
			public string Sub;
			public string Thumbnail;
			/// <summary>
			/// Download progress from 0 to 1; a negative value means no progress bar is drawn.
			/// </summary>
			public float Progress = -1;
			/// <summary>
			/// The fraction already watched, drawn as a red bar under the thumbnail when above 0.
			/// </summary>
			public float Watched;
			public double Duration;
			public Action Play, Download, Remove;
			public string RemoveTip;
		}

		private static void DrawBrowse( SpriteBatch sb, Rectangle area )
		{
			// The browse page has a search field and button, three tabs with an optional folder
			// button, and a scrolling list below.
			MusicDrawing.Box( sb, area, MusicPlayerWindow.PanelDarkColor * 0.95f );

			// -------- search ----------------------
			Rectangle field = new( area.X + 8, area.Y + 8, area.Width - 16 - 96, 30 );
			_searchText = MusicDrawing.Field( sb, "videosearch", field, _searchText,
				"Search YouTube or paste a link...", 200 );

			// Enter counts only while the search field has focus.
			bool pressed = MusicPlayerWindow.FocusedField == "videosearch" && Main.inputTextEnter;
			Rectangle go = new( field.Right + 6, field.Y, 90, 30 );
			// The non-short-circuit | always draws the button, even when Enter already triggered
			// the search. Both paths still need non-blank text.
			if( ( MusicDrawing.TextButton( sb, "video:search", go, _searching ? "..." : "Search",
					new Color( 150, 45, 60 ), "Search (or press Enter)", !_searching && _searchText.Trim().Length > 0 )
				| pressed ) && _searchText.Trim().Length > 0 )
			{
				MusicPlayerWindow.FocusedField = null;
				Search( _searchText );
			}

			// -------- tabs ------------------------
			int tabY = field.Bottom + 6;
			int tabX = area.X + 8;
			// The Results tab shows its count once there are results.
			tabX = Tab( sb, BrowseTab.Results, "Results" + ( _results.Count > 0 ? " (" + _results.Count + ")" : "" ), tabX, tabY );
			tabX = Tab( sb, BrowseTab.Recent, "Continue watching", tabX, tabY );
			tabX = Tab( sb, BrowseTab.Saved, "Saved", tabX, tabY );

			if( _tab == BrowseTab.Saved )
			{
				// The folder button shows only on the Saved tab and creates Videos first if
				// needed, so that opening it never fails on a missing folder.
				Rectangle folder = new( area.Right - 8 - 110, tabY, 110, 26 );
				if( MusicDrawing.TextButton( sb, "video:folder", folder, "Open folder",
					MusicPlayerWindow.PanelColor, "Opens Videos (your saved videos)" ) )
				{
					Directory.CreateDirectory( VideoPlayer.VideosFolder );
					Utils.OpenFolder( VideoPlayer.VideosFolder );
				}
			}

			// -------- the list --------------------
			Rectangle list = new( area.X + 4, tabY + 32, area.Width - 8, area.Bottom - tabY - 36 );

			switch( _tab )
			{
				case BrowseTab.Results: DrawResults( sb, list ); break;
				case BrowseTab.Recent: DrawRecent( sb, list ); break;
				default: DrawSaved( sb, list ); break;
			}
		}

		/// <summary>
		/// Draws one tab sized to its label and returns the X for the next tab. Switching tabs
		/// resets the shared list scroll to the top.
		/// </summary>
		private static int Tab( SpriteBatch sb, BrowseTab tab, string label, int x, int y )
		{
			int width = (int)MusicDrawing.Measure( label, 0.78f ) + 24;
			if( MusicDrawing.TextButton( sb, "video:tab" + (int)tab, new Rectangle( x, y, width, 26 ), label,
				_tab == tab ? MusicPlayerWindow.SelectedColor : MusicPlayerWindow.PanelColor ) )
			{
				_tab = tab;
				MusicPlayerWindow.ScrollOffsets["video:list"] = 0;
			}
			return x + width + 6;
		}

		private static void DrawResults( SpriteBatch sb, Rectangle list )
		{
			// While a search runs, the old results are hidden behind the spinner.
			if( _searching )
			{
				Spinner( sb, new Vector2( list.Center.X, list.Center.Y - 10 ), 0.9f );
				CenteredText( sb, "Searching \"" + _searchedFor + "\"...", list, list.Center.Y + 24,
					MusicPlayerWindow.MutedColor, 0.8f );
				return;
			}

			// With no results this shows either "Nothing found" for the last query, or a first-use
			// hint when nothing has been searched yet.
			if( _results.Count == 0 )
			{
				CenteredText( sb, _searchedFor.Length > 0
					? "Nothing found for \"" + _searchedFor + "\"."
					: "Search YouTube above, or paste any video link.",
					list, list.Center.Y - 22, Color.White, 0.85f );
				CenteredText( sb, "From the chat: .video <name or link>", list, list.Center.Y + 4,
					MusicPlayerWindow.MutedColor, 0.75f );
				return;
			}

			// Rows are rebuilt from the results on every frame. A result with no channel shows
			// "YouTube" as its second line.
			List<Row> rows = _results.Select( info => new Row
			{
				Key = info.Id,
				Title = info.Title,
				Sub = string.IsNullOrEmpty( info.Channel ) ? "YouTube" : info.Channel,
				Thumbnail = info.Thumbnail,
				Duration = info.Duration,
				Play = () => VideoPlayer.Play( info ),
				Download = () => VideoDownloads.Start( info, VideoPlayer.Quality ),
			} ).ToList();

			DrawRows( sb, list, rows, "" );
		}

		private static void DrawRecent( SpriteBatch sb, Rectangle list )
		{
			// History rows resume at the stored position and show where the video stopped, or
			// "watched" when the position is 0.
			List<Row> rows = VideoHistory.Recent().Select( entry => new Row
			{
				Key = entry.Id,
				Title = entry.Title,
				Sub = ( string.IsNullOrEmpty( entry.Channel ) ? "" : entry.Channel + "  •  " )
					+ ( entry.Position > 0 ? "stopped at " + MusicPlayer.FormatTime( TimeSpan.FromSeconds( entry.Position ) ) : "watched" ),
				Thumbnail = entry.Thumbnail,
				Duration = entry.Duration,
				Watched = entry.Watched,
				Play = () => VideoPlayer.Play( entry.ToInfo(), TimeSpan.FromSeconds( entry.Position ) ),
				// A saved file is the same video; downloading it again is pointless.
				Download = entry.LocalPath == null ? () => VideoDownloads.Start( entry.ToInfo(), VideoPlayer.Quality ) : null,
				Remove = () => VideoHistory.Forget( entry.Id ),
				RemoveTip = "Remove from the list",
			} ).ToList();

			DrawRows( sb, list, rows, "Videos you watch show up here, and continue where you stopped." );
		}

		private static void DrawSaved( SpriteBatch sb, Rectangle list )
		{
			List<Row> rows = new();

			// Finished jobs are skipped here; unfinished ones, whether running, failed or
			// cancelled, are listed before the saved files.
			foreach( VideoDownloads.Job job in VideoDownloads.Jobs() )
			{
				if( job.Done )
					continue;

				VideoDownloads.Job running = job;
				// A job has no stable key of its own, so its hash code makes the button ids
				// unique.
				rows.Add( new Row
				{
					Key = "job" + job.GetHashCode(),
					Title = job.Title ?? "Video",
					Sub = job.Status,
					Progress = job.Failed ? -1 : job.Progress,
					// A failed or cancelled download only leaves the list; a running one is cancelled.
					Remove = () => { if( running.Failed || running.Cancelled ) VideoDownloads.Forget( running ); else VideoDownloads.Cancel( running ); },
					RemoveTip = job.Failed || job.Cancelled ? "Remove from the list" : "Cancel the download",
					Thumbnail = job.Id != null && job.Id.Length == 11
						? VideoSource.ThumbnailSite + "/vi/" + job.Id + "/mqdefault.jpg"
						: null,
				} );
			}

			foreach( FileInfo file in VideoDownloads.Saved() )
			{
				string path = file.FullName;
				string id = IdInName( file.Name );
				// A file row shows the size in MB and the date. For example, 5,242,880 bytes /
				// 1,048,576 gives "5.0 MB".
				rows.Add( new Row
				{
					Key = path,
					Title = Path.GetFileNameWithoutExtension( file.Name ),
					Sub = ( file.Length / 1048576.0 ).ToString( "0.0" ) + " MB  •  " + file.LastWriteTime.ToString( "d" ),
					Thumbnail = id != null ? VideoSource.ThumbnailSite + "/vi/" + id + "/mqdefault.jpg" : null,
					Play = () => VideoPlayer.Play( VideoSource.FromFile( path ) ),
				} );
			}

			DrawRows( sb, list, rows, "Videos you download (the chest button) are saved here, in Videos." );
		}

		/// <summary>
		/// Returns the 11 characters inside the last bracket pair when the closing bracket is
		/// exactly 12 places after the opening one. For example, "Clip [abcdefghijk].mp4" gives
		/// "abcdefghijk". Any other layout returns null.
		/// </summary>
		private static string IdInName( string name )
		{
			int open = name.LastIndexOf( '[' ), close = name.LastIndexOf( ']' );
			return open >= 0 && close == open + 12 ? name.Substring( open + 1, 11 ) : null;
		}

		/// <summary>
		/// Draws the rows in a scrolled, clipped list. Each row is 68 px with a 4 px gap, and the
		/// scroll height given at the end is the row count times 72.
		/// </summary>
		private static void DrawRows( SpriteBatch sb, Rectangle list, List<Row> rows, string empty )
		{
			if( rows.Count == 0 )
			{
				CenteredText( sb, empty, list, list.Center.Y - 10, MusicPlayerWindow.MutedColor, 0.8f );
				return;
			}

			float offset = MusicDrawing.BeginScroll( "video:list", list );
			MusicPlayerWindow.BeginClip( sb, list );

			int y = list.Y - (int)offset;
			foreach( Row row in rows )
			{
				const int height = 68;
				Rectangle entry = new( list.X + 2, y, list.Width - 14, height );
				// y moves on before the visibility test, so rows outside the clip are skipped
				// without shifting the rows after them.
				y += height + 4;
				if( !MusicPlayerWindow.Visible( entry ) )
					continue;

				bool hover = MusicPlayerWindow.MouseIn( entry );
				MusicDrawing.Fill( sb, entry, ( hover ? MusicPlayerWindow.RowHoverColor : MusicPlayerWindow.PanelColor ) * 0.6f );

				Rectangle thumb = new( entry.X + 4, entry.Y + 3, 110, height - 6 );
				MusicDrawing.Fill( sb, thumb, Color.Black );
				Texture2D picture = VideoThumbnails.Get( row.Thumbnail );
				if( picture != null )
					DrawSmooth( sb, picture, thumb, Color.White );
				else
					MusicDrawing.Icon( sb, MusicDrawing.Tex( "Images/UI/Camera_0" ), null,
						new Rectangle( thumb.Center.X - 12, thumb.Center.Y - 12, 24, 24 ), Color.White * 0.5f, 2 );

				// A length badge sits in the thumbnail's bottom right corner whenever the duration
				// is known.
				if( row.Duration > 0 )
				{
					string length = MusicPlayer.FormatTime( TimeSpan.FromSeconds( row.Duration ) );
					float width = MusicDrawing.Measure( length, 0.6f );
					Rectangle badge = new( thumb.Right - (int)width - 8, thumb.Bottom - 17, (int)width + 6, 15 );
					MusicDrawing.Fill( sb, badge, Color.Black * 0.75f );
					MusicDrawing.Text( sb, length, badge.X + 3, badge.Y + 1, Color.White, 0.6f );
				}
				if( row.Watched > 0 )
				{
					MusicDrawing.Fill( sb, new Rectangle( thumb.X, thumb.Bottom - 3, thumb.Width, 3 ),
						Color.Gray * 0.6f );
					MusicDrawing.Fill( sb, new Rectangle( thumb.X, thumb.Bottom - 3, (int)( thumb.Width * row.Watched ), 3 ), _red );
				}

				// Title text leaves room on the right for the buttons the row has: 32 px for
				// download and 26 px for remove.
				int action = ( row.Download != null ? 32 : 0 ) + ( row.Remove != null ? 26 : 0 );
				float textX = thumb.Right + 10;
				float textWidth = entry.Right - textX - action - 10;

				MusicDrawing.Text( sb, row.Title, textX, entry.Y + 12,
					hover ? Color.White : new Color( 235, 238, 248 ), 0.8f, textWidth );
				MusicDrawing.Text( sb, row.Sub, textX, entry.Y + 36,
					MusicPlayerWindow.MutedColor, 0.68f, textWidth );

				if( row.Progress >= 0 )
					MusicDrawing.ProgressBar( sb, new Rectangle( (int)textX, entry.Bottom - 12,
						(int)Math.Min( textWidth, 260 ), 5 ), row.Progress,
						MusicPlayerWindow.AccentColor, false );

				// Buttons are placed from the right edge inwards, remove first and download to its
				// left.
				int x = entry.Right - 6;
				if( row.Remove != null )
				{
					x -= 20;
					Rectangle button = new( x, entry.Center.Y - 9, 18, 18 );
					if( MusicDrawing.BareIcon( sb, "videorow:remove:" + row.Key, button,
						MusicDrawing.Tex( "Images/UI/SearchCancel" ), null, row.RemoveTip, Color.White ) )
						row.Remove();
					x -= 6;
				}
				if( row.Download != null )
				{
					x -= 28;
					// Looks up the job under the row's key. The download button can be clicked
					// only when there is no job yet or the last one failed.
					VideoDownloads.Job job = VideoDownloads.Find( row.Key );
					string tip = job == null ? "Download" : job.Done ? "Saved"
						: job.Failed ? "Failed (click to try again)" : job.Status + " " + (int)( job.Progress * 100 ) + "%";
					if( MusicDrawing.IconButton( sb, "videorow:download:" + row.Key, new Rectangle( x, entry.Center.Y - 14, 28, 28 ),
						ItemTexture( ItemID.Chest ), null, tip, active: job != null && ( !job.Done || job.Failed ),
						enabled: job == null || job.Failed,
						tint: job != null && job.Done ? new Color( 140, 255, 150 )
							: job != null && job.Failed ? _red : Color.White ) )
						row.Download();
				}

				// The row plays on click only when none of its buttons is hovered. Playing
				// consumes the click, drops the search field focus and switches to the player
				// page.
				if( hover && MusicPlayerWindow.HoveredControl == null && row.Play != null )
				{
					MusicDrawing.Hover( "videorow:" + row.Key, "Play" );
					if( MusicPlayerWindow.Clicked )
					{
						MusicPlayerWindow.Clicked = false;
						MusicPlayerWindow.FocusedField = null;
						row.Play();
						_page = Page.Player;
					}
				}
			}

			MusicPlayerWindow.EndClip( sb );
			MusicDrawing.EndScroll( sb, "video:list", list, rows.Count * ( 68 + 4 ) );
		}

		/// <summary>
		/// LoadItem makes sure the item texture is loaded before its asset value is read.
		/// </summary>
		private static Texture2D ItemTexture( int type )
		{
			Main.instance.LoadItem( type );
			return TextureAssets.Item[type].Value;
		}
	}
}
