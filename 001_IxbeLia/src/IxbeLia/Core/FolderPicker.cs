/*
 * Asks the user for a folder and returns its file system path, or null. Pick drives the shell's
 * COM file-open dialog through the two interfaces declared here. It first keeps the dialog's
 * existing options and adds folder-only flags. It then sets the title, the optional button label
 * and the starting folder, and reads the chosen item's path. If the COM class cannot be created or
 * cast, PickOld shows a FolderBrowserDialog instead, with the same title and start.
 */
using System;
using System.Runtime.InteropServices;

namespace IxbeLia.Core
{
    /// <summary>Picks a folder with the modern Windows folder dialog: a breadcrumb bar instead of a tree, and a box you can type a path into. Anywhere the modern dialog is unavailable, it falls back to the old FolderBrowserDialog.</summary>
    public static partial class FolderPicker
    {
        /// <summary>
        /// The COM call slot of each method is fixed by its position in this declaration, so these
        /// members must stay in this order.
        /// </summary>
        [ComImport, Guid("42f85136-db7e-439c-85f1-e4075d135fc8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileDialog
        {
            /// <summary>
            /// PreserveSig hands back the raw HRESULT, so a cancel returns nonzero instead of
            /// throwing a COMException that would open the fallback dialog.
            /// </summary>
            [PreserveSig] int Show(IntPtr parent);
            void SetFileTypes(uint count, IntPtr filters);
            void SetFileTypeIndex(uint index);
            void GetFileTypeIndex(out uint index);
            void Advise(IntPtr sink, out uint cookie);
            void Unadvise(uint cookie);
            void SetOptions(uint options);
            void GetOptions(out uint options);
            void SetDefaultFolder(IShellItem item);
            void SetFolder(IShellItem item);
            void GetFolder(out IShellItem item);
            void GetCurrentSelection(out IShellItem item);
            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string name);
            void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string name);
            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string title);
            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string label);
            void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string label);
            void GetResult(out IShellItem item);
        }

        [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler(IntPtr bindContext, ref Guid handler, ref Guid interfaceId, out IntPtr result);
            void GetParent(out IShellItem parent);
            void GetDisplayName(uint kind, out IntPtr name);
            void GetAttributes(uint mask, out uint attributes);
            void Compare(IShellItem other, uint hint, out int order);
        }

        /// <summary>
        /// PreserveSig = false turns a failed HRESULT into a COMException, which the empty catch
        /// around the start-folder setup absorbs.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode, PreserveSig = false)]
        static extern void SHCreateItemFromParsingName(string path, IntPtr bindContext, ref Guid interfaceId, out IShellItem item);

        /// <summary>The chosen folder, or null if the dialog was cancelled or neither one could be shown.</summary>
        public static string Pick(string title, string okLabel, string start)
        {
            const uint pickFolders = 0x20, forceFilesystem = 0x40, pathMustExist = 0x800;
            try
            {
                var dialog = (IFileDialog)new FileOpenDialogClass();
                try
                {
                    // Reading the current options first keeps the dialog's default flags, since
                    // SetOptions replaces the whole set.
                    dialog.GetOptions(out var options);
                    dialog.SetOptions(options | pickFolders | forceFilesystem | pathMustExist);
                    dialog.SetTitle(title);
                    if (!string.IsNullOrEmpty(okLabel)) dialog.SetOkButtonLabel(okLabel);
                    // A start that is null, empty or not an existing directory is skipped, and the
                    // dialog opens at its own default.
                    if (!string.IsNullOrEmpty(start) && System.IO.Directory.Exists(start))
                    {
                        // A start folder the shell cannot parse only loses the starting location;
                        // the dialog is still shown.
                        try
                        {
                            var guid = typeof(IShellItem).GUID;
                            SHCreateItemFromParsingName(start, IntPtr.Zero, ref guid, out var item);
                            dialog.SetFolder(item);
                        }
                        catch { }
                    }
                    // Any nonzero result, whether a cancel or an error, gives null without falling
                    // back.
                    if (dialog.Show(IntPtr.Zero) != 0) return null;
                    dialog.GetResult(out var chosen);
                    // The shell allocates the returned string with COM memory, so it is copied to
                    // a managed string and then freed in the finally block, even if the copy
                    // throws.
                    chosen.GetDisplayName(0x80058000, out var name); // SIGDN_FILESYSPATH
                    try { return Marshal.PtrToStringUni(name); }
                    finally { Marshal.FreeCoTaskMem(name); }
                }
                finally { Marshal.ReleaseComObject(dialog); }
            }
            catch (COMException) { return PickOld(title, start); }
            catch (InvalidCastException) { return PickOld(title, start); } // the class only answers to the modern interfaces, present from Vista on
        }

        /// <summary>The pre-Vista tree dialog, for hosts that do not have the modern one at all.</summary>
        static string PickOld(string title, string start)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = title };
            // A null start becomes an empty string, so the dialog opens without a preset folder.
            dialog.SelectedPath = start ?? "";
            dialog.ShowNewFolderButton = false;
            using (dialog)
            {
                // Anything other than OK gives null, matching the modern dialog's cancel.
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
