using ImGuiNET;
using Microsoft.Xna.Framework.Input;

namespace TerraAngel.UI
{
    /// <summary>A window of the plugin API: drawn through ImGui while enabled, listed in the overlay's Windows menu when it can be toggled.</summary>
    public abstract class ClientWindow
    {
        public abstract string Title { get; }

        public virtual bool DefaultEnabled => false;

        public virtual bool IsToggleable => true;

        /// <summary>Shown by itself, not counted as a window of the in-game HUD.</summary>
        public virtual bool IsGlobalToggle => false;

        public virtual Keys ToggleKey => Keys.None;

        public bool IsEnabled { get; set; }

        public abstract void Draw(ImGuiIOPtr io);

        public virtual void Update() { }

        public virtual void OnShow() { }

        public virtual void OnHide() { }
    }
}
