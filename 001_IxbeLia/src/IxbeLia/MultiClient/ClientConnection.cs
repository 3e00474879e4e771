using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace IxbeLia.MultiClient
{
    // A TCP connection to a Terraria server, running on its own threads so several can stay
    // connected at once. Thread-safety is the caller's problem: OnPacket runs on the receive
    // thread, so store the packet and handle it in the caller's update instead of acting on it.
    public sealed class ClientConnection
    {
        private readonly object _sendLock = new object();
        private readonly Queue<byte[]> _sendQueue = new Queue<byte[]>();
        private readonly ManualResetEventSlim _sendSignal = new ManualResetEventSlim(false);

        private TcpClient _tcp;
        private NetworkStream _stream;
        private Thread _readThread;
        private Thread _writeThread;
        /// <summary>
        /// Starts at 64 KB and doubles when a packet needs more.
        /// </summary>
        private byte[] _buffer = new byte[65536];
        private int _filled;
        private volatile bool _closed;
        private volatile bool _detaching;
        private bool _detached;
        private int _closeReported;

        public event Action<string> OnClosed;

        // Called for every packet the server sends. byte = packet type, byte[] = packed body
        // (the bytes after the one-byte type id). Exceptions here drop that packet.
        public event Action<byte, byte[]> OnPacket;

        public bool IsConnected => !_closed && !_detached && _tcp != null && _tcp.Connected;

        public void Connect(string host, int port)
        {
            // Connect blocks and throws if the server cannot be reached, before any thread starts.
            TcpClient tcp = new TcpClient { NoDelay = true };
            try { tcp.Connect(host, port); }
            catch { tcp.Close(); throw; }
            Start(tcp, null);
        }

        // Takes over a connection that is already past the handshake, along with whatever the
        // server had sent beyond it. This is how possession hands over without reconnecting.
        public void Adopt(TcpClient tcp, byte[] leftover) => Start(tcp, leftover);

        private void Start(TcpClient tcp, byte[] leftover)
        {
            _tcp = tcp;
            _tcp.NoDelay = true;
            _stream = _tcp.GetStream();
            if (leftover != null && leftover.Length > 0)
            {
                EnsureCapacity(leftover.Length);
                Buffer.BlockCopy(leftover, 0, _buffer, 0, leftover.Length);
                _filled = leftover.Length;
            }
            _readThread = new Thread(ReadLoop) { IsBackground = true, Name = "IxbeLia Session Read" };
            _writeThread = new Thread(WriteLoop) { IsBackground = true, Name = "IxbeLia Session Write" };
            _readThread.Start();
            _writeThread.Start();
        }

        // Gives the connection up for possession: stops our loops and hands the socket back
        // along with any bytes already read past the last packet.
        public TcpClient Detach(out byte[] leftover)
        {
            leftover = new byte[0];
            // Already closed or handed over gives null with an empty leftover.
            if (_closed || _detached || _tcp == null) return null;
            _detaching = true;
            // Wakes the write loop so it notices _detaching without waiting out its 1 s timeout.
            _sendSignal.Set();
            // Each loop gets up to 2 s to finish. If either is still running, the connection is
            // closed instead of handed over.
            bool r = _readThread == null || _readThread.Join(2000);
            bool w = _writeThread == null || _writeThread.Join(2000);
            if (!r || !w || _closed) { Close("could not hand over the connection"); return null; }
            // Both loops have exited, so _filled no longer changes while it is copied.
            leftover = new byte[_filled];
            Buffer.BlockCopy(_buffer, 0, leftover, 0, _filled);
            _filled = 0;
            _detached = true;
            TcpClient tcp = _tcp;
            _tcp = null;
            return tcp;
        }

        public void Send(byte[] packet)
        {
            // Packets sent after close or handover are dropped.
            if (_closed || _detached) return;
            lock (_sendLock) _sendQueue.Enqueue(packet);
            _sendSignal.Set();
        }

        private void WriteLoop()
        {
            try
            {
                while (!_closed)
                {
                    byte[] packet = null;
                    lock (_sendLock)
                    {
                        // The Reset happens under the same lock as the queue check, so a Send that
                        // enqueues in between still leaves the signal set and is not missed.
                        if (_sendQueue.Count > 0) packet = _sendQueue.Dequeue();
                        else _sendSignal.Reset();
                    }
                    // During a handover the loop exits only once the queue is empty, so packets
                    // already queued still go out first.
                    if (packet == null) { if (_detaching) return; _sendSignal.Wait(1000); }
                    else { _stream.Write(packet, 0, packet.Length); _stream.Flush(); }
                }
            }
            catch (Exception ex) { Close(ex.Message); }
        }

        private void EnsureCapacity(int needed)
        {
            if (_buffer.Length >= needed) return;
            int size = _buffer.Length;
            while (size < needed) size *= 2;
            Array.Resize(ref _buffer, size);
        }

        private void ReadLoop()
        {
            try
            {
                // Adopted leftover bytes may already hold whole packets, so they are parsed before
                // any read.
                ParseFrames();
                while (!_closed && !_detaching)
                {
                    if (_tcp.Available == 0)
                    {
                        // Poll for up to 50 ms instead of sleeping: a packet arriving wakes the
                        // thread at once, and a handover is noticed within that time.
                        if (!_tcp.Client.Poll(50000, SelectMode.SelectRead)) continue;
                        if (_tcp.Available == 0) break;   // readable with nothing in it: EOF
                    }
                    // A full buffer still holding an incomplete packet grows instead of stalling.
                    if (_filled == _buffer.Length) EnsureCapacity(_buffer.Length * 2);
                    // Reads no more than is waiting and at least 1 byte, and never past the
                    // buffer's end.
                    int n = _stream.Read(_buffer, _filled, Math.Min(_buffer.Length - _filled, Math.Max(1, _tcp.Available)));
                    if (n <= 0) break;
                    _filled += n;
                    ParseFrames();
                }
                if (!_detaching) Close();
            }
            catch (Exception ex) { if (!_detaching) Close(ex.Message); }
        }

        // Packets are: UInt16 length (counting itself), Byte type, body.
        private void ParseFrames()
        {
            int offset = 0;
            while (_filled - offset >= 2)
            {
                // The length is little-endian and includes its own 2 bytes and the type byte.
                int len = _buffer[offset] | (_buffer[offset + 1] << 8);
                // A length below 3 cannot hold the header. The throw ends the read loop and closes
                // the connection.
                if (len < 3) throw new InvalidDataException("Invalid packet length " + len);
                if (_filled - offset < len) break;
                byte type = _buffer[offset + 2];
                byte[] data = new byte[len - 3];
                Buffer.BlockCopy(_buffer, offset + 3, data, 0, len - 3);

                // The handler is copied first, so an unsubscribe between the null check and the
                // call cannot leave a null.
                Action<byte, byte[]> cb = OnPacket;
                if (cb != null)
                {
                    try { cb(type, data); } catch { /* one bad packet must not kill the session */ }
                }
                offset += len;
            }
            if (offset > 0)
            {
                // A partial packet left over moves to the front for the next read to finish.
                Buffer.BlockCopy(_buffer, offset, _buffer, 0, _filled - offset);
                _filled -= offset;
            }
        }

        public void Close(string reason = null)
        {
            if (_detached) return;   // handed over for possession: no longer ours to close
            // Only the first caller raises OnClosed. Later calls just mark the connection closed.
            if (Interlocked.Exchange(ref _closeReported, 1) != 0) { _closed = true; return; }
            _closed = true;
            _sendSignal.Set();
            try { _tcp?.Close(); } catch { }
            OnClosed?.Invoke(reason);
        }
    }
}
