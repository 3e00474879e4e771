using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using IxbeLia.Core;

namespace IxbeLia.Networking
{
    /// <summary>
    /// A connection through a proxy: the TCP connection to the proxy, then its handshake (SOCKS5 with or
    /// without a login, SOCKS4, or HTTP CONNECT) that asks it to connect on to the server. Afterwards the
    /// stream carries the server's bytes as a direct connection would. Proxies are tested the same way,
    /// against a test server.
    /// </summary>
    public static class ProxyTunnel
    {
        /// <summary>The host:port a proxy is asked to reach when it is tested.</summary>
        [Setting("ProxyTestServer")]
        public static string TestServer = "example.com:80";

        /// <summary>A TCP connection to the proxy itself, given up after <paramref name="timeoutMs"/>.</summary>
        public static TcpClient ConnectTo(ProxyServer server, int timeoutMs)
        {
            var client = new TcpClient { NoDelay = true };
            try
            {
                IAsyncResult pending = client.BeginConnect(server.Host, server.Port, null, null);
                if (!pending.AsyncWaitHandle.WaitOne(timeoutMs))
                    throw new IOException("The proxy " + server.Address + " did not answer in time.");
                client.EndConnect(pending);
                return client;
            }
            catch
            {
                client.Close();
                throw;
            }
        }

        /// <summary>Asks the proxy on <paramref name="stream"/> to connect to <paramref name="target"/>:<paramref name="port"/>;
        /// throws when it refuses or says nothing in time.</summary>
        public static void Open(Stream stream, ProxyServer server, IPAddress target, int port, int timeoutMs)
        {
            int readTimeout = stream.ReadTimeout, writeTimeout = stream.WriteTimeout;
            stream.ReadTimeout = stream.WriteTimeout = timeoutMs;
            try
            {
                switch (server.Protocol)
                {
                case ProxyProtocol.Socks4: Socks4(stream, server, target, port); break;
                case ProxyProtocol.Http: Http(stream, server, target, port); break;
                default: Socks5(stream, server, target, port); break;
                }
            }
            finally
            {
                stream.ReadTimeout = readTimeout;
                stream.WriteTimeout = writeTimeout;
            }
        }

        private static void Socks5(Stream stream, ProxyServer server, IPAddress target, int port)
        {
            bool login = !string.IsNullOrEmpty(server.Username);
            stream.Write(login ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 }, 0, login ? 4 : 3);
            byte[] choice = ReadExactly(stream, 2);
            if (choice[0] != 5 || choice[1] == 0xFF)
                throw new IOException("The proxy takes none of the ways to log in.");
            if (choice[1] == 2)
            {
                byte[] user = Encoding.UTF8.GetBytes(server.Username ?? ""), pass = Encoding.UTF8.GetBytes(server.Password ?? "");
                byte[] request = new[] { (byte)1, (byte)user.Length }.Concat(user).Concat(new[] { (byte)pass.Length }).Concat(pass).ToArray();
                stream.Write(request, 0, request.Length);
                if (ReadExactly(stream, 2)[1] != 0)
                    throw new IOException("The proxy refused the login.");
            }
            else if (choice[1] != 0)
                throw new IOException("The proxy asks for a way to log in that isn't known.");
            byte[] address = target.GetAddressBytes();
            byte[] connect = new byte[] { 5, 1, 0, (byte)(address.Length == 4 ? 1 : 4) }.Concat(address)
                .Concat(new[] { (byte)(port >> 8), (byte)port }).ToArray();
            stream.Write(connect, 0, connect.Length);
            byte[] reply = ReadExactly(stream, 4);
            if (reply[1] != 0)
                throw new IOException("The proxy could not reach the server (SOCKS5 reply " + reply[1] + ").");
            int rest = reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : ReadExactly(stream, 1)[0];
            ReadExactly(stream, rest + 2);
        }

        private static void Socks4(Stream stream, ProxyServer server, IPAddress target, int port)
        {
            byte[] address = target.MapToIPv4().GetAddressBytes();
            byte[] user = Encoding.ASCII.GetBytes(server.Username ?? "");
            byte[] connect = new byte[] { 4, 1, (byte)(port >> 8), (byte)port }.Concat(address).Concat(user).Concat(new byte[] { 0 }).ToArray();
            stream.Write(connect, 0, connect.Length);
            byte[] reply = ReadExactly(stream, 8);
            if (reply[1] != 0x5A)
                throw new IOException("The proxy could not reach the server (SOCKS4 reply " + reply[1] + ").");
        }

        private static void Http(Stream stream, ProxyServer server, IPAddress target, int port)
        {
            string where = (target.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + target + "]" : target.ToString()) + ":" + port;
            var request = new StringBuilder("CONNECT " + where + " HTTP/1.1\r\nHost: " + where + "\r\n");
            if (!string.IsNullOrEmpty(server.Username))
                request.Append("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(server.Username + ":" + server.Password)) + "\r\n");
            byte[] bytes = Encoding.ASCII.GetBytes(request.Append("\r\n").ToString());
            stream.Write(bytes, 0, bytes.Length);
            // The answer's head ends with an empty line; the server's bytes come only after it.
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                if (head.Length > 8192)
                    throw new IOException("The proxy's answer is too long.");
                head.Append((char)ReadExactly(stream, 1)[0]);
            }
            string status = head.ToString().Split('\n')[0];
            string[] parts = status.Split(' ');
            if (parts.Length < 2 || parts[1] != "200")
                throw new IOException("The proxy could not reach the server (" + status.Trim() + ").");
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(bytes, read, count - read);
                if (n <= 0)
                    throw new IOException("The proxy closed the connection.");
                read += n;
            }
            return bytes;
        }

        /// <summary>Milliseconds a connection to the test server through the proxy took; -1 when it failed.</summary>
        public static int Test(ProxyServer server, int timeoutMs)
        {
            if (!TryTestServer(out IPAddress target, out int port))
                return -1;
            var watch = Stopwatch.StartNew();
            try
            {
                using (TcpClient client = ConnectTo(server, timeoutMs))
                    Open(client.GetStream(), server, target, port, timeoutMs);
                return Math.Max(1, (int)watch.ElapsedMilliseconds);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>Whether the test server can be reached at all: without it no proxy could pass a test.</summary>
        public static bool TestServerReachable()
        {
            if (!TryTestServer(out IPAddress target, out int port))
                return false;
            try
            {
                using (var client = new TcpClient())
                {
                    IAsyncResult pending = client.BeginConnect(target, port, null, null);
                    if (!pending.AsyncWaitHandle.WaitOne(5000))
                        return false;
                    client.EndConnect(pending);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        private static bool TryTestServer(out IPAddress address, out int port)
        {
            address = null;
            port = 0;
            string text = TestServer ?? "";
            int colon = text.LastIndexOf(':');
            if (colon <= 0 || !int.TryParse(text.Substring(colon + 1), out port))
                return false;
            string host = text.Substring(0, colon);
            try
            {
                address = IPAddress.TryParse(host, out IPAddress ip) ? ip
                    : Dns.GetHostAddresses(host).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (SocketException)
            {
            }
            return address != null;
        }
    }
}
