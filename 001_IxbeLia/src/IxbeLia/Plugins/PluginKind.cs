namespace IxbeLia.Plugins
{
    /// <summary>Where a plugin comes from: a compiled pack, a modern .NET build converted here, a source folder compiled here, or a fork of the pack built here.</summary>
    public enum PluginKind
    {
        Pack,
        Converted,
        Source,
        Fork,
    }
}
