// Stand-in for the public proxies the client connects through (they can't be had here): a SOCKS5
// proxy on 127.0.0.1 (RFC 1928, with the login of RFC 1929 when one is set). It connects on to
// the address each client asks for and passes the bytes both ways.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Socks5Proxy
{
    public sealed class Proxy : IDisposable
    {
        /// <summary>Set both to ask for a login.</summary>
        public string User = "", Password = "";
        /// <summary>Every address a client was connected on to, as "host:port".</summary>
        public readonly List<string> Tunnels = new List<string>();

        private readonly TcpListener _listener;
        private volatile bool _stopped;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public Proxy(int port) { _listener = new TcpListener(IPAddress.Loopback, port); }

        public Proxy Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "SOCKS5 stand-in" }.Start();
            return this;
        }

        public static void Main(string[] args)
        {
            int port = 1080;
            string user = "", password = "";
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                case "-port": port = int.Parse(args[++i]); break;
                case "-user": user = args[++i]; break;
                case "-password": password = args[++i]; break;
                default: Console.WriteLine("Usage: Socks5Proxy.exe [-port N] [-user U -password P]"); return;
                }
            }
            var proxy = new Proxy(port) { User = user, Password = password }.Start();
            Console.WriteLine("SOCKS5 stand-in on 127.0.0.1:" + proxy.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
        }

        private void Accept()
        {
            while (!_stopped)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            TcpClient target = null;
            try
            {
                NetworkStream s = client.GetStream();
                byte[] hello = Read(s, 2);
                byte[] methods = Read(s, hello[1]);
                bool login = User.Length > 0;
                byte method = (byte)(login ? 2 : 0);
                if (hello[0] != 5 || !methods.Contains(method))
                {
                    s.Write(new byte[] { 5, 0xFF }, 0, 2);
                    return;
                }
                s.Write(new byte[] { 5, method }, 0, 2);
                if (login)
                {
                    Read(s, 1);
                    string user = Encoding.UTF8.GetString(Read(s, Read(s, 1)[0]));
                    string password = Encoding.UTF8.GetString(Read(s, Read(s, 1)[0]));
                    bool ok = user == User && password == Password;
                    s.Write(new byte[] { 1, (byte)(ok ? 0 : 1) }, 0, 2);
                    if (!ok) return;
                }
                byte[] request = Read(s, 4);
                string host;
                switch (request[3])
                {
                case 1: host = new IPAddress(Read(s, 4)).ToString(); break;
                case 4: host = new IPAddress(Read(s, 16)).ToString(); break;
                case 3: host = Encoding.ASCII.GetString(Read(s, Read(s, 1)[0])); break;
                default: return;
                }
                byte[] portBytes = Read(s, 2);
                int port = portBytes[0] << 8 | portBytes[1];
                if (request[1] != 1)
                {
                    s.Write(new byte[] { 5, 7, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 10);
                    return;
                }
                try
                {
                    target = new TcpClient { NoDelay = true };
                    target.Connect(host, port);
                }
                catch (SocketException)
                {
                    s.Write(new byte[] { 5, 5, 0, 1, 0, 0, 0, 0, 0, 0 }, 0, 10);
                    return;
                }
                lock (Tunnels) Tunnels.Add(host + ":" + port);
                var bound = (IPEndPoint)target.Client.LocalEndPoint;
                byte[] reply = new byte[] { 5, 0, 0, 1 }.Concat(bound.Address.MapToIPv4().GetAddressBytes())
                    .Concat(new[] { (byte)(bound.Port >> 8), (byte)bound.Port }).ToArray();
                s.Write(reply, 0, reply.Length);
                NetworkStream t = target.GetStream();
                var back = new Thread(() => Pipe(t, s)) { IsBackground = true };
                back.Start();
                Pipe(s, t);
                back.Join();
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                client.Close();
                target?.Close();
            }
        }

        private static void Pipe(Stream from, Stream to)
        {
            byte[] buffer = new byte[16384];
            try
            {
                int n;
                while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
                    to.Write(buffer, 0, n);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            try { to.Close(); from.Close(); } catch { }
        }

        private static byte[] Read(Stream s, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = s.Read(bytes, read, count - read);
                if (n <= 0) throw new IOException("closed");
                read += n;
            }
            return bytes;
        }
    }
}
