/*
 * Builds a lag score from the gaps between update calls and combines it with Main.frameRate in
 * several thresholds. When the frame rate is low, it clears projectiles, dust, gore and sounds.
 * MeasureUpdateInterval must run once per update, and its first call only starts the stopwatch.
 */
using System;
using System.Diagnostics;
using IxbeLia.Networking;
using IxbeLia.Rendering;
using Terraria;
using Terraria.Audio;
namespace IxbeLia.Core;
public static class Performance
{
	public static bool ShownLowFpsBlockedProjMsg = false;

	public static int UpdatesAtHighMsThreshold = 0;

	private static readonly Stopwatch _updateIntervalWatch = new Stopwatch();

	public static bool LowFpsGuard
	{
		get
		{
			// Always false while packet protections are bypassed.
			if (!PacketPacing.BypassPacketProtections)
			{
				return IsLowFPS;
			}
			return false;
		}
	}

	public static bool IsLowFPS
	{
		get
		{
			if (Main.frameRate >= 15)
			{
				return UpdatesAtHighMsThreshold > 20;
			}
			return true;
		}
	}

	public static bool IsLowFPS_Alt
	{
		get
		{
			if (Main.frameRate >= 15)
			{
				// An unfocused window tolerates a score of up to 60 instead of 20.
				if (UpdatesAtHighMsThreshold <= (Main.hasFocus ? 20 : 60))
				{
					return false;
				}
				return true;
			}
			return true;
		}
	}

	public static bool IsVeryLowFPS
	{
		get
		{
			if (Main.frameRate >= 10)
			{
				return UpdatesAtHighMsThreshold > 60;
			}
			return true;
		}
	}

	internal static void MeasureUpdateInterval()
	{
		if (!_updateIntervalWatch.IsRunning)
		{
			_updateIntervalWatch.Start();
			return;
		}
		float elapsed = (float)_updateIntervalWatch.Elapsed.TotalMilliseconds;
		_updateIntervalWatch.Restart();
		if (elapsed > 20f)
		{
			// A gap over 20 ms adds elapsed/4 - 4, capped at 200; for example, 40 ms adds 6 and
			// 1000 ms adds 200. Gaps of 20 ms or less lower the score by 2, never below 0.
			UpdatesAtHighMsThreshold += (int)Math.Min(elapsed / 4f - 4f, 200f);
			return;
		}
		UpdatesAtHighMsThreshold -= 2;
		if (UpdatesAtHighMsThreshold < 0)
		{
			UpdatesAtHighMsThreshold = 0;
		}
	}

	internal static void LowFpsMeasures()
	{
		// Runs only when the anti-lag option is on, the alternate threshold is met and the game is
		// not running as a server.
		if (!AntiLag.AntiLagFps || !IsLowFPS_Alt || Main.netMode == 2)
		{
			return;
		}
		// The timers and the notice are set once, until ShownLowFpsBlockedProjMsg is cleared
		// again.
		if (!ShownLowFpsBlockedProjMsg)
		{
			AntiLag.GlobalBlockedProjTime = (Main.hasFocus ? 150 : 300);
			AntiLag.DisableProjLightTime = (Main.hasFocus ? 150 : 300);
			if (Main.hasFocus)
			{
				ClientChat.Notice("[Anti Lag] Low frame rate. Removed all projectiles, dust, and gores. Projectile light has been temporarily disabled & no new projectiles can be recieved from network players for 5 seconds.");
			}
			ShownLowFpsBlockedProjMsg = true;
		}
		if (AntiLag.NoSoundsTime == 0)
		{
			SoundEngine.SoundPlayer?.StopAll();
			AntiLag.NoSoundsTime = 30;
		}
		for (int i = 0; i < 1000; i++)
		{
			Projectile projectile = Main.projectile[i];
			if (projectile.active)
			{
				if (projectile.owner == Main.myPlayer && Main.netMode == 1)
				{
					// On a multiplayer client, the local player's own projectiles are sent as
					// message 29 with their key before they are deactivated.
					NetMessage.SendData(29, -1, -1, null, projectile.key);
				}
				projectile.active = false;
			}
		}
		for (int j = 0; j < Main.dust.Length; j++)
		{
			Main.dust[j].active = false;
		}
		for (int k = 0; k < Main.gore.Length; k++)
		{
			Main.gore[k].active = false;
		}
		// Cutting the score to a third, for example from 90 to 30, keeps these measures from
		// firing again on the very next update.
		UpdatesAtHighMsThreshold /= 3;
	}
}
