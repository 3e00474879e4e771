using System;
using System.Collections.Generic;
using System.IO;

namespace IxbeLia.Psp
{
	//Opens 7z archives and decodes them with no native library.
	//
	//Reading works from a stream: the file is never read into memory whole, and a header too
	//large for memory turns into an error rather than a crash.
	//
	//7z packs several files into one block of compressed data, so there's no reading a single
	//file out of its archive on its own. Extract decodes each block once and writes its files
	//out as it goes.
	//
	//It decodes stored data and the LZMA and LZMA2 methods, with no filter applied and no
	//encryption. An archive that needs something else is named as the one to extract first.
	internal sealed class SevenZip : IDisposable
	{
		const ulong MethodCopy = 0;
		const ulong MethodLzma2 = 0x21;
		const ulong MethodLzma = 0x030101;

		public sealed class Entry
		{
			public string Name = "";
			public long Size;
			public bool IsDirectory;

			//Where the file's own data starts within the folder's decompressed stream.
			//Several files may share one folder.
			public long Offset;
			public int Folder = -1;
		}

		sealed class Block
		{
			public ulong Method;
			public byte[] Properties;
			public long UnpackSize;
			public long PackPosition;
			public long PackSize;
			public bool Supported;

			//Whether the block carries its own checksum.
			public bool HasDigest;

			//How many files share this block.
			public int Files = 1;
		}

		//A byte reader over the archive's own header.
		sealed class Reader
		{
			public byte[] Data;
			public int At;

			public byte Byte()
			{
				return Data[At++];
			}

			//7z's number encoding: low bits in as many bytes as the top bits say there are after.
			public ulong Number()
			{
				byte first = Byte();
				byte mask = 0x80;
				ulong value = 0;
				for (int i = 0; i < 8; i++)
				{
					if ((first & mask) == 0)
					{
						value |= (ulong)(first & (mask - 1)) << (8 * i);
						return value;
					}

					value |= (ulong)Byte() << (8 * i);
					mask >>= 1;
				}

				return value;
			}

			public int Int()
			{
				ulong n = Number();
				if (n > (ulong)int.MaxValue)
				{
					throw new InvalidDataException("The 7z header is damaged.");
				}

				return (int)n;
			}

			public void Skip(ulong n)
			{
				At += (int)n;
			}

			//Flags packed eight to a byte, most significant first.
			public bool[] Bits(int count)
			{
				bool[] flags = new bool[count];
				int mask = 0;
				int cached = 0;
				for (int i = 0; i < count; i++)
				{
					if (mask == 0)
					{
						cached = Byte();
						mask = 0x80;
					}

					flags[i] = (cached & mask) != 0;
					mask >>= 1;
				}
				return flags;
			}

			//A leading byte says whether every flag is set; if it doesn't, the flags follow.
			public bool[] OptionalBits(int count)
			{
				if (Byte() == 0)
				{
					return Bits(count);
				}

				bool[] all = new bool[count];
				for (int i = 0; i < count; i++)
				{
					all[i] = true;
				}
				return all;
			}
		}
		readonly System.IO.FileStream _file;
		readonly List<Block> _blocks = new List<Block>();

		//Six bytes to read from the head of the file: is this a 7z archive at all?
		public static bool IsSevenZip(byte[] head)
		{
			return head.Length >= 6 &&
			       head[0] == '7' && head[1] == 'z' && head[2] == 0xBC && head[3] == 0xAF && head[4] == 0x27 && head[5] == 0x1C;
		}
		long _packStart;
		long[] _packSizes = new long[0];
		long[] _subSizes;

		//The files the archive holds.
		public readonly List<Entry> Entries = new List<Entry>();

		//Opens the archive at the path, read a piece at a time.
		public SevenZip(string path)
		{
			_file = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read, 65536);
			try
			{

			//The 7z container begins with the base header and is followed by the offset and length
			//of the header that places everything inside it.
			byte[] container = new byte[32];
			if (_file.Read(container, 0, 32) != 32 || !IsSevenZip(container))
			{
				throw new InvalidDataException("That isn't a 7z archive.");
			}

			long headerOffset = BitConverter.ToInt64(container, 12);
			long headerLength = BitConverter.ToInt64(container, 20);
			if (headerLength == 0)
			{
				//An empty archive carries no file table.
				return;
			}
			if (headerOffset < 0 || headerLength < 0 || headerLength > 256L << 20 || 32 + headerOffset + headerLength > _file.Length)
			{
				throw new InvalidDataException("The 7z archive is cut short.");
			}

			byte[] header = new byte[headerLength];
			_file.Position = 32 + headerOffset;
			ReadAll(header);

			Parse(header);
			}
			catch
			{
				_file.Dispose();
				throw;
			}
		}

		public void Dispose()
		{
			_file.Dispose();
		}

		void ReadAll(byte[] into)
		{
			int at = 0;
			while (at < into.Length)
			{
				int got = _file.Read(into, at, into.Length - at);
				if (got <= 0)
				{
					throw new EndOfStreamException("The 7z archive is cut short.");
				}
				at += got;
			}
		}

		//The header: either packed away or plain, holding the archive properties, the packed
		//streams and the files.
		void Parse(byte[] header)
		{
			Reader r = new Reader();
			r.Data = header;

			byte id = r.Byte();
			while (id == 0x17)
			{
				//The table is packed away: unpack its own header, and read that instead.
				ReadStreams(r);
				if (_blocks.Count == 0)
				{
					throw new InvalidDataException("The 7z header is damaged.");
				}
				Block block = _blocks[0];
				using (MemoryStream decoded = new MemoryStream())
				{
					Decode(block, delegate(byte[] data, int offset, int count)
					{
						decoded.Write(data, offset, count);
						return true;
					});
					r = new Reader { Data = decoded.ToArray() };
				}

				_blocks.Clear();
				_subSizes = null;
				id = r.Byte();
			}

			if (id != 0x01)
			{
				throw new InvalidDataException("The 7z header is damaged.");
			}

			id = r.Byte();
			if (id == 0x02)
			{
				//Archive properties: a list the reader doesn't look at.
				while (r.Byte() != 0)
				{
					r.Skip(r.Number());
				}
				id = r.Byte();
			}
			if (id == 0x03)
			{
				throw new InvalidDataException("This kind of 7z archive isn't supported.");
			}
			if (id == 0x04)
			{
				ReadStreams(r);
				id = r.Byte();
			}
			if (id == 0x05)
			{
				ReadFiles(r);
			}
		}

		//How the packed data is laid out, and how to unpack it.
		void ReadStreams(Reader r)
		{
			byte id = r.Byte();
			if (id == 0x06)
			{
				_packStart = 32 + (long)r.Number();
				int streams = r.Int();
				_packSizes = new long[streams];

				id = r.Byte();
				while (id != 0)
				{
					if (id == 0x09)
					{
						for (int i = 0; i < streams; i++)
						{
							_packSizes[i] = (long)r.Number();
						}
					}
					else if (id == 0x0A)
					{
						SkipDigests(r, streams);
					}
					else
					{
						throw new InvalidDataException("The 7z header is damaged.");
					}
					id = r.Byte();
				}
				id = r.Byte();
			}
			if (id == 0x07)
			{
				ReadBlocks(r);
				id = r.Byte();
			}
			if (id == 0x08)
			{
				ReadSubStreams(r);
				id = r.Byte();
			}
			if (id != 0x00)
			{
				throw new InvalidDataException("The 7z header is damaged.");
			}
		}

		//Methods, properties, sizes of each block.
		void ReadBlocks(Reader r)
		{
			if (r.Byte() != 0x0B)
			{
				throw new InvalidDataException("The 7z header is damaged.");
			}
			int blocks = r.Int();
			if (r.Byte() != 0)
			{
				throw new InvalidDataException("This kind of 7z archive isn't supported.");
			}

			long packed = _packStart;
			int streamsUsed = 0;
			int[] usedBy = new int[blocks];
			_blocks.Clear();

			for (int i = 0; i < blocks; i++)
			{
				Block block = new Block();

				//A folder is usually one coder, but it can chain several. Only a single coder with
				//one input and one output is kept. The pack streams it reads are taken from below.
				int coders = r.Int();
				int inStreams = 0;
				int outStreams = 0;
				for (int c = 0; c < coders; c++)
				{
					byte flags = r.Byte();
					int idLength = flags & 0x0F;
					ulong methodId = 0;
					for (int j = 0; j < idLength; j++)
					{
						methodId = (methodId << 8) | r.Byte();
					}
					int ins = 1;
					int outs = 1;
					if ((flags & 0x10) != 0)
					{
						ins = r.Int();
						outs = r.Int();
					}
					byte[] props = null;
					if ((flags & 0x20) != 0)
					{
						props = new byte[r.Int()];
						Array.Copy(r.Data, r.At, props, 0, props.Length);
						r.At += props.Length;
					}
					inStreams += ins;
					outStreams += outs;
					block.Method = methodId;
					block.Properties = props;
				}
				block.Supported = coders == 1 && inStreams == 1 && outStreams == 1 &&
				                  (block.Method == MethodCopy || block.Method == MethodLzma || block.Method == MethodLzma2);
				//The bind pairs between coders: read past.
				for (int bind = 0; bind < outStreams - 1; bind++)
				{
					r.Number();
					r.Number();
				}
				int packStreams = inStreams - (outStreams - 1);
				if (packStreams > 1)
				{
					//Several packed streams per folder: their indices are read past.
					for (int s = 0; s < packStreams; s++)
					{
						r.Number();
					}
				}

				block.PackPosition = packed;
				for (int s = 0; s < packStreams && streamsUsed < _packSizes.Length; s++)
				{
					if (s == 0)
					{
						block.PackSize = _packSizes[streamsUsed];
					}
					packed += _packSizes[streamsUsed++];
				}
				usedBy[i] = outStreams;
				_blocks.Add(block);
			}

			if (r.Byte() != 0x0C)
			{
				throw new InvalidDataException("The 7z header is damaged.");
			}
			for (int i = 0; i < blocks; i++)
			{
				for (int outs = 0; outs < usedBy[i]; outs++)
				{
					long size = (long)r.Number();
					//Only the last stream out of a folder is the folder's own size.
					_blocks[i].UnpackSize = size;
				}
			}
			for (byte id = r.Byte(); id != 0; id = r.Byte())
			{
				if (id == 0x0A)
				{
					bool[] defined = r.OptionalBits(blocks);
					for (int b = 0; b < blocks; b++)
					{
						_blocks[b].HasDigest = defined[b];
						if (defined[b])
						{
							r.At += 4;
						}
					}
				}
				else
				{
					throw new InvalidDataException("The 7z header is damaged.");
				}
			}
		}

		//How many files each block holds, and each of their sizes.
		void ReadSubStreams(Reader r)
		{
			byte id = r.Byte();
			if (id == 0x0D)
			{
				for (int i = 0; i < _blocks.Count; i++)
				{
					_blocks[i].Files = r.Int();
				}
				id = r.Byte();
			}

			List<long> sizes = new List<long>();
			for (int i = 0; i < _blocks.Count; i++)
			{
				if (_blocks[i].Files == 0)
				{
					continue;
				}
				long remaining = _blocks[i].UnpackSize;
				for (int j = 0; j < _blocks[i].Files - 1; j++)
				{
					long size = id == 0x09 ? (long)r.Number() : 0;
					sizes.Add(size);
					remaining -= size;
				}
				sizes.Add(remaining);
			}

			if (id == 0x09)
			{
				id = r.Byte();
			}
			while (id != 0)
			{
				if (id == 0x0A)
				{
					int withoutSize = 0;
					for (int i = 0; i < _blocks.Count; i++)
					{
						if (_blocks[i].Files != 1 || !_blocks[i].HasDigest)
						{
							withoutSize += _blocks[i].Files;
						}
					}
					SkipDigests(r, withoutSize);
				}
				else
				{
					throw new InvalidDataException("The 7z header is damaged.");
				}
				id = r.Byte();
			}

			_subSizes = sizes.ToArray();
		}

		//Checksums aren't checked here: they're read past.
		static void SkipDigests(Reader r, int count)
		{
			bool[] defined = r.OptionalBits(count);
			for (int i = 0; i < defined.Length; i++)
			{
				if (defined[i])
				{
					r.At += 4;
				}
			}
		}

		//The names. 7z keeps them in one block of NUL-terminated UTF-16, under empty-stream markers
		//that separate the directories from the files.
		void ReadFiles(Reader r)
		{
			int fileCount = r.Int();
			Entry[] entries = new Entry[fileCount];
			for (int i = 0; i < fileCount; i++)
			{
				entries[i] = new Entry();
			}
			bool[] isEmpty = new bool[fileCount];
			bool[] isEmptyFile = null;
			int emptyCount = 0;

			while (true)
			{
				int property = (int)r.Number();
				if (property == 0)
				{
					break;
				}
				ulong size = r.Number();
				int end = r.At + (int)size;

				if (property == 0x0E)
				{
					isEmpty = r.Bits(fileCount);
					for (int i = 0; i < fileCount; i++)
					{
						emptyCount += isEmpty[i] ? 1 : 0;
					}
				}
				else if (property == 0x0F)
				{
					isEmptyFile = r.Bits(emptyCount);
				}
				else if (property == 0x11)
				{
					if (r.Byte() != 0)
					{
						throw new InvalidDataException("This kind of 7z archive isn't supported.");
					}
					for (int i = 0; i < fileCount; i++)
					{
						int start = r.At;
						while (r.Data[r.At] != 0 || r.Data[r.At + 1] != 0)
						{
							r.At += 2;
						}
						entries[i].Name = System.Text.Encoding.Unicode.GetString(r.Data, start, r.At - start);
						r.At += 2;
					}
				}

				r.At = end;
			}

			int folder = 0;
			int usedInFolder = 0;
			long offsetInFolder = 0;
			int subIndex = 0;
			int emptySeen = 0;
			for (int i = 0; i < fileCount; i++)
			{
				Entry entry = entries[i];
				if (isEmpty[i])
				{
					//A stream that only carries a directory's name, or nothing at all.
					entry.IsDirectory = isEmptyFile == null || !isEmptyFile[emptySeen];
					emptySeen++;
					Entries.Add(entry);
					continue;
				}

				while (folder < _blocks.Count && usedInFolder >= _blocks[folder].Files)
				{
					folder++;
					usedInFolder = 0;
					offsetInFolder = 0;
				}
				if (folder >= _blocks.Count)
				{
					throw new InvalidDataException("The 7z header is damaged.");
				}

				entry.Size = _subSizes != null ? _subSizes[subIndex] : _blocks[folder].UnpackSize;
				subIndex++;
				entry.Folder = folder;
				entry.Offset = offsetInFolder;
				offsetInFolder += entry.Size;

				usedInFolder++;
				Entries.Add(entry);
			}
		}

		//Writes the files out, asking for each one's path as it comes up. A block's data is read
		//and decoded once for all of the files it holds.
		public void Extract(Func<Entry, string> target, Action<float> progress)
		{
			//Progress is counted against the decoded size of the blocks, so a folder's earlier
			//part counts toward the ones after it.
			Dictionary<int, List<KeyValuePair<Entry, string>>> byFolder = new Dictionary<int, List<KeyValuePair<Entry, string>>>();
			foreach (Entry entry in Entries)
			{
				if (entry.IsDirectory)
				{
					continue;
				}
				string path = target(entry);
				if (path == null)
				{
					continue;
				}
				if (entry.Folder < 0 || entry.Size == 0)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllBytes(path, new byte[0]);
					continue;
				}
				List<KeyValuePair<Entry, string>> list;
				if (!byFolder.TryGetValue(entry.Folder, out list))
				{
					byFolder[entry.Folder] = list = new List<KeyValuePair<Entry, string>>();
				}
				list.Add(new KeyValuePair<Entry, string>(entry, path));
			}

			long total = 0;
			foreach (KeyValuePair<int, List<KeyValuePair<Entry, string>>> folder in byFolder)
			{
				long end = 0;
				foreach (KeyValuePair<Entry, string> entry in folder.Value)
				{
					end = Math.Max(end, entry.Key.Offset + entry.Key.Size);
				}
				total += end;
			}

			long before = 0;
			foreach (KeyValuePair<int, List<KeyValuePair<Entry, string>>> folder in byFolder)
			{
				folder.Value.Sort(delegate(KeyValuePair<Entry, string> a, KeyValuePair<Entry, string> b)
				{
					return a.Key.Offset.CompareTo(b.Key.Offset);
				});
				before += ExtractBlock(_blocks[folder.Key], folder.Value, before, total, progress);
			}
		}

		//Decodes one block and hands each file its own bytes, in order.
		long ExtractBlock(Block block, List<KeyValuePair<Entry, string>> files, long before, long total, Action<float> progress)
		{
			int next = 0;
			string tmp = null;
			FileStream output = null;
			long at = 0;

			try
			{
				Decode(block, delegate(byte[] data, int offset, int count)
				{
					while (count > 0 && next < files.Count)
					{
						Entry entry = files[next].Key;
						if (at < entry.Offset)
						{
							int skip = (int)Math.Min(count, entry.Offset - at);
							at += skip;
							offset += skip;
							count -= skip;
							continue;
						}

						if (output == null)
						{
							Directory.CreateDirectory(Path.GetDirectoryName(files[next].Value));
							tmp = files[next].Value + ".tmp";
							output = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None, 65536);
						}
						int len = (int)Math.Min(count, entry.Offset + entry.Size - at);
						output.Write(data, offset, len);
						at += len;
						offset += len;
						count -= len;

						if (at >= entry.Offset + entry.Size)
						{
							output.Dispose();
							output = null;
							string path = files[next].Value;
							if (File.Exists(path))
							{
								File.Delete(path);
							}
							File.Move(tmp, path);
							next++;
						}
					}
					at += count;
					if (progress != null)
					{
						progress(total > 0 ? Math.Min(1f, (float)(before + at) / total) : 1f);
					}
					return next < files.Count;
				});

				if (next < files.Count)
				{
					throw new InvalidDataException("The 7z archive ended too soon.");
				}
			}
			finally
			{
				if (output != null)
				{
					output.Dispose();
				}
				if (tmp != null && File.Exists(tmp))
				{
					File.Delete(tmp);
				}
			}

			return at;
		}

		delegate bool Output(byte[] data, int offset, int count);

		//The packed bytes, decompressed through whichever method the block uses, handed on in order.
		void Decode(Block block, Output output)
		{
			if (!block.Supported)
			{
				throw new NotSupportedException("That 7z archive uses a method or a password that isn't supported: extract it first.");
			}

			_file.Position = block.PackPosition;
			if (block.Method == MethodCopy)
			{
				byte[] buffer = new byte[1 << 20];
				long left = block.PackSize;
				while (left > 0)
				{
					int got = _file.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
					if (got <= 0)
					{
						throw new EndOfStreamException("The 7z archive is cut short.");
					}
					left -= got;

					if (!output(buffer, 0, got))
					{
						return;
					}
				}
				return;
			}

			if (block.Properties == null || block.Properties.Length < 1)
			{
				throw new InvalidDataException("The 7z header is damaged.");
			}

			Lzma lzma = new Lzma(_file, output);
			if (block.Method == MethodLzma)
			{
				if (block.Properties.Length < 5)
				{
					throw new InvalidDataException("The 7z header is damaged.");
				}
				lzma.DecodeLzma(block.Properties, block.UnpackSize);
			}
			else
			{
				lzma.DecodeLzma2(block.Properties[0], block.UnpackSize);
			}
		}
		sealed class Lzma
		{
			const int NumStates = 12;
			const int PosStates = 16;

			//The coder's probability table is one array: the bit models laid end to end.
			const int IsMatch = 0;
			const int IsRep = IsMatch + NumStates * PosStates;
			const int IsRepG0 = IsRep + NumStates;
			const int IsRepG1 = IsRepG0 + NumStates;
			const int IsRepG2 = IsRepG1 + NumStates;
			const int IsRep0Long = IsRepG2 + NumStates;
			const int PosSlot = IsRep0Long + NumStates * PosStates;
			const int PosDecoders = PosSlot + (1 << 6) * 4;
			const int Align = PosDecoders + 115;
			const int LenCoder = Align + (1 << 4);
			const int LenSize = 514;
			const int RepLenCoder = LenCoder + LenSize;
			const int Literal = RepLenCoder + LenSize;
			//Offsets within a length coder: two choice bits, then the low, mid and high trees.
			const int LowOffset = 2;
			const int MidOffset = LowOffset + (1 << 3) * PosStates;
			const int HighOffset = MidOffset + (1 << 3) * PosStates;

			Stream _source = null;
			Output _output = null;

			byte[] _in = new byte[1 << 16];
			int _inAt = 0;
			int _inEnd = 0;
			bool _refill = true;

			uint _range = 0;
			uint _code = 0;

			ushort[] _probs;
			int _lc;
			int _lp;
			int _pb;

			//The window the decoder looks back through: one buffer, wrapped around.
			byte[] _dict;
			int _dictPos;
			int _flushed;
			long _valid;
			long _processed;

			int _state;
			uint _rep0;
			uint _rep1;
			uint _rep2;
			uint _rep3;

			bool _stopped;

			//Flushed out once it's this far past what's gone, so the output keeps moving through
			//a large file rather than piling it all up at the end.
			const int FlushEvery = 1 << 20;

			public Lzma(Stream source, Output output)
			{
				_source = source;
				_output = output;
			}

			void Dictionary(long size)
			{
				if (size > 1610612736)
				{
					throw new NotSupportedException("That 7z archive needs too much memory to open here: extract it first.");
				}
				int bytes = (int)Math.Max(size, 1 << 16);
				try
				{
					_dict = new byte[bytes];
				}
				catch (OutOfMemoryException)
				{
					throw new NotSupportedException("That 7z archive needs more memory than there is free: extract it first.");
				}
			}

			//Works out how wide the literal coder's tables are from the properties value, and sizes
			//the probability table to match.
			void Properties(int b)
			{
				if (b >= 9 * 5 * 5)
				{
					throw new InvalidDataException("The compressed data is damaged.");
				}
				_lc = b % 9;
				b /= 9;
				_lp = b % 5;
				_pb = b / 5;

				int tables = Literal + (768 << (_lc + _lp));
				if (_probs == null || _probs.Length != tables)
				{
					_probs = new ushort[tables];
				}
			}

			void ResetState()
			{
				for (int i = 0; i < _probs.Length; i++)
				{
					_probs[i] = 1024;
				}
				_state = 0;
				_rep0 = _rep1 = _rep2 = _rep3 = 0;
				_processed = 0;
			}

			//Take a byte from the source, refilling the buffer when it runs out.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			byte Next()
			{
				if (_inAt == _inEnd)
				{
					Fill();
				}
				return _in[_inAt++];
			}

			void Fill()
			{
				if (!_refill)
				{
					//A chunk holds no more than was asked for, and a range coder never reads past
					//what that holds, so running out here means the data was damaged.
					throw new InvalidDataException("The compressed data is damaged.");
				}
				_inEnd = _source.Read(_in, 0, _in.Length);
				_inAt = 0;
				if (_inEnd <= 0)
				{
					_inEnd = 0;
					throw new EndOfStreamException("The 7z archive is cut short.");
				}
			}

			void InitRange()
			{
				if (Next() != 0)
				{
					throw new InvalidDataException("The compressed data is damaged.");
				}
				_range = 0xFFFFFFFF;
				_code = 0;
				for (int i = 0; i < 4; i++)
				{
					_code = (_code << 8) | Next();
				}
			}

			//Plain LZMA: one stream, start to end.
			public void DecodeLzma(byte[] properties, long size)
			{
				Properties(properties[0]);
				Dictionary(BitConverter.ToUInt32(properties, 1));
				ResetState();
				InitRange();
				Run(size);
				Flush();
			}

			//LZMA2 is a run of chunks, each starting at a control byte.
			public void DecodeLzma2(byte property, long size)
			{
				int bits = property & 0x3F;
				if (bits > 40)
				{
					throw new InvalidDataException("The compressed data is damaged.");
				}
				long window = bits == 40 ? 0xFFFFFFFFL : (2L | (bits & 1)) << (bits / 2 + 11);
				Dictionary(Math.Min(window, Math.Max(size, 1)));

				_refill = true;
				byte[] rawBuffer = new byte[1 << 16];
				byte[] pack = new byte[1 << 16];
				byte[] old = _in;
				int bufferedAt = 0;
				int bufferedEnd = 0;

				int Byte()
				{
					if (bufferedAt == bufferedEnd)
					{
						bufferedEnd = _source.Read(old, 0, old.Length);
						bufferedAt = 0;
						if (bufferedEnd <= 0)
						{
							bufferedEnd = 0;
							throw new EndOfStreamException("The 7z archive is cut short.");
						}
					}
					return old[bufferedAt++];
				}

				void Bytes(byte[] into, int count)
				{
					int at = 0;
					while (at < count)
					{
						if (bufferedAt == bufferedEnd)
						{
							into[at++] = (byte)Byte();
							continue;
						}
						int take = Math.Min(count - at, bufferedEnd - bufferedAt);
						Buffer.BlockCopy(old, bufferedAt, into, at, take);
						bufferedAt += take;
						at += take;
					}
				}

				long left = size;
				bool needProps = true;
				_refill = false;

				while (left > 0 && !_stopped)
				{
					int control = Byte();
					if (control == 0)
					{
						break;
					}

					if (control < 0x80)
					{
						//Stored as-is; 1 starts a new dictionary first.
						if (control > 2)
						{
							throw new InvalidDataException("The compressed data is damaged.");
						}
						int unpack = (Byte() << 8 | Byte()) + 1;

						if (control == 1)
						{
							_valid = 0;
						}
						Bytes(rawBuffer, unpack);
						PutRaw(rawBuffer, unpack);
						left -= unpack;
						continue;
					}

					//A packed chunk: how many bytes it decodes to, and how many packed bytes
					//carry them.
					int unpackSize = ((control & 0x1F) << 16 | Byte() << 8 | Byte()) + 1;
					int packSize = (Byte() << 8 | Byte()) + 1;

					//Bits 5 and 6 say what to reset: the state, the properties with it, or the
					//dictionary with both.
					int resetWhat = control >> 5 & 3;
					if (resetWhat == 3)
					{
						_valid = 0;
					}
					if (resetWhat >= 2)
					{
						Properties(Byte());
						needProps = false;
					}
					if (needProps)
					{
						throw new InvalidDataException("The compressed data is damaged.");
					}
					if (resetWhat >= 1)
					{
						ResetState();
					}
					Bytes(pack, packSize);
					_in = pack;
					_inAt = 0;
					_inEnd = packSize;
					InitRange();

					Run(unpackSize);
					left -= unpackSize;
				}

				Flush();
			}

			//Bytes that weren't packed at all go straight into the window.
			void PutRaw(byte[] data, int count)
			{
				for (int i = 0; i < count; i++)
				{
					_dict[_dictPos++] = data[i];
					if (_dictPos == _dict.Length)
					{
						Flush();
						_dictPos = 0;
						_flushed = 0;
					}
				}
				_valid = Math.Min(_valid + count, _dict.Length);
				_processed += count;
			}

			void Flush()
			{
				if (_dictPos > _flushed && !_stopped)
				{
					if (!_output(_dict, _flushed, _dictPos - _flushed))
					{
						_stopped = true;
					}
				}
				_flushed = _dictPos;
			}

			//The probability coder: one adaptive bit.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
			unsafe uint Bit(ushort* p)
			{
				uint probability = *p;
				uint bound = (_range >> 11) * probability;

				uint bit;
				if (_code < bound)
				{
					_range = bound;
					*p = (ushort)(probability + ((2048 - probability) >> 5));
					bit = 0;
				}
				else
				{
					_range -= bound;
					_code -= bound;
					*p = (ushort)(probability - (probability >> 5));
					bit = 1;
				}

				//Renormalise: one byte at a time.
				if (_range < 1 << 24)
				{
					_range <<= 8;
					_code = (_code << 8) | Next();
				}
				return bit;
			}

			//An array read as a tree: each bit decides which of the next pair to look at next,
			//and the leaves are its own numbers.
			unsafe uint Tree(ushort* probs, int bits)
			{
				uint node = 1;
				for (int i = 0; i < bits; i++)
				{
					node = (node << 1) + Bit(probs + node);
				}
				return node - (1u << bits);
			}

			//The same as `Tree`, but filling the leaves in reverse instead.
			unsafe uint ReverseTree(ushort* probs, int bits)
			{
				uint node = 1;
				uint symbol = 0;
				for (int i = 0; i < bits; i++)
				{
					uint bit = Bit(probs + node);
					node = (node << 1) + bit;
					symbol |= bit << i;
				}
				return symbol;
			}

			//Bits with no probability at all: half of the range each.
			uint Direct(int bits)
			{
				uint result = 0;
				for (; bits > 0; bits--)
				{
					_range >>= 1;
					_code -= _range;
					uint t = 0u - (_code >> 31);
					_code += _range & t;

					if (_range < 1 << 24)
					{
						_range <<= 8;
						_code = (_code << 8) | Next();
					}
					result = (result << 1) + t + 1;
				}
				return result;
			}

			//A length: a choice of three coders - short, middle and long - each as small a tree as
			//its own values need at the most.
			unsafe uint Length(ushort* coder, uint posState)
			{
				if (Bit(coder) == 0)
				{
					return Tree(coder + LowOffset + (posState << 3), 3);
				}
				if (Bit(coder + 1) == 0)
				{
					return 8 + Tree(coder + MidOffset + (posState << 3), 3);
				}
				return 16 + Tree(coder + HighOffset, 8);
			}

			//The decoder proper: literals, matches and repeats, until enough bytes are out or the
			//stream says the block is done.
			unsafe void Run(long size)
			{
				int dictSize = _dict.Length;
				uint posMask = (1u << _pb) - 1;
				uint symbolMask = (1u << _lp) - 1;
				int lc = _lc;

				fixed (ushort* probsFixed = _probs)
				fixed (byte* window = _dict)
				{
					int pos = _dictPos;
					int state = _state;
					long processed = _processed;
					long valid = _valid;
					uint r0 = _rep0;
					uint r1 = _rep1;
					uint r2 = _rep2;
					uint r3 = _rep3;

					while (size > 0 && !_stopped)
					{
						uint posState = (uint)processed & posMask;
						if (Bit(probsFixed + IsMatch + (state << 4) + posState) == 0)
						{
							//A literal: the coder picks a model by the position and by the top
							//bits of the previous byte.
							uint previous = valid != 0 ? window[(pos == 0 ? dictSize : pos) - 1] : 0u;
							ushort* probs = probsFixed + Literal + 768 * ((((uint)processed & symbolMask) << lc) + (previous >> (8 - lc)));

							uint symbol = 1;
							if (state >= 7)
							{
								//After a match, the byte at the match distance guides the tree
								//until a bit differs from it.
								int back = pos - (int)r0 - 1;
								uint matchByte = window[back < 0 ? back + dictSize : back];
								do
								{
									uint matchBit = (matchByte >> 7) & 1;
									matchByte <<= 1;
									uint bit = Bit(probs + ((1 + matchBit) << 8) + symbol);
									symbol = (symbol << 1) | bit;
									if (matchBit != bit)
									{
										break;
									}
								} while (symbol < 0x100);
							}
							while (symbol < 0x100)
							{
								symbol = (symbol << 1) | Bit(probs + symbol);
							}

							window[pos++] = (byte)symbol;
							state = state < 4 ? 0 : state < 10 ? state - 3 : state - 6;
							processed++;
							size--;

							if (valid < dictSize)
							{
								valid++;
							}
						}
						else
						{
							//A match or a repeat of an earlier match's distance.
							uint length;
							if (Bit(probsFixed + IsRep + state) == 0)
							{
								r3 = r2;
								r2 = r1;
								r1 = r0;
								length = Length(probsFixed + LenCoder, posState);
								state = state < 7 ? 7 : 10;

								uint lenToPosState = length < 4 ? length : 3;
								uint posSlot = Tree(probsFixed + PosSlot + (lenToPosState << 6), 6);
								if (posSlot < 4)
								{
									//Slots 0 to 3 are the distance itself.
									r0 = posSlot;
								}
								else
								{
									//Slots of 4 or more carry a footer whose width and shape the slot
									//name off: two slots share a width, the lower bit of that pair
									//being the top bit of the footer.
									int footerBits = (int)((posSlot >> 1) - 1);
									r0 = (2u | (posSlot & 1)) << footerBits;
									if (posSlot < 14)
									{
										//Short footers ride in a tree keyed by the same slot.
										r0 += ReverseTree(probsFixed + PosDecoders + r0 - posSlot, footerBits);
									}
									else
									{
										//Long ones split in two: the top of the footer has no
										//probability at all, and the bottom four bits do.
										r0 += Direct(footerBits - 4) << 4;
										r0 += ReverseTree(probsFixed + Align, 4);
									}

									if (r0 == 0xFFFFFFFF)
									{
										//An end marker: a footer nothing else can carry.
										break;
									}
								}
							}
							else
							{
								if (valid == 0)
								{
									throw new InvalidDataException("The compressed data is damaged.");
								}

								if (Bit(probsFixed + IsRepG0 + state) == 0)
								{
									if (Bit(probsFixed + IsRep0Long + (state << 4) + posState) == 0)
									{
										//Repeats a single byte, from the same distance as last time.
										state = state < 7 ? 9 : 11;
										int back = pos - (int)r0 - 1;
										window[pos] = window[back < 0 ? back + dictSize : back];
										pos++;
										processed++;
										size--;
										if (valid < dictSize)
										{
											valid++;
										}
										if (pos == dictSize)
										{
											_dictPos = pos;
											Flush();
											pos = 0;
											_dictPos = 0;
											_flushed = 0;
										}
										continue;
									}
								}
								else
								{
									uint distance;
									if (Bit(probsFixed + IsRepG1 + state) == 0)
									{
										distance = r1;
									}
									else
									{
										if (Bit(probsFixed + IsRepG2 + state) == 0)
										{
											distance = r2;
										}
										else
										{
											distance = r3;
											r3 = r2;
										}
										r2 = r1;
									}
									r1 = r0;
									r0 = distance;
								}
								length = Length(probsFixed + RepLenCoder, posState);
								state = state < 7 ? 8 : 11;
							}

							//Copy `length + 2` bytes from `r0` back. The distance is checked against
							//how far back there is to look before a byte of it is read; a bad one is
							//damaged data.
							if (r0 >= (uint)valid)
							{
								throw new InvalidDataException("The compressed data is damaged.");
							}

							int count = (int)Math.Min(length + 2, size);
							int fromPos = pos - (int)r0 - 1;
							if (fromPos < 0)
							{
								fromPos += dictSize;
							}
							size -= count;
							processed += count;
							valid = Math.Min(valid + count, (long)dictSize);

							//A copy can wrap around the end of the window; it's done in runs that
							//stop at either end.
							while (count > 0)
							{
								int chunk = Math.Min(count, Math.Min(dictSize - pos, dictSize - fromPos));
								byte* to = window + pos;
								byte* from = window + fromPos;
								for (int i = 0; i < chunk; i++)
								{
									to[i] = from[i];
								}
								pos += chunk;
								fromPos += chunk;
								count -= chunk;
								if (fromPos == dictSize)
								{
									fromPos = 0;
								}

								if (pos == dictSize)
								{
									_dictPos = pos;
									Flush();
									pos = 0;
									_dictPos = 0;
									_flushed = 0;
								}
							}
						}

						if (pos == dictSize)
						{
							_dictPos = pos;
							Flush();
							pos = 0;
							_dictPos = 0;
							_flushed = 0;
						}
						else if (pos - _flushed >= FlushEvery)
						{
							_dictPos = pos;
							Flush();
						}
					}

					//Whatever's still in the window is the tail of the part just decoded.
					_dictPos = pos;
					_state = state;
					_processed = processed;
					_valid = valid;
					_rep0 = r0;
					_rep1 = r1;
					_rep2 = r2;
					_rep3 = r3;
				}
			}
		}
	}
}
