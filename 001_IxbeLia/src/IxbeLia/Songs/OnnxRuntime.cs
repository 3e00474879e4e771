/*
 * Downloads a fixed ONNX Runtime version's native library and calls it through the runtime's C
 * function table. Install first asks the server for the package size. It then fetches only the
 * zip's tail and central directory, pulls the one library entry matching the host, checks its hash
 * and writes it under Folder. Load opens that library once, resolves the function table and
 * creates one shared environment. Later calls go through Fn, which reads table slots, and Check,
 * which turns a returned status into an exception. Session builds on both to run one float tensor
 * through a model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using IxbeLia.Core;

namespace IxbeLia.Songs
{
    public static class OnnxRuntime
    {
        /// <summary>
        /// Version feeds both the package URL and the install folder name, and Install rejects any
        /// library whose hash differs from Sha256, so the hashes must belong to this version.
        /// </summary>
        public const string Version = "1.20.1";
        /// <summary>Where the ONNX Runtime package is fetched from.</summary>
        [Setting("OnnxRuntimePackage")]
        public static string Package = "https://api.nuget.org/v3-flatcontainer/microsoft.ml.onnxruntime/" + Version + "/microsoft.ml.onnxruntime." + Version + ".nupkg";
        /// <summary>
        /// Passed to the table's GetApi in Load; a library that returns no table for it is rejected
        /// as too old.
        /// </summary>
        const int ApiVersion = 20;
        /// <summary>
        /// Null until UseFolder is called, in which case Folder falls back to the default path.
        /// </summary>
        static string _folder;
        /// <summary>
        /// Stays zero until Load gets a table from GetApi; Fn reads slots from it, so every Fn call
        /// needs Load to have run first.
        /// </summary>
        static IntPtr _api;
        /// <summary>
        /// Created once in Load and passed to every Session that builds a model.
        /// </summary>
        static IntPtr _env;
        /// <summary>
        /// Cached with _releaseStatus so Check can report and free a failed status without reading
        /// the table each time.
        /// </summary>
        static GetErrorMessageFn _errorMessage;
        static ReleaseFn _releaseStatus;
        /// <summary>
        /// Guards Load so only one caller resolves the library and creates the environment.
        /// </summary>
        static readonly object Sync = new object();
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr LoadLibraryW(string path);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        static extern IntPtr GetProcAddress(IntPtr module, string name);
        /// <summary>
        /// Windows always maps to win-x86, which is why Load refuses a 64-bit process there; Rid
        /// picks both the zip entry and the expected hash.
        /// </summary>
        static string Rid {
            get {
                switch (HostOS.Kind) {
                    case HostKind.Linux: return LibretroCores.IsArm64 ? "linux-arm64" : "linux-x64";
                    case HostKind.Mac:   return LibretroCores.IsArm64 ? "osx-arm64" : "osx-x64";
                    default:             return "win-x86";
                }
            }
        }
        static string LibraryName {
            get {
                switch (HostOS.Kind) {
                    case HostKind.Linux: return "libonnxruntime.so";
                    case HostKind.Mac:   return "libonnxruntime.dylib";
                    default:             return "onnxruntime.dll";
                }
            }
        }
        /// <summary>
        /// Compared verbatim with central directory names, e.g.
        /// "runtimes/linux-x64/native/libonnxruntime.so" on 64-bit Linux on x64.
        /// </summary>
        static string Entry { get { return "runtimes/" + Rid + "/native/" + LibraryName; } }
        /// <summary>
        /// Expected lowercase hex SHA-256 of the library after decompression, one per Rid.
        /// </summary>
        static string Sha256 {
            get {
                switch (Rid) {
                    case "linux-x64":   return "a5faaf78a37590d3fe640f887620e74f6022d34550172b91ad2131bf0ad77d64";
                    case "linux-arm64": return "f8407a59e7e4c4dddf3b6e01198a24444aa66ac4ad93b4b4284b6e98d1f938b1";
                    case "osx-x64":     return "2d2306de2ea691044b0afa552d1b8ffb0e51baee3172d0988be587f0b68f27a0";
                    case "osx-arm64":   return "530cdb5a0de774677d369a83ec8912b0242e9769acd12d34b61412ee6ae368ae";
                    default:            return "8d2d4aab482f11efbf80b014d9428f90def03a4d417a75e8b2487b23af670d49";
                }
            }
        }

        public static string Folder {
            get { return _folder ?? Path.Combine(ClientSettings.IxbeLiaFolder, "Tools", "onnxruntime-" + Version); }
        }
        public static void UseFolder(string folder) { _folder = folder; }
        public static string DllPath { get { return Path.Combine(Folder, LibraryName); } }
        /// <summary>
        /// Only checks that the file exists; Install writes a temp file and moves it, so a
        /// half-written library never counts as installed.
        /// </summary>
        public static bool Installed { get { return File.Exists(DllPath); } }

        #region Download

        // Fetches the NuGet package with ranged requests, handles it as a
        // zip and keeps only the one library it needs.
        public static void Install(Action<float> progress)
        {
            if (Installed) return;
            // The OR adds TLS 1.2 while keeping whatever protocols were already enabled.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            long size = ContentLength();
            // The end-of-central-directory record sits after a zip comment of at most 65535 bytes,
            // so the last 64 KiB always contain it; for a 40,000-byte package Math.Max turns the
            // range into 0..39,999.
            byte[] tail = Range(Math.Max(0, size - 65536), size - 1);
            int eocd = -1;
            // The record's fixed part is 22 bytes, so the backward scan starts 22 from the end and
            // stops at the first "PK\x05\x06" signature it meets.
            for (int i = tail.Length - 22; i >= 0; i--)
                if (tail[i] == 0x50 && tail[i + 1] == 0x4b && tail[i + 2] == 0x05 && tail[i + 3] == 0x06) { eocd = i; break; }
            if (eocd < 0) throw new IOException("The ONNX Runtime package could not be read.");
            // Per the zip layout, offset 12 holds the central directory's byte size and offset 16
            // its start, so the next Range fetches exactly that directory.
            int count = BitConverter.ToInt32(tail, eocd + 12);
            int dir = BitConverter.ToInt32(tail, eocd + 16);
            byte[] directory = Range(dir, dir + count - 1);
            int p = 0;
            // Each central header is a 46-byte fixed part followed by name, extra and comment
            // fields; the loop stops once a full fixed part no longer fits.
            while (p + 46 <= directory.Length)
            {
                int method = BitConverter.ToUInt16(directory, p + 10);
                int sizeCompressed = BitConverter.ToInt32(directory, p + 20);
                int nameLen = BitConverter.ToUInt16(directory, p + 28);
                int extraLen = BitConverter.ToUInt16(directory, p + 30);
                int commentLen = BitConverter.ToUInt16(directory, p + 32);
                int localAt = BitConverter.ToInt32(directory, p + 42);
                string name = System.Text.Encoding.UTF8.GetString(directory, p + 46, nameLen);
                // The cursor moves past the whole header before the name test, so skipped entries
                // still advance to the next one.
                p += 46 + nameLen + extraLen + commentLen;
                if (name != Entry) continue;
                byte[] local = Range(localAt, localAt + 29);
                // The local header's own name and extra lengths can differ from the central copy,
                // so the data start is computed from them; e.g. localAt 1000 with a 40-byte name
                // and no extra gives 1070.
                int dataAt = localAt + 30 + BitConverter.ToUInt16(local, 26) + BitConverter.ToUInt16(local, 28);
                // The library body is the only fetch that reports progress to the caller.
                byte[] packed = RangeWithProgress(dataAt, dataAt + sizeCompressed - 1, progress);
                byte[] onDisk;
                // Method 8 is Deflate; any other method is treated as stored and used as is.
                if (method == 8)
                {
                    using (var output = new MemoryStream())
                    {
                        using (var inflate = new Ionic.Zlib.DeflateStream(new MemoryStream(packed), Ionic.Zlib.CompressionMode.Decompress))
                            inflate.CopyTo(output);
                        onDisk = output.ToArray();
                    }
                }
                else onDisk = packed;
                using (SHA256 hash = SHA256.Create())
                    if (BitConverter.ToString(hash.ComputeHash(onDisk)).Replace("-", "").ToLowerInvariant() != Sha256)
                        throw new IOException("The downloaded ONNX Runtime did not match its checksum.");
                Directory.CreateDirectory(Folder);
                // Writing to a temp name and moving it keeps a failed write from leaving a partial
                // file at DllPath.
                string part = DllPath + ".tmp";
                File.WriteAllBytes(part, onDisk);
                // File.Move throws when the target exists, so an old library is deleted first.
                if (File.Exists(DllPath)) File.Delete(DllPath);
                File.Move(part, DllPath);
                return;
            }
            // Reached only when no central directory name equals Entry.
            throw new IOException("The ONNX Runtime package has no library for " + Rid + ".");
        }

        /// <summary>
        /// The range is inclusive; a negative from sends no Range header. The response timeout is
        /// 30 s and each read may wait 60 s.
        /// </summary>
        static HttpWebRequest Request(long from, long to)
        {
            var http = (HttpWebRequest)WebRequest.Create(Package);
            http.UserAgent = "IxbeLia";
            http.Timeout = 30000;
            http.ReadWriteTimeout = 60000;
            if (from >= 0) http.AddRange(from, to);
            return http;
        }

        /// <summary>
        /// Asks for byte 0 only and reads the total after the slash, e.g. "bytes 0-0/12345" gives
        /// 12345. A server that ignores ranges sends no Content-Range and raises the error.
        /// </summary>
        static long ContentLength()
        {
            using (var response = (HttpWebResponse)Request(0, 0).GetResponse())
            {
                string range = response.Headers["Content-Range"];
                int slash = range == null ? -1 : range.LastIndexOf('/');
                long total;
                if (slash < 0 || !long.TryParse(range.Substring(slash + 1), out total))
                    throw new IOException("The download server does not allow partial downloads.");
                return total;
            }
        }

        static byte[] Range(long from, long to) { return RangeWithProgress(from, to, null); }

        /// <summary>
        /// Both ends are inclusive, so 0..29 yields 30 bytes. Reads arrive in chunks of up to 64
        /// KiB, and progress gets the fraction done. A stream that ends early throws instead of
        /// returning a short buffer.
        /// </summary>
        static byte[] RangeWithProgress(long from, long to, Action<float> progress)
        {
            using (var response = (HttpWebResponse)Request(from, to).GetResponse())
            using (Stream source = response.GetResponseStream())
            {
                long total = to - from + 1;
                byte[] bytes = new byte[total];
                int at = 0;
                while (at < total)
                {
                    int read = source.Read(bytes, at, (int)Math.Min(65536, total - at));
                    if (read <= 0) break;
                    at += read;
                    if (progress != null) progress((float)at / total);
                }
                if (at != total) throw new IOException("The download was cut short.");
                return bytes;
            }
        }

        #endregion

        #region Runtime

        // The C API is a table of function pointers. Only the entries the
        // decoder uses are turned into delegates; everything else stays
        // behind an opaque pointer.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr GetApiBaseFn();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr GetApiFn(uint version);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr GetErrorMessageFn(IntPtr status);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void ReleaseFn(IntPtr handle);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr CreateEnvFn(int level, [MarshalAs(UnmanagedType.LPStr)] string id, out IntPtr env);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr CreateSessionOptionsFn(out IntPtr options);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr SetThreadsFn(IntPtr options, int threads);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr CreateSessionFromArrayFn(IntPtr env, byte[] model, UIntPtr length, IntPtr options, out IntPtr session);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr CreateCpuMemoryInfoFn(int allocator, int memType, out IntPtr info);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr CreateTensorFn(IntPtr memoryInfo, IntPtr data, UIntPtr bytes, long[] shape, UIntPtr shapeLength, int type, out IntPtr value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr RunFn(IntPtr session, IntPtr runOptions, IntPtr[] inputNames, IntPtr[] inputs, UIntPtr inputCount, IntPtr[] outputNames, UIntPtr outputCount, IntPtr[] outputs);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr GetTypeAndShapeFn(IntPtr value, out IntPtr info);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr GetDimensionsCountFn(IntPtr info, out UIntPtr count);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr GetDimensionsFn(IntPtr info, [Out] long[] dims, UIntPtr length);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr GetTensorDataFn(IntPtr value, out IntPtr data);

        /// <summary>
        /// Slots are pointer-sized, so index 3 is read at byte offset 12 in a 32-bit process or 24
        /// in a 64-bit one.
        /// </summary>
        static T Fn<T>(int index) where T : Delegate
        {
            return Marshal.GetDelegateForFunctionPointer<T>(Marshal.ReadIntPtr(_api, index * IntPtr.Size));
        }

        /// <summary>
        /// A zero status means success. Otherwise the message is read, the status released, and
        /// only then the exception thrown, so the status is not leaked.
        /// </summary>
        static void Check(IntPtr status)
        {
            if (status == IntPtr.Zero) return;
            string text = Marshal.PtrToStringAnsi(_errorMessage(status)) ?? "unknown error";
            _releaseStatus(status);
            throw new InvalidOperationException("ONNX Runtime: " + text);
        }

        public static void Load()
        {
            lock (Sync)
            {
                if (_api != IntPtr.Zero) return;
                // The only Windows library fetched is x86, so a 64-bit process could not load it.
                if (HostOS.IsWindows && IntPtr.Size != 4)
                    throw new PlatformNotSupportedException("The note finder needs the 32-bit game.");
                // On Linux and macOS the extracted file is given the executable bit before it is
                // opened.
                if (!HostOS.IsWindows) FfmpegTool.MakeExecutable(DllPath);
                string error;
                IntPtr module = LibretroCores.Open(DllPath, out error);
                // On Windows, loader error 126 gets a message pointing at the x86 Visual C++
                // runtime; other failures pass the loader text through.
                if (module == IntPtr.Zero)
                    throw new DllNotFoundException(HostOS.IsWindows && error.Contains("error 126")
                        ? "ONNX Runtime needs the Microsoft Visual C++ Redistributable (x86). Get it from aka.ms/vs/17/release/vc_redist.x86.exe"
                        : "ONNX Runtime could not be loaded: " + error);
                IntPtr entry = LibretroCores.Symbol(module, "OrtGetApiBase");
                if (entry == IntPtr.Zero) throw new EntryPointNotFoundException("OrtGetApiBase");
                // OrtGetApiBase returns a struct whose first pointer is GetApi, read at offset 0
                // and called with ApiVersion to get the function table.
                IntPtr api = Marshal.GetDelegateForFunctionPointer<GetApiFn>(
                    Marshal.ReadIntPtr(Marshal.GetDelegateForFunctionPointer<GetApiBaseFn>(entry)(), 0)).Invoke(ApiVersion);
                if (api == IntPtr.Zero) throw new InvalidOperationException("This ONNX Runtime is too old.");
                // _api is set before the Fn calls below, and both status helpers are cached before
                // the first Check uses them.
                _api = api;
                _errorMessage = Fn<GetErrorMessageFn>(2);
                _releaseStatus = Fn<ReleaseFn>(93);
                Check(Fn<CreateEnvFn>(3)(3, "IxbeLia", out _env));
            }
        }

        #endregion

        /// <summary>
        /// Owns a session and a CPU memory description; Dispose releases both but leaves the shared
        /// environment alone.
        /// </summary>
        public sealed class Session : IDisposable
        {
            IntPtr _session;
            IntPtr _memory;

            /// <summary>
            /// Threads below 1 become 1. The options handle is released in the finally whether or
            /// not the session was created, and the memory description Run needs for its input
            /// tensor comes last.
            /// </summary>
            public Session(byte[] model, int threads)
            {
                OnnxRuntime.Load();
                IntPtr options;
                Check(Fn<CreateSessionOptionsFn>(10)(out options));
                try
                {
                    Check(Fn<SetThreadsFn>(24)(options, Math.Max(1, threads)));
                    Check(Fn<SetThreadsFn>(23)(options, 99));
                    Check(Fn<CreateSessionFromArrayFn>(8)(_env, model, (UIntPtr)(uint)model.Length, options, out _session));
                }
                finally { Fn<ReleaseFn>(100)(options); }
                Check(Fn<CreateCpuMemoryInfoFn>(69)(1, 0, out _memory));
            }

            public float[][] Run(string input, float[] data, long[] shape, string[] outputs, out long[][] shapes)
            {
                // Pinning lets the native tensor point straight at data; the finally releases the
                // tensor before freeing the pin, so native code never sees a moved array.
                var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
                IntPtr tensor = IntPtr.Zero;
                IntPtr[] values = new IntPtr[outputs.Length];
                IntPtr inputName = Marshal.StringToHGlobalAnsi(input);
                IntPtr[] names = new IntPtr[outputs.Length];
                try
                {
                    for (int i = 0; i < outputs.Length; i++) names[i] = Marshal.StringToHGlobalAnsi(outputs[i]);
                    // The byte length is the float count times 4; shape is passed unchecked, so
                    // its product has to match data.Length.
                    Check(Fn<CreateTensorFn>(49)(_memory, pin.AddrOfPinnedObject(), (UIntPtr)(uint)(data.Length * 4), shape, (UIntPtr)shape.Length, 1, out tensor));
                    // Native Run fills values; slots it leaves zero are skipped on release.
                    Check(Fn<RunFn>(9)(_session, IntPtr.Zero, new[] { inputName }, new[] { tensor }, (UIntPtr)1, names, (UIntPtr)outputs.Length, values));
                    float[][] result = new float[outputs.Length][];
                    shapes = new long[outputs.Length][];
                    for (int i = 0; i < outputs.Length; i++)
                    {
                        IntPtr info;
                        Check(Fn<GetTypeAndShapeFn>(65)(values[i], out info));
                        try
                        {
                            UIntPtr dimensions;
                            Check(Fn<GetDimensionsCountFn>(61)(info, out dimensions));
                            long[] dims = new long[(uint)dimensions];
                            Check(Fn<GetDimensionsFn>(62)(info, dims, dimensions));
                            shapes[i] = dims;
                            // Element count is the product of the dimensions, e.g. [1, 2, 5] gives
                            // 10; a shape with no dimensions gives 1.
                            long count = 1;
                            foreach (long dim in dims) count *= dim;
                            IntPtr data2;
                            Check(Fn<GetTensorDataFn>(51)(values[i], out data2));
                            result[i] = new float[count];
                            // Copying into a managed array lets the result outlive the output
                            // values released in the finally.
                            Marshal.Copy(data2, result[i], 0, (int)count);
                        }
                        finally { Fn<ReleaseFn>(99)(info); }
                    }
                    return result;
                }
                finally
                {
                    foreach (IntPtr v in values) if (v != IntPtr.Zero) Fn<ReleaseFn>(96)(v);
                    if (tensor != IntPtr.Zero) Fn<ReleaseFn>(96)(tensor);
                    pin.Free();
                    Marshal.FreeHGlobal(inputName);
                    foreach (IntPtr v in names) if (v != IntPtr.Zero) Marshal.FreeHGlobal(v);
                }
            }

            /// <summary>
            /// Handles are zeroed after release, so a second Dispose does nothing.
            /// </summary>
            public void Dispose()
            {
                if (_session != IntPtr.Zero) { Fn<ReleaseFn>(95)(_session); _session = IntPtr.Zero; }
                if (_memory != IntPtr.Zero) { Fn<ReleaseFn>(94)(_memory); _memory = IntPtr.Zero; }
            }
        }
    }
}
