/*
 * Builds the controls of the music panel from their labels. Create maps each label to a button,
 * toggle or slider. Its text callbacks read the player's current state, and its click callbacks
 * change that state, often by sending a chat command through MusicCommands.TryHandleChat so the
 * menu and the chat share one path. Each label in Entries has a case in Create, and Tooltip
 * returns the help text for a label. Unknown labels get an empty UIElement and a null tooltip.
 * Changed settings are written with ClientSettings.Save or MusicPlayer.Save.
 */
using System;
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Music;
using IxbeLia.Video;
using Microsoft.Xna.Framework;
using Terraria.Audio;
using Terraria.ID;
using Terraria.Initializers;
using Terraria.UI;

namespace IxbeLia.Menu
{
	/// <summary>The Music panel: player options, player window, volumes and library tools.</summary>
	public static class MusicMenu
	{
		/// <summary>
		/// The label lambdas read live state instead of values captured here, so a control's text
		/// follows changes made elsewhere, such as from chat commands.
		/// </summary>
		internal static UIElement Create(string cheat, Color color)
		{
			switch (cheat)
			{
				case "Open Music Player":
					// The same button opens or closes the window, and its text flips with
					// WindowOpen.
					return MenuControls.MakeButton(cheat, color,
						() => MusicPlayerWindow.WindowOpen ? "Close Music Player" : "Open Music Player",
						() => MusicPlayerWindow.ToggleWindow());

				case "Open Video Player":
					return MenuControls.MakeButton(cheat, color,
						() => VideoWindow.Visible ? "Close Video Player" : "Open Video Player",
						() => VideoWindow.Toggle());

				case "Quiet Game While Playing":
					return MenuControls.MakeToggle(cheat, color,
						() => MediaFocus.QuietGame,
						a =>
						{
							// The field is flipped and saved before the sound is chosen, so
							// MenuOpen plays when the option turns on and MenuClose when it turns
							// off.
							MediaFocus.QuietGame = !MediaFocus.QuietGame;
							ClientSettings.Save();
							SoundEngine.PlaySound(MediaFocus.QuietGame ? SoundID.MenuOpen : SoundID.MenuClose);
						});

				case "Mini Player":
					return MenuControls.MakeToggle(cheat, color,
						() => MusicPlayerWindow.MiniVisible,
						a =>
						{
							MusicPlayerWindow.ToggleMini();
							SoundEngine.PlaySound(MusicPlayerWindow.MiniVisible ? SoundID.MenuOpen : SoundID.MenuClose);
						});

				case "Music Note Button":
					return MenuControls.MakeToggle(cheat, color,
						() => HudButtons.MusicNote,
						a =>
						{
							// Passes the negation of the current state for the "note" key, so each
							// click flips the button's visibility.
							HudButtons.SetEnabled("note", !HudButtons.MusicNote);
							SoundEngine.PlaySound(HudButtons.MusicNote ? SoundID.MenuOpen : SoundID.MenuClose);
						});

				case "Music Chat Messages":
					return MenuControls.MakeButton(cheat, color,
						() => "Music Chat Messages: " + MusicPlayer.ChatMessages,
						() => CycleChatMessages(1), () => CycleChatMessages(-1));

				case "Music Module":
					return MenuControls.MakeToggle(cheat, color, () => MusicPlayer.Enabled, a =>
					{
						MusicPlayer.SetEnabled(!MusicPlayer.Enabled);
						SoundEngine.PlaySound(MusicPlayer.Enabled ? SoundID.MenuOpen : SoundID.MenuClose);
					});

				case "Play In Background":
					return MenuControls.MakeToggle(cheat, color,
						() => MusicPlayer.PlayInBackground,
						a =>
						{
							MusicPlayer.SetPlayInBackground(!MusicPlayer.PlayInBackground);
							SoundEngine.PlaySound(MusicPlayer.PlayInBackground ? SoundID.MenuOpen : SoundID.MenuClose);
						});

				case "Autoplay":
					return MenuControls.MakeToggle(cheat, color, () => MusicPlayer.AutoplayEnabled, a =>
					{
						// Autoplay is flipped by the ".autoplay" command rather than by setting
						// the field here, and the sound reads AutoplayEnabled only after the
						// command has run.
						MusicCommands.TryHandleChat(".autoplay");
						SoundEngine.PlaySound(MusicPlayer.AutoplayEnabled ? SoundID.MenuOpen : SoundID.MenuClose);
					});

				case "Now Playing":
					return MenuControls.MakeButton(cheat, color, () => MusicPlayer.NowPlayingText,
						() =>
						{
							SoundEngine.PlaySound(SoundID.MenuTick);
							MusicCommands.TryHandleChat(".queue");
						});

				case "Pause / Resume":
					return MenuControls.MakeButton(cheat, color,
						() => MusicPlayer.IsPaused ? "Resume" : "Pause",
						() =>
						{
							SoundEngine.PlaySound(SoundID.MenuTick);
							MusicPlayer.TogglePause();
						});

				case "Skip":
					return MenuControls.MakeButton(cheat, color,
						() => "Skip" + (MusicPlayer.QueueCount > 0 ? " (" + MusicPlayer.QueueCount + " queued)" : ""),
						() =>
						{
							SoundEngine.PlaySound(SoundID.MenuTick);
							MusicPlayer.Skip(1);
						});

				case "Stop & Clear Queue":
					return MenuControls.MakeButton(cheat, color, () => cheat, () =>
					{
						SoundEngine.PlaySound(SoundID.MenuClose);
						MusicCommands.TryHandleChat(".stop");
					});

				case "Loop":
					return MenuControls.MakeButton(cheat, color, () => "Loop: " + MusicPlayer.Loop,
						() =>
						{
							SoundEngine.PlaySound(SoundID.MenuTick);
							MusicCommands.TryHandleChat(".loop");
						});

				case "Music Volume":
				{
					// volumeFloat is read once when the slider is built and then shared by the
					// setter and the input handler, so both move the same value.
					float volumeFloat = MusicPlayer.Volume;
					var setVolume = new Action<float>(f =>
					{
						volumeFloat = f;
						MusicPlayer.SetVolume(f);
					});
					var slider = new MenuSlider(
						() => "Music Volume: " + (int)Math.Round(MusicPlayer.Volume * 100f) + "%",
						() => MusicPlayer.Volume,
						setVolume,
						() => { volumeFloat = UILinksInitializer.HandleSliderHorizontalInput(volumeFloat, 0f, 1f, 1f, 0.35f); MusicPlayer.SetVolume(volumeFloat); },
						ControlButton.Panel, color);
					// Unlike the buttons built by MenuControls, the slider is wired by hand, so
					// its hover sound and tooltip are attached here.
					slider.OnMouseOver += (a, element) => SoundEngine.PlaySound(SoundID.MenuTick);
					slider.OnUpdate += element => MenuControls.ShowTooltip(element, cheat);
					return slider;
				}

				case "Mute Terraria Music":
					return MenuControls.MakeToggle(cheat, color, () => MusicPlayer.MuteGameMusic, a =>
					{
						MusicPlayer.MuteGameMusic = !MusicPlayer.MuteGameMusic;
						MusicPlayer.Save();
						SoundEngine.PlaySound(MusicPlayer.MuteGameMusic ? SoundID.MenuOpen : SoundID.MenuClose);
					});

				case "Open Music Folder":
					return MenuControls.MakeButton(cheat, color, () => cheat, () =>
					{
						SoundEngine.PlaySound(SoundID.MenuTick);
						YtDlp.OpenFolder();
					});

				case "Load Cookies":
					return MenuControls.MakeButton(cheat, color,
						() => string.IsNullOrEmpty(MusicPlayer.CookiesFile) && string.IsNullOrEmpty(MusicPlayer.CookiesFromBrowser)
							? cheat : cheat + " (loaded)",
						() =>
						{
							SoundEngine.PlaySound(SoundID.MenuTick);
							MusicCommands.TryHandleChat(".loadcookies");
						},
						() =>
						{
							SoundEngine.PlaySound(SoundID.MenuClose);
							// The second action sends ".loadcookies off" to clear the cookies,
							// which the tooltip describes as right click.
							MusicCommands.TryHandleChat(".loadcookies off");
						});

				case "Update yt-dlp":
					return MenuControls.MakeButton(cheat, color, () => cheat, () =>
					{
						SoundEngine.PlaySound(SoundID.MenuTick);
						MusicCommands.TryHandleChat(".ytdlp");
					});

				case "Disable All":
					return MenuControls.MakeButton(cheat, color, () => cheat, () =>
					{
						SoundEngine.PlaySound(SoundID.MenuClose);
						// The sound plays before DisableAll, so it is heard even as the music
						// stops.
						DisableAll();
					});
			}

			// Labels with no case get an empty element, so an unknown name adds a blank slot
			// instead of throwing.
			return new UIElement();
		}

		private static void CycleChatMessages(int step)
		{
			// The arithmetic expects the enum values to run from 0 to count-1.
			int count = Enum.GetValues(typeof(MusicPlayer.ChatMessageMode)).Length;
			// Adding count before the modulo keeps a backward step non-negative: with three
			// values, going back from 0 gives (0 - 1 + 3) % 3 = 2, the last mode.
			MusicPlayer.ChatMessages = (MusicPlayer.ChatMessageMode)(((int)MusicPlayer.ChatMessages + step + count) % count);
			ClientSettings.Save();
			SoundEngine.PlaySound(SoundID.MenuTick);
		}

		/// <summary>The Main button off: stops the player and turns autoplay off.</summary>
		internal static void DisableAll()
		{
			// When the module is on it is switched off through SetEnabled; when it is already off,
			// playback is stopped with Stop(true) instead.
			if (MusicPlayer.Enabled)
				MusicPlayer.SetEnabled(false);
			else
				MusicPlayer.Stop(true);
			// In both branches autoplay is cleared and the settings are saved.
			MusicPlayer.AutoplayEnabled = false;
			MusicPlayer.Save();
		}

		/// <summary>
		/// Returns null for labels without help text, including "Disable All".
		/// </summary>
		internal static string Tooltip(string name)
		{
			switch (name)
			{
				case "Music Module": return "Plays music with .play <song or link> and fades out Terraria's music.\n" +
					"The first time it downloads yt-dlp. Settings: Terraria/IxbeLia/Music/CylaVel.json";
				case "Play In Background": return "Songs keep playing while the game is minimized or behind other windows (.background).";
				case "Autoplay": return "When the queue ends, keeps playing songs related to the last one (.autoplay).";
				case "Now Playing": return "Click to show the queue (.queue).";
				case "Pause / Resume": return "Pause or resume the current song (.pause).";
				case "Skip": return "Skip to the next song (.skip [count]).";
				case "Stop & Clear Queue": return "Stop the music and empty the queue (.stop).";
				case "Loop": return "Off, repeat the current song, or repeat the whole queue (.loop).";
				case "Music Volume": return "Volume of the Music module, separate from Terraria's volume (.volume 0-100).";
				case "Mute Terraria Music": return "Fade out Terraria's music while a song or a video is playing.";
				case "Quiet Game While Playing": return "The game's sounds and ambience fade out while a song or a video plays, so you only hear it.";
				case "Open Video Player": return "Watch YouTube (or any video link) in a window, a mini player or full screen (.video <name or link>).\n" +
					"Volume, speed, quality, loop, and a button to save the video as an .mp4.";
				case "Open Music Player": return "The music window: now playing, queue, your library, favorites, playlists and music search (.musicui).";
				case "Music Note Button": return "The small note that opens the music window, on the main menu and in game (top right).\n" +
					"Hold it and drag to put it anywhere; each place remembers its spot (.hud reset puts it back).";
				case "Music Chat Messages": return "Which [Music] messages go to the chat (.music chat):\n" +
					"Commands: answers to the music commands you type, and errors (buttons stay quiet).\n" +
					"All: also what the buttons do. Off: none. Right click: previous.";
				case "Mini Player": return "A small floating player while a song plays: drag it anywhere, collapse it or close it (.miniplayer).";
				case "Open Music Folder": return "Opens Terraria/IxbeLia/Music (downloaded songs, config, yt-dlp).";
				case "Load Cookies": return "Load a cookies.txt (Netscape format) for yt-dlp, for videos that need a login.\n" +
					"Or .loadcookies firefox / chrome / edge.  Right click: remove the cookies.";
				case "Update yt-dlp": return "Updates yt-dlp to the latest version (.ytdlp). Use .ytdlp deno if YouTube asks for a JavaScript runtime.";
				default: return null;
			}
		}

		/// <summary>
		/// Each label here has a matching case in Create; a label added here without one shows up
		/// as an empty element.
		/// </summary>
		internal static readonly List<string> Entries = new List<string>
		{
			"Open Music Player", "Open Video Player", "Mini Player", "Music Note Button", "Music Chat Messages", "Music Module",
			"Autoplay", "Play In Background", "Now Playing", "Pause / Resume", "Skip", "Stop & Clear Queue",
			"Loop", "Music Volume", "Mute Terraria Music", "Quiet Game While Playing", "Open Music Folder", "Load Cookies",
			"Update yt-dlp", "Disable All"
		};
	}
}
