namespace IxbeLia.Networking
{
    /// <summary>How the proxy to connect through is chosen.</summary>
    public enum ProxyMode { Fastest, Country, Server, Custom }

    /// <summary>The handshake a proxy speaks.</summary>
    public enum ProxyProtocol { Socks5, Socks4, Http }

    /// <summary>The look of a server card: what kind of news it brings.</summary>
    public enum PopupStyle { Info, Success, Warning, Danger }
}
