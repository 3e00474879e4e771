// Stand-in for the game's CrashWatcher: a network error is written to standard error.
using System;

namespace Terraria
{
	public static class CrashWatcher
	{
		public static void ReportNetworkException(Exception exception) => Console.Error.WriteLine("Network error: " + exception);
	}
}
