using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IxbeLia.ChatImages;
using IxbeLia.Core;

namespace IxbeLia.Transfer
{
    /// <summary>What an upload gives back: the code that fetches the file again ("isaf:" and the picture ids joined by dots) and what deletes the pictures.</summary>
    public sealed class ImageTransferResult
    {
        public string Code;
        public string[] DeleteHashes;
    }

    /// <summary>A file fetched back: its bytes and the name it was sent with.</summary>
    public sealed class ImageTransferFile
    {
        public byte[] Data;
        public string Name;
    }

    /// <summary>
    /// Any file carried by picture hosting: cut into pieces of at most 3 MB, each piece written into the
    /// red, green and blue of a PNG (lossless, so every byte comes back), uploaded, and fetched back by id.
    /// Each picture starts with a mark, its place, the piece count, the piece's length and the file name.
    /// </summary>
    public static class ImageTransfer
    {
        private const int Piece = 3 * 1024 * 1024;
        private const int Width = 1024;
        private const int MaxPicture = 64 * 1024 * 1024;
        private static readonly byte[] Mark = Encoding.ASCII.GetBytes("ISAF");

        /// <summary>Where a picture is fetched from by its id (the id and ".png" follow).</summary>
        [Setting("ImageTransferHost")]
        public static string ImageHost = "https://i.imgur.com/";

        public static ImageTransferResult Upload(byte[] data, string name, Action<float> progress, Func<bool> cancelled)
        {
            int count = Math.Max(1, (data.Length + Piece - 1) / Piece);
            var ids = new string[count];
            var deletes = new string[count];
            for (int i = 0; i < count; i++)
            {
                int start = i * Piece, length = Math.Min(Piece, data.Length - start);
                byte[] png = ToPicture(Frame(data, start, length, i, count, name));
                int at = i;
                ImgurClient.Upload sent = ImgurClient.Send(png, "ixbelia.png", "image/png", p => progress?.Invoke((at + p) / count), cancelled);
                ids[i] = sent.Id;
                deletes[i] = sent.DeleteHash;
            }
            progress?.Invoke(1f);
            return new ImageTransferResult { Code = "isaf:" + string.Join(".", ids), DeleteHashes = deletes };
        }

        public static ImageTransferFile Download(string code, Action<float> progress, Func<bool> cancelled)
        {
            if (code == null || !code.StartsWith("isaf:"))
                throw new InvalidDataException("not a file code");
            string[] ids = code.Substring(5).Split('.');
            var pieces = new byte[ids.Length][];
            string name = null;
            for (int i = 0; i < ids.Length; i++)
            {
                byte[] png = ImgurClient.Download(ImageHost + ids[i] + ".png", MaxPicture, cancelled, "image/png");
                byte[] framed = FromPicture(png);
                int index = Unframe(framed, out int count, out string pieceName, out byte[] piece);
                if (count != ids.Length || index != i)
                    throw new InvalidDataException("the pictures are out of order");
                pieces[i] = piece;
                name = name ?? pieceName;
                progress?.Invoke((i + 1f) / ids.Length);
            }
            var all = new MemoryStream();
            foreach (byte[] piece in pieces)
                all.Write(piece, 0, piece.Length);
            return new ImageTransferFile { Data = all.ToArray(), Name = name };
        }

        private static byte[] Frame(byte[] data, int start, int length, int index, int count, string name)
        {
            byte[] nameBytes = Encoding.UTF8.GetBytes(name ?? "");
            var s = new MemoryStream();
            var w = new BinaryWriter(s);
            w.Write(Mark);
            w.Write(index);
            w.Write(count);
            w.Write(length);
            w.Write((ushort)nameBytes.Length);
            w.Write(nameBytes);
            w.Write(data, start, length);
            return s.ToArray();
        }

        private static int Unframe(byte[] framed, out int count, out string name, out byte[] piece)
        {
            var r = new BinaryReader(new MemoryStream(framed));
            byte[] mark = r.ReadBytes(4);
            if (Encoding.ASCII.GetString(mark) != "ISAF")
                throw new InvalidDataException("the picture carries no file");
            int index = r.ReadInt32();
            count = r.ReadInt32();
            int length = r.ReadInt32();
            name = Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16()));
            piece = r.ReadBytes(length);
            if (piece.Length != length)
                throw new InvalidDataException("the picture is cut short");
            return index;
        }

        /// <summary>Three bytes a pixel, row by row, in a picture 1024 pixels wide (narrower for little data).</summary>
        private static byte[] ToPicture(byte[] bytes)
        {
            int pixels = (bytes.Length + 2) / 3;
            int w = Math.Max(1, Math.Min(Width, pixels)), h = Math.Max(1, (pixels + w - 1) / w);
            var picture = new Pixels(w, h);
            for (int p = 0; p < w * h; p++)
            {
                for (int c = 0; c < 3; c++)
                    picture.Data[p * 4 + c] = p * 3 + c < bytes.Length ? bytes[p * 3 + c] : (byte)0;
                picture.Data[p * 4 + 3] = 255;
            }
            return picture.ToPng();
        }

        private static byte[] FromPicture(byte[] png)
        {
            Pixels picture = Pixels.Decode(png);
            var bytes = new byte[picture.Width * picture.Height * 3];
            for (int p = 0; p < picture.Width * picture.Height; p++)
                for (int c = 0; c < 3; c++)
                    bytes[p * 3 + c] = picture.Data[p * 4 + c];
            return bytes;
        }
    }
}
