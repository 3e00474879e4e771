using System;
using System.Collections.Generic;
using IxbeLia.Plugins;
using Microsoft.Xna.Framework.Graphics;
using TerraAngel.UI;

namespace TerraAngel.Graphics
{
    /// <summary>The loader's renderer as plugins see it: the client windows it draws, and ImGui ids for textures (through the client's ImGui renderer).</summary>
    public sealed class ClientRenderer
    {
        public readonly List<ClientWindow> ClientWindows = new List<ClientWindow>();

        public void AddWindow(ClientWindow window)
        {
            if (!ClientWindows.Contains(window))
            {
                ClientWindows.Add(window);
                window.IsEnabled = window.DefaultEnabled;
            }
        }

        public IntPtr BindTexture(Texture2D texture) =>
            PluginHost.Renderer != null ? PluginHost.Renderer.BindTexture(texture) : throw new InvalidOperationException("ImGui has not started.");
    }
}
