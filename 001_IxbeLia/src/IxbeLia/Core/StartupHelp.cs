/*
 * Handles two startup problems on Windows: explaining a failed Steam connection in the user's
 * language, and moving the executable into a Terraria install when it was started from somewhere
 * else. RelocateIfOutside finds the game folder from Steam or GOG registry entries, Steam library
 * files and common drive paths, or by asking the user. It then copies itself there, starts the
 * copy with the same arguments, and may replace itself with a shortcut. Every public entry point
 * catches all exceptions and returns false, so a failure here falls back to the normal startup
 * path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Terraria;
using Terraria.Utilities;

namespace IxbeLia.Core
{
	public static class StartupHelp
	{
		/// <summary>
		/// Returns true only when the exception looks like a Steam failure and the warning box was
		/// shown. The install folder is appended after a blank line, because each SteamText message
		/// ends by introducing that path.
		/// </summary>
		public static bool TryExplain(Exception e)
		{
			try
			{
				if (!IsSteamMissing(e)) return false;
				string root = AppDomain.CurrentDomain.BaseDirectory;
				MessageBox.Show(
					SteamText(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) +
					Environment.NewLine + Environment.NewLine + root,
					"IxbeLia",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true only after a copy inside the game folder has been started. It returns false
		/// when no move is needed, for example off Windows, already inside a game folder, or with
		/// -server or -isahere, and also when no folder was found or the copy failed.
		/// </summary>
		public static bool RelocateIfOutside(string[] args)
		{
			try
			{
				string root = AppDomain.CurrentDomain.BaseDirectory;
				if (!HostOS.IsWindows || IsTerrariaFolder(root) || GameFolder.HasGame(root) || HasArg(args, "-server") || HasArg(args, "-isahere")) return false;
				string source = Process.GetCurrentProcess().MainModule.FileName;
				string terraria = FindTerrariaFolder() ?? AskTerrariaFolder();
				if (terraria == null) return false;
				string target = Path.Combine(terraria, "IxbeLia.exe");
				// The copy is rewritten only when it is missing or older than the running file, so
				// repeated launches reuse the existing copy.
				if (!File.Exists(target) || File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(target))
				{
					// When the folder can't be written directly, the copy is
					// retried with elevated rights.
					try { File.Copy(source, target, true); }
					catch when (!AdminFiles.CanWrite(terraria) && AdminFiles.Run(new string[] { AdminFiles.Copy(source, target) })) { }
					catch when (File.Exists(target)) { }
					if (!File.Exists(target)) return false;
				}
				// The shortcut takes the source's name and folder, so C:\Downloads\IxbeLia.exe
				// leaves C:\Downloads\IxbeLia.lnk behind.
				bool friend = MakeShortcut(Path.Combine(Path.GetDirectoryName(source), Path.GetFileNameWithoutExtension(source) + ".lnk"), target, terraria);
				// The arguments are quoted again by JoinArgs so the copy receives the same values,
				// and it starts with the game folder as its working directory.
				Process.Start(new ProcessStartInfo(target, JoinArgs(args)) { WorkingDirectory = terraria, UseShellExecute = false });
				// The original file is only removed when a shortcut to the
				// new copy took its place.
				if (friend) DeleteAfterExit(source);
				return true;
			}
			catch
			{
				return false;
			}
		}
		// Asks for the Terraria folder when nothing was found automatically:
		// a pick box, then a confirmation question if the pick was wrong, so
		// nobody has to type a path. null means the user gave up or cancelled.
		private static string AskTerrariaFolder()
		{
			// Holds the last rejected pick, so the next dialog opens where the user left off
			// instead of at Program Files (x86).
			string at = null;
			while (true)
			{
				string folder = FolderPicker.Pick("IxbeLia: where is Terraria installed? Choose its folder", "Use this folder", at ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
				if (folder == null) return null;
				folder = folder.TrimEnd('\\');
				if (IsTerrariaFolder(folder)) return folder;
				at = folder;
				if (System.Windows.Forms.MessageBox.Show(
					"That folder doesn't have Terraria from Steam or GOG.\n\nChoose your game folder, the one with Terraria.exe inside, for example:\nSteam\\steamapps\\common\\Terraria",
					"IxbeLia",
					System.Windows.Forms.MessageBoxButtons.RetryCancel,
					System.Windows.Forms.MessageBoxIcon.Warning) != System.Windows.Forms.DialogResult.Retry) return null;
			}
		}

		/// <summary>
		/// Matching ignores case, so -Server also counts; a null array never matches.
		/// </summary>
		private static bool HasArg(string[] args, string arg)
		{
			return args != null && Array.Exists(args, delegate(string a)
			{
				return String.Equals(a, arg, StringComparison.OrdinalIgnoreCase);
			});
		}
		/// <summary>
		/// Quotes an argument only when it is empty or contains a space or a quote, using the usual
		/// Windows command-line escaping. Backslashes before a quote are doubled and the quote
		/// becomes \", and trailing backslashes are doubled before the closing quote. Examples: say
		/// "hi" becomes "say \"hi\"", C:\My Dir\ becomes "C:\My Dir\\", and an empty value becomes
		/// "".
		/// </summary>
		private static string JoinArgs(string[] args)
		{
			if (args == null || args.Length == 0) return "";
			return String.Join(" ", Array.ConvertAll(args, delegate(string a) { return a.Length == 0 || a.IndexOfAny(new char[] { ' ', '"' }) >= 0 ? "\"" + Regex.Replace(Regex.Replace(a, @"(\\*)""", "$1$1\\\""), @"(\\+)\z", "$1$1") + "\"" : a; }));
		}
		/// <summary>
		/// Any exception from either folder check counts as not a Terraria folder, so unreadable or
		/// odd paths read from the registry are simply skipped.
		/// </summary>
		private static bool IsTerrariaFolder(string folder) { try { return GameFolder.IsSteamFolder(folder) || GameFolder.IsGogFolder(folder); } catch { return false; } }
		/// <summary>
		/// Searches in a fixed order and returns the first match. It tries the uninstall entry,
		/// then each Steam root together with the libraries listed in its libraryfolders.vdf, then
		/// common Steam paths on every ready fixed drive, and finally the GOG search.
		/// </summary>
		private static string FindTerrariaFolder()
		{
			var roots = new List<string>();
			AddRegistry(roots, Registry.CurrentUser, @"Software\Valve\Steam", "SteamPath");
			foreach (RegistryView view in new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32 })
			{
				try
				{
					using (RegistryKey node = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
					{
						AddRegistry(roots, node, @"SOFTWARE\Valve\Steam", "InstallPath");
						AddRegistry(roots, node, @"SOFTWARE\WOW6432Node\Valve\Steam", "InstallPath");
						// An uninstall entry points straight at the game folder, so a valid one
						// ends the search before any library is scanned.
						string uninstall = ReadRegistry(node, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Steam App 105600", "InstallLocation");
						if (IsTerrariaFolder(uninstall)) return uninstall;
					}
				} catch {}
			}
			var libraries = new List<string>();
			foreach (string root in roots)
			{
				libraries.Add(root); string vdf = Path.Combine(root, "steamapps", "libraryfolders.vdf");
				// Collects every "path" value in the library file and turns its escaped double
				// backslashes into single ones. A read or parse failure skips only that root.
				try { if (File.Exists(vdf)) foreach (Match m in Regex.Matches(File.ReadAllText(vdf), @"""path""\s+""([^""]+)""")) libraries.Add(m.Groups[1].Value.Replace("\\\\", "\\")); } catch {}
			}
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				try
				{
					if (drive.DriveType != DriveType.Fixed || !drive.IsReady) continue;
					string root = drive.RootDirectory.FullName;
					libraries.Add(Path.Combine(root, "Program Files (x86)", "Steam")); libraries.Add(Path.Combine(root, "Program Files", "Steam")); libraries.Add(Path.Combine(root, "Steam"));
					libraries.Add(Path.Combine(root, "SteamLibrary")); libraries.Add(Path.Combine(root, "Games", "Steam")); libraries.Add(Path.Combine(root, "Games", "SteamLibrary"));
					libraries.Add(Path.Combine(root, "Juegos", "Steam")); libraries.Add(Path.Combine(root, "Juegos", "SteamLibrary"));
				} catch {}
			}
			// Each library can appear more than once; a duplicate only repeats a check that
			// already failed.
			foreach (string library in libraries)
			{
				string candidate = Path.Combine(library, "steamapps", "common", "Terraria");
				if (IsTerrariaFolder(candidate)) return candidate;
			}
			return FindGogFolder();
		}
		private static string FindGogFolder()
		{
			var folders = new List<string>();
			// Install locations recorded in the registry, in both the
			// 64-bit and the 32-bit view.
			foreach (RegistryView view in new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32 })
			{
				try
				{
					using (RegistryKey node = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
					{
						AddRegistry(folders, node, @"SOFTWARE\GOG.com\Games\1207665503", "path");
						AddRegistry(folders, node, @"SOFTWARE\WOW6432Node\GOG.com\Games\1207665503", "path");
						AddRegistry(folders, node, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\1207665503_is1", "InstallLocation");
					}
				}
				catch {}
			}
			// Drive roots check the common names without scanning
			// the whole computer.
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				try
				{
					if (drive.DriveType != DriveType.Fixed || !drive.IsReady) continue;
					string root = drive.RootDirectory.FullName;
					folders.Add(Path.Combine(root, "Program Files (x86)", "GOG Galaxy", "Games", "Terraria"));
					folders.Add(Path.Combine(root, "Program Files", "GOG Galaxy", "Games", "Terraria"));
					folders.Add(Path.Combine(root, "GOG Galaxy", "Games", "Terraria"));
					folders.Add(Path.Combine(root, "GOG Games", "Terraria"));
					folders.Add(Path.Combine(root, "Games", "GOG", "Terraria"));
					folders.Add(Path.Combine(root, "Juegos", "GOG", "Terraria"));
				}
				catch {}
			}
			foreach (string f in folders)
			{
				// Registry paths may end with a backslash; trimming it makes every returned folder
				// look the same as the ones from the drive list.
				string folder = f.TrimEnd('\\');
				if (GameFolder.IsGogFolder(folder)) return folder;
			}
			return null;
		}
		private static void AddRegistry(List<string> list, RegistryKey root, string key, string value)
		{
			string s = ReadRegistry(root, key, value);
			// Empty values are dropped, and forward slashes become backslashes so the path joins
			// cleanly with Path.Combine.
			if (!String.IsNullOrEmpty(s)) list.Add(s.Replace('/', '\\'));
		}
		private static string ReadRegistry(RegistryKey root, string key, string value)
		{
			// A missing key or a non-string value yields null, the same as any access error.
			try { using (RegistryKey node = root.OpenSubKey(key)) return node == null ? null : node.GetValue(value) as string; }
			catch { return null; }
		}
		/// <summary>
		/// Starts a hidden cmd that waits for about two seconds of pings, then force-deletes the
		/// file, which gives this process time to exit and release it. The path goes in through an
		/// environment variable instead of being written into the command string.
		/// </summary>
		private static void DeleteAfterExit(string file)
		{
			try
			{
				var info = new ProcessStartInfo("cmd.exe", "/c ping -n 3 127.0.0.1 >nul & del /f /q \"%DELETE_TARGET%\"") { CreateNoWindow = true, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden };
				info.EnvironmentVariables["DELETE_TARGET"] = file;
				Process.Start(info);
			}
			catch {}
		}
		/// <summary>
		/// Creates a .lnk file through the WScript.Shell COM object by late binding, with no
		/// compile-time reference. It uses the first icon inside the target. It reports success
		/// only if the link file exists after Save, and any COM failure gives false.
		/// </summary>
		private static bool MakeShortcut(string link, string target, string folder)
		{
			try
			{
				Type t = Type.GetTypeFromProgID("WScript.Shell");
				if (t == null) return false;
				object shell = Activator.CreateInstance(t), sc = t.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { link });
				Type s = sc.GetType(); s.InvokeMember("TargetPath", BindingFlags.SetProperty, null, sc, new object[] { target });
				s.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, sc, new object[] { folder });
				s.InvokeMember("IconLocation", BindingFlags.SetProperty, null, sc, new object[] { target + ",0" });
				s.InvokeMember("Save", BindingFlags.InvokeMethod, null, sc, null); return File.Exists(link);
			} catch { return false; }
		}
		/// <summary>
		/// Checks each exception in the inner chain. ToString includes the stack trace, so a call
		/// through SteamAPI_RestartAppIfNecessary matches even when the message text does not. As a
		/// last resort, any top-level mention of Steamworks counts, but only when no Steam API
		/// library sits next to the executable.
		/// </summary>
		public static bool IsSteamMissing(Exception e)
		{
			for (Exception x = e; x != null; x = x.InnerException)
			{
				string s = x.ToString();
				if (s.Contains("SteamAPI_RestartAppIfNecessary") ||
					(x is DllNotFoundException && s.IndexOf("steam_api", StringComparison.OrdinalIgnoreCase) >= 0))
				{
					return true;
				}
			}
			return
				!GameFolder.HasSteamApi(AppDomain.CurrentDomain.BaseDirectory) &&
				e.ToString().Contains("Steamworks");
		}
		/// <summary>
		/// Picks a message by two-letter language code, for example "es" or "zh", and falls back to
		/// English for any other code.
		/// </summary>
		private static string SteamText(string language)
		{
			switch (language)
			{
				case "es":
					return
						"IxbeLia no pudo conectarse con Steam.\n\n" +
						"Coloca el ejecutable de IxbeLia dentro de la carpeta de tu Terraria, al lado del Terraria.exe original (por ejemplo: Steam\\steamapps\\common\\Terraria), y ábrelo desde ahí.\n\n" +
						"Asegúrate también de que Steam esté abierto y de que tengas Terraria en tu biblioteca.\n\n" +
						"Ahora mismo está en:";
				case "pt":
					return
						"O IxbeLia não conseguiu se conectar ao Steam.\n\n" +
						"Coloque o executável do IxbeLia dentro da pasta do seu Terraria, ao lado do Terraria.exe original (por exemplo: Steam\\steamapps\\common\\Terraria), e abra-o de lá.\n\n" +
						"Verifique também se o Steam está aberto e se você tem o Terraria na sua biblioteca.\n\n" +
						"Agora ele está em:";
				case "fr":
					return
						"IxbeLia n'a pas pu se connecter à Steam.\n\n" +
						"Placez l'exécutable d'IxbeLia dans le dossier de votre Terraria, à côté du Terraria.exe d'origine (par exemple : Steam\\steamapps\\common\\Terraria), et lancez-le depuis là.\n\n" +
						"Vérifiez aussi que Steam est ouvert et que Terraria est dans votre bibliothèque.\n\n" +
						"Il se trouve actuellement ici :";
				case "de":
					return
						"IxbeLia konnte keine Verbindung zu Steam herstellen.\n\n" +
						"Lege die IxbeLia-Datei in deinen Terraria-Ordner, neben die originale Terraria.exe (zum Beispiel: Steam\\steamapps\\common\\Terraria), und starte sie von dort.\n\n" +
						"Achte auch darauf, dass Steam geöffnet ist und Terraria in deiner Bibliothek ist.\n\n" +
						"Im Moment liegt sie hier:";
				case "it":
					return
						"IxbeLia non è riuscito a collegarsi a Steam.\n\n" +
						"Metti l'eseguibile di IxbeLia nella cartella del tuo Terraria, accanto al Terraria.exe originale (per esempio: Steam\\steamapps\\common\\Terraria), e avvialo da lì.\n\n" +
						"Assicurati anche che Steam sia aperto e che Terraria sia nella tua libreria.\n\n" +
						"Adesso si trova qui:";
				case "ru":
					return
						"IxbeLia не смог подключиться к Steam.\n\n" +
						"Положите исполняемый файл IxbeLia в папку вашей Terraria, рядом с оригинальным Terraria.exe (например: Steam\\steamapps\\common\\Terraria), и запускайте его оттуда.\n\n" +
						"Также убедитесь, что Steam запущен и Terraria есть в вашей библиотеке.\n\n" +
						"Сейчас он находится здесь:";
				case "pl":
					return
						"IxbeLia nie mógł połączyć się ze Steamem.\n\n" +
						"Umieść plik IxbeLia w folderze swojej Terrarii, obok oryginalnego Terraria.exe (na przykład: Steam\\steamapps\\common\\Terraria), i uruchamiaj go stamtąd.\n\n" +
						"Upewnij się też, że Steam jest włączony, a Terraria jest w twojej bibliotece.\n\n" +
						"Teraz znajduje się tutaj:";
				case "zh":
					return
						"IxbeLia 无法连接到 Steam。\n\n" +
						"请把 IxbeLia 的程序放到你的 Terraria 文件夹里，和原版 Terraria.exe 放在一起（例如：Steam\\steamapps\\common\\Terraria），然后从那里打开。\n\n" +
						"同时请确认 Steam 已经打开，并且你的库里有 Terraria。\n\n" +
						"它现在的位置是：";
				default:
					return
						"IxbeLia couldn't connect to Steam.\n\n" +
						"Put the IxbeLia executable inside your Terraria folder, next to the original Terraria.exe (for example: Steam\\steamapps\\common\\Terraria), and open it from there.\n\n" +
						"Also make sure Steam is open and Terraria is in your library.\n\n" +
						"Right now it is in:";
			}
		}
	}
}
