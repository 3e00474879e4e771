/*
 * Maximizes the game window once, on the third Update call that finds Pending set and
 * Main.instance present, skipping borderless or fullscreen mode and logging failures.
 */
using System;
using IxbeLia.Fna;
using Terraria;

namespace IxbeLia.Core;

public static class WindowMaximize
{
	public static bool Pending;

	private static int _frames;

	public static void Update()
	{
		if (!Pending || Main.instance == null)
		{
			return;
		}
		if (++_frames < 3)
		{
			return;
		}
		Pending = false;
		if (Main.screenBorderless || Main.graphics.IsFullScreen)
		{
			return;
		}
		try
		{
			FnaBridge.Maximize(Main.instance.Window.Handle);
		}
		catch (Exception e)
		{
			ClientLog.LogException(e);
		}
	}
}
