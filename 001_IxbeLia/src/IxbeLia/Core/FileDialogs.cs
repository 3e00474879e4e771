using System;
using System.Linq;
using System.Threading;
using System.IO;
using System.Windows.Forms;

namespace IxbeLia.Core
{
	/// <summary>
	/// The WinForms file dialogs, owned by the game window when its handle is known.
	/// </summary>
	static class WindowsDialogs
	{
		static string Filter(FileFilter[] filters)
		{
			if (filters == null || filters.Length == 0) return "All files|*.*";
			return string.Join("|", filters.Select(filter => filter.Name + "|"
				+ (filter.AllFiles ? "*.*" : string.Join(";", filter.Extensions.Select(e => "*." + e)))));
		}

		public static string[] Open(string title, FileFilter[] filters, bool multiple, string folder, nint owner)
		{
			using (var dialog = new OpenFileDialog { Title = title, Multiselect = multiple, Filter = Filter(filters),
				InitialDirectory = folder ?? "" })
			{
				var parent = owner != IntPtr.Zero ? new Owner(owner) : null;
				return dialog.ShowDialog(parent) == DialogResult.OK ? dialog.FileNames : null;
			}
		}

		public static string Save(string title, string defaultName, FileFilter[] filters, string folder,
			nint owner)
		{
			using (var dialog = new SaveFileDialog { Title = title, FileName = defaultName ?? "",
				Filter = Filter(filters), InitialDirectory = folder ?? "", OverwritePrompt = true })
			{
				var parent = owner != IntPtr.Zero ? new Owner(owner) : null;
				return dialog.ShowDialog(parent) == DialogResult.OK ? dialog.FileName : null;
			}
		}

		sealed class Owner : IWin32Window
		{
			public nint Handle { get; }
			public Owner(nint handle) { Handle = handle; }
		}
	}

	/// <summary>
	/// The clipboard through WinForms (text, image, files). Every WinForms clipboard call must run on a
	/// thread in a single threaded apartment, so work from any other thread runs on a worker thread in
	/// that apartment and its value is returned.
	/// </summary>
	static class WindowsClipboard
	{
		static T Sta<T>(Func<T> work)
		{
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) return work();
			T result = default;
			Exception error = null;
			var thread = new Thread(() => { try { result = work(); } catch (Exception ex) { error = ex; } });
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join(5000);
			if (error != null) throw error;
			return result;
		}

		public static string Text() => Sta(() => Clipboard.ContainsText() ? Clipboard.GetText() : "");

		public static bool HasText() => Sta(() => Clipboard.ContainsText());

		public static void SetText(string text)
		{
			Sta(() => { if (text.Length == 0) Clipboard.Clear(); else Clipboard.SetText(text); return true; });
		}

		public static bool HasImage() => Sta(() => Clipboard.ContainsImage() || Clipboard.ContainsData("PNG"));

		public static Pixels Image()
		{
			return Sta(() =>
			{
				var data = Clipboard.GetDataObject();
				if (data == null) return null;
				if (data.GetDataPresent("PNG") && data.GetData("PNG") is System.IO.MemoryStream png)
				{
					var decoded = Pixels.TryDecode(png.ToArray());
					if (decoded != null) return decoded;
				}
				if (!Clipboard.ContainsImage()) return null;
				using (var image = Clipboard.GetImage())
				using (var ms = new System.IO.MemoryStream())
				{
					if (image == null) return null;
					image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					return Pixels.TryDecode(ms.ToArray());
				}
			});
		}

		public static void SetImage(Pixels pixels)
		{
			byte[] png = pixels.ToPng();
			Sta(() =>
			{
				using (var ms = new System.IO.MemoryStream(png))
				using (var bitmap = new System.Drawing.Bitmap(ms))
				{
					// SetImage puts the bitmap on the clipboard in the standard bitmap formats, and SetData
					// puts PNG alongside it, so other apps get a format they know and ours keeps its
					// transparency.
					var data = new DataObject();
					data.SetImage(bitmap);
					data.SetData("PNG", false, new System.IO.MemoryStream(png));
					Clipboard.SetDataObject(data, true);
					return true;
				}
			});
		}

		public static string[] Files() => Sta(() => Clipboard.ContainsFileDropList()
			? Clipboard.GetFileDropList().Cast<string>().ToArray()
			: new string[0]);
	}
}
