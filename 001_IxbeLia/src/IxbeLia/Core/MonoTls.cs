/*
 * On Mono under Linux, Setup prepares TLS for the process in three independent steps: it loads a
 * bundled BTLS native library, copies the system CA certificates into Mono's per-user trusted-root
 * store, and restricts the protocol to TLS 1.2. Each step has its own catch, so a failure is
 * logged or ignored and the later steps still run. SyncRoots gets PEM text from SystemRoots,
 * splits it into DER blobs with Certificates, and imports each one through reflection on
 * Mono.Security. A marker file then lets later runs skip the import for up to 14 days.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using ReLogic.OS;
namespace IxbeLia.Core;
public static class MonoTls
{
	/// <summary>
	/// Checked in order, and SystemRoots returns the first one that exists, so a later path is used
	/// only when every earlier one is absent.
	/// </summary>
	private static readonly string[] Bundles = new string[7] { "/etc/ssl/certs/ca-certificates.crt", "/etc/pki/tls/certs/ca-bundle.crt", "/etc/ssl/ca-bundle.pem", "/etc/pki/ca-trust/extracted/pem/tls-ca-bundle.pem", "/etc/ssl/cert.pem", "/usr/local/share/certs/ca-root-nss.crt", "/etc/certs/ca-certificates.crt" };
	/// <summary>
	/// SyncRoots counts the "*.0" files in this per-user folder to judge whether an earlier import
	/// filled it, and keeps its marker file here too.
	/// </summary>
	private static string TrustFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
	public static void Setup()
	{
		// On any other host this returns at once and none of the steps below run.
		if (!HostOS.IsMono || !HostOS.IsLinux)
		{
			return;
		}
		try
		{
			NativeLibs.Load("libmono-btls-shared", "libmono-btls-shared.so");
		}
		catch (Exception ex)
		{
			Console.WriteLine("[IxbeLia] TLS library: " + ex.Message);
		}
		try
		{
			SyncRoots();
		}
		catch (Exception ex)
		{
			Console.WriteLine("[IxbeLia] Certificates: " + ex.Message);
		}
		try
		{
			// The assignment replaces the whole protocol set with TLS 1.2 alone; if the runtime
			// rejects it, the error is ignored.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
		}
		catch
		{
		}
	}
	private static void SyncRoots()
	{
		string path = Path.Combine(TrustFolder, ".ixbelia-sync");
		// Skips the import only when all three hold; for example, a 3-day-old marker with 150
		// files returns here, while a 15-day-old marker, or exactly 20 files, imports again.
		if (File.Exists(path) && (DateTime.UtcNow - File.GetLastWriteTimeUtc(path)).TotalDays < 14.0 && Directory.GetFiles(TrustFolder, "*.0").Length > 20)
		{
			return;
		}
		string text = SystemRoots();
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		// Mono.Security is reached only by reflection, and the throwing lookups below end up in
		// Setup's certificate handler if a type is missing.
		Assembly assembly = Assembly.Load("Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
		object userStores = assembly.GetType("Mono.Security.X509.X509StoreManager", throwOnError: true).GetProperty("NewCurrentUser", BindingFlags.Static | BindingFlags.Public).GetValue(null, null);
		object trustedRoot = userStores.GetType().GetProperty("TrustedRoot").GetValue(userStores, null);
		Type type = assembly.GetType("Mono.Security.X509.X509Certificate", throwOnError: true);
		MethodInfo method = trustedRoot.GetType().GetMethod("Import", new Type[1] { type });
		int imported = 0;
		foreach (byte[] item in Certificates(text))
		{
			try
			{
				// Each certificate is built from its DER bytes, and a failed build or import is
				// swallowed so one bad entry does not stop the rest.
				method.Invoke(trustedRoot, new object[1] { Activator.CreateInstance(type, item) });
				imported++;
			}
			catch
			{
			}
		}
		// The marker, which holds the import count, is written only after at least one success, so
		// a run where every import failed tries again next time.
		if (imported > 0)
		{
			Directory.CreateDirectory(TrustFolder);
			File.WriteAllText(path, imported.ToString());
		}
	}
	/// <summary>
	/// Returns the full text of the first bundle file that exists; a read error moves on to the
	/// next path.
	/// </summary>
	private static string SystemRoots()
	{
		string[] bundles = Bundles;
		foreach (string path in bundles)
		{
			try
			{
				if (File.Exists(path))
				{
					return File.ReadAllText(path);
				}
			}
			catch
			{
			}
		}
		// The fallback joins every "*.pem" in /etc/ssl/certs; with none it returns an empty
		// string, which SyncRoots treats as nothing to import, and it returns null if the folder
		// cannot be listed.
		try
		{
			StringBuilder stringBuilder = new StringBuilder();
			string[] files = Directory.GetFiles("/etc/ssl/certs", "*.pem");
			foreach (string file in files)
			{
				stringBuilder.Append(File.ReadAllText(file)).Append('\n');
			}
			return stringBuilder.ToString();
		}
		catch
		{
			return null;
		}
	}
	/// <summary>
	/// Lazily yields the decoded body of each BEGIN/END certificate block in the text.
	/// </summary>
	private static IEnumerable<byte[]> Certificates(string pem)
	{
		int start = 0;
		while ((start = pem.IndexOf("-----BEGIN CERTIFICATE-----", start, StringComparison.Ordinal)) >= 0)
		{
			// A BEGIN with no END after it stops the loop, so a cut-off final block is dropped.
			int end = pem.IndexOf("-----END CERTIFICATE-----", start, StringComparison.Ordinal);
			if (end < 0)
			{
				break;
			}
			byte[] der = null;
			try
			{
				// Line breaks are removed before decoding; invalid base64 leaves der null and that
				// block is skipped.
				der = Convert.FromBase64String(pem.Substring(start + "-----BEGIN CERTIFICATE-----".Length, end - start - "-----BEGIN CERTIFICATE-----".Length).Replace("\r", "").Replace("\n", "")
					.Trim());
			}
			catch
			{
			}
			if (der != null)
			{
				yield return der;
			}
			start = end + "-----END CERTIFICATE-----".Length;
		}
	}
}
