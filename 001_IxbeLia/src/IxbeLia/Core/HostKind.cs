namespace IxbeLia.Core
{
    /// <summary>The kind of operating system the client runs on (see <see cref="HostOS.Kind"/>).</summary>
    public enum HostKind
    {
        Windows,
        Linux,
        Mac
    }
}
