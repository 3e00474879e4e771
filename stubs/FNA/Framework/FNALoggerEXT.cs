// Stand-in for FNA's log hooks: the handlers the game may set; the stand-in writes no log of its own.
using System;

namespace Microsoft.Xna.Framework
{
	public static class FNALoggerEXT
	{
		public static Action<string> LogInfo;
		public static Action<string> LogWarn;
		public static Action<string> LogError;
	}
}
