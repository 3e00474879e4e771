using System.Runtime.InteropServices;

namespace IxbeLia.Core
{
    public static partial class FolderPicker
    {
        /// <summary>The shell's file open dialog (CLSID_FileOpenDialog); it is cast to <see cref="IFileDialog"/>.</summary>
        [ComImport, Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7"), ClassInterface(ClassInterfaceType.None)]
        private class FileOpenDialogClass
        {
        }
    }
}
