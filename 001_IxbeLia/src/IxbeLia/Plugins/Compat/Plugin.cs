namespace TerraAngel.Plugin
{
    /// <summary>The base of a plugin of the plugin API: its name, and what the loader calls when it turns it on, every update and when it turns it off.</summary>
    public abstract class Plugin
    {
        /// <summary>The file the plugin was loaded from (set by the loader).</summary>
        public string PluginPath;

        protected Plugin() { }

        protected Plugin(string path) { PluginPath = path; }

        public abstract string Name { get; }

        public bool IsInited { get; set; }

        public virtual void Load() { }

        public virtual void Unload() { }

        public virtual void Update() { }
    }
}
