// Stand-in for the game's TimeLogger: no timings are kept; an exception thrown while drawing an
// interface layer is written to standard error.
using System;

namespace Terraria
{
	public static partial class TimeLogger
	{
		public static void DrawException(Exception e) => Console.Error.WriteLine(e);
	}
}
