using System;
using System.Runtime.InteropServices;
using IxbeLia.Core;

namespace Terraria
{
	public static class WindowsLaunch
	{
		/// <summary>
		/// Signature of the callback Windows invokes for console control events; the handler
		/// returns whether it handled the event.
		/// </summary>
		public delegate bool HandlerRoutine(CtrlTypes ctrlType);

		/// <summary>
		/// Values match the Windows console control event codes; 3 and 4 are not listed, so they
		/// reach the switch below as unnamed values.
		/// </summary>
		public enum CtrlTypes
		{
			CTRL_C_EVENT = 0,
			CTRL_BREAK_EVENT = 1,
			CTRL_CLOSE_EVENT = 2,
			CTRL_LOGOFF_EVENT = 5,
			CTRL_SHUTDOWN_EVENT = 6
		}

		private static HandlerRoutine _handleRoutine;

		private const uint LOAD_WITH_ALTERED_SEARCH_PATH = 8u;

		[DllImport("Kernel32")]
		public static extern bool SetConsoleCtrlHandler(HandlerRoutine handler, bool add);

		/// <summary>
		/// Every listed event sets shutDown, so each one shuts down the social API; any other value
		/// skips that. Returning true marks the event handled, so later handlers in the chain are
		/// not called.
		/// </summary>
		private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
		{
			bool shutDown = false;
			switch (ctrlType)
			{
			case CtrlTypes.CTRL_C_EVENT:
				shutDown = true;
				break;
			case CtrlTypes.CTRL_BREAK_EVENT:
				shutDown = true;
				break;
			case CtrlTypes.CTRL_CLOSE_EVENT:
				shutDown = true;
				break;
			case CtrlTypes.CTRL_LOGOFF_EVENT:
			case CtrlTypes.CTRL_SHUTDOWN_EVENT:
				shutDown = true;
				break;
			}
			if (shutDown)
			{
				Terraria.Social.SocialAPI.Shutdown();
			}
			return true;
		}

		[STAThread]
		private static void Main(string[] args)
		{
			// Must run before the resolver is registered, since the resolver reads Engine.IsXna
			// each time it fires.
			Engine.Decide(args);
			// Cache keyed by simple name, ignoring case; it is locked below because
			// AssemblyResolve can fire on several threads at once.
			System.Collections.Generic.Dictionary<string, System.Reflection.Assembly> loadedAssemblies = new System.Collections.Generic.Dictionary<string, System.Reflection.Assembly>(System.StringComparer.OrdinalIgnoreCase);
			System.AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, System.ResolveEventArgs sargs)
			{
				System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName(sargs.Name);
				string name = assemblyName.Name;
				if (string.Equals(name, "Terraria", System.StringComparison.OrdinalIgnoreCase))
				{
					return typeof(Program).Assembly;
				}
				// In XNA mode, a framework request without a public key token is reloaded under a
				// fixed strong name, and a signed request returns null so normal binding decides.
				// Satellite ".resources" requests are excluded here and below.
				if (Engine.IsXna && name.StartsWith("Microsoft.Xna.Framework", System.StringComparison.OrdinalIgnoreCase) && !name.EndsWith(".resources", System.StringComparison.OrdinalIgnoreCase))
				{
					byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
					if (publicKeyToken == null || publicKeyToken.Length == 0)
					{
						return System.Reflection.Assembly.Load(name + ", Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553");
					}
					return null;
				}
				// Otherwise every framework assembly is served by FNA, e.g.
				// "Microsoft.Xna.Framework.Graphics" resolves as "FNA".
				if (name.StartsWith("Microsoft.Xna.Framework", System.StringComparison.OrdinalIgnoreCase) && !name.EndsWith(".resources", System.StringComparison.OrdinalIgnoreCase))
				{
					name = "FNA";
					assemblyName = new System.Reflection.AssemblyName("FNA");
				}
				lock (loadedAssemblies)
				{
					if (loadedAssemblies.TryGetValue(name, out var cached))
					{
						// A cached copy older than the requested version is not handed out; the
						// resolve fails instead.
						if (assemblyName.Version != null && cached.GetName().Version < assemblyName.Version)
						{
							return null;
						}
						return cached;
					}
					// Example: in XNA mode a request for "ReLogic" looks for a resource ending
					// "ReLogicXna.dll", otherwise "ReLogic.dll".
					string resourceName = FindLibrary(name + ((Engine.IsXna && (string.Equals(name, "FNA", System.StringComparison.OrdinalIgnoreCase) || string.Equals(name, "ReLogic", System.StringComparison.OrdinalIgnoreCase))) ? "Xna.dll" : ".dll"));
					if (resourceName == null)
					{
						return null;
					}
					System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(Embedded.Bytes(resourceName));
					// Cached before returning so later requests for the same name get this same
					// instance instead of a second load.
					loadedAssemblies[name] = assembly;
					return assembly;
				}
			};
			if (args.Length >= 3 && args[0] == "--ixbelia-psp-host")
			{
				RunPspHost(args);
			}
			else
			{
				Start(args);
			}
		}

		private static void RunPspHost(string[] args)
		{
			IxbeLia.Psp.PspHost.Run(args);
			// _exit ends the process at once, skipping managed shutdown, so buffered console
			// output is flushed first.
			if (HostOS.IsUnix && HostOS.IsMono)
			{
				System.Console.Out.Flush();
				UnixExit(0);
			}
		}

		private static void Start(string[] args)
		{
			// A copy outside the game folder starts the one it puts there, and ends.
			if (StartupHelp.RelocateIfOutside(args))
			{
				return;
			}
			if (HostOS.IsWindows)
			{
				// Kept in a field so the collector leaves the delegate alive for the console.
				_handleRoutine = ConsoleCtrlCheck;
				SetConsoleCtrlHandler(_handleRoutine, true);
			}
			// Both must run before the window and the graphics device exist.
			string savePath = Engine.SavePath(args);
			DisplayScaling.ApplyAtStart(savePath);
			GraphicsBackend.ApplyAtStart(savePath);
			// The XNA path skips ClientPlatform.Install and does not load FAudio.
			if (Engine.IsXna)
			{
				Program.IsXna = true;
				Program.IsFna = false;
				NativeLibs.Load("SDL3", "SDL3.dll");
				NativeLibs.Load("FNA3D", "FNA3D.dll");
				LaunchGame(args, false);
				return;
			}
			ClientPlatform.Install();
			if (HostOS.IsWindows)
			{
				NativeLibs.Load("SDL3", "SDL3.dll");
				NativeLibs.Load("FNA3D", "FNA3D.dll");
				NativeLibs.Load("FAudio", "FAudio.dll");
			}
			else
			{
				// Set before the game starts, so it is in place when FNA reads it.
				System.Environment.SetEnvironmentVariable("FNA_WORKAROUND_WINDOW_RESIZABLE", "1");
				MonoTls.Setup();
			}
			// The second argument is true only on Unix.
			LaunchGame(args, HostOS.IsUnix);
			if (HostOS.IsUnix && HostOS.IsMono)
			{
				System.Console.Out.Flush();
				UnixExit(0);
			}
		}

		/// <summary>The game; a start that fails because Steam is missing is explained to the player instead of crashing.</summary>
		private static void LaunchGame(string[] args, bool monoArgs)
		{
			try
			{
				Program.LaunchGame(args, monoArgs);
			}
			catch (Exception e)
			{
				// When the exception cannot be explained, it is rethrown with its stack trace
				// kept.
				if (!StartupHelp.TryExplain(e))
				{
					throw;
				}
			}
		}

		[DllImport("libc", EntryPoint = "_exit")]
		private static extern void UnixExit(int status);

		/// <summary>
		/// Matches embedded names by suffix, skipping those starting "IxbeLia.". The first match
		/// containing this OS segment wins at once; otherwise the first match with no OS segment is
		/// returned, or null. Example on Linux for "FNA.dll": "a.Linux.FNA.dll" is returned,
		/// "a.FNA.dll" is only the fallback, "a.Windows.FNA.dll" is ignored.
		/// </summary>
		private static string FindLibrary(string resourceName)
		{
			string[] names = Embedded.Names;
			string osSegment;
			// Any host kind other than Linux or Mac is treated as Windows.
			switch (HostOS.Kind)
			{
			case HostKind.Linux: osSegment = "Linux"; break;
			case HostKind.Mac: osSegment = "OSX"; break;
			default: osSegment = "Windows"; break;
			}

			string platformSuffix = "." + osSegment + ".";
			string bare = null;
			foreach (string name in names)
			{
				if (!name.EndsWith(resourceName))
					continue;
				if (name.StartsWith("IxbeLia.", System.StringComparison.Ordinal))
					continue;
				if (name.Contains(platformSuffix))
					return name;
				if (bare == null
					&& !name.Contains(".Windows.")
					&& !name.Contains(".Linux.")
					&& !name.Contains(".OSX."))
				{
					bare = name;
				}
			}
			return bare;
		}
	}
}
