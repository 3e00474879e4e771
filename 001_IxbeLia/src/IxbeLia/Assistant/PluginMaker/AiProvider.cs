using System;
using IxbeLia.Core;

namespace IxbeLia.Assistant.PluginMaker
{
    /// <summary>A service the Plugin Maker's models run on: its chat address and where its key is kept.</summary>
    public sealed class AiProvider
    {
        [Setting("PluginMakerNvidiaAddress")]
        public static string NvidiaEndpoint = "https://integrate.api.nvidia.com/v1/chat/completions";

        [Setting("PluginMakerMistralAddress")]
        public static string MistralEndpoint = "https://api.mistral.ai/v1/chat/completions";

        public static readonly AiProvider Nvidia = new AiProvider("nvidia", "NVIDIA", () => NvidiaEndpoint, () => PluginAiSettings.NvidiaKey, "https://build.nvidia.com");
        public static readonly AiProvider Mistral = new AiProvider("mistral", "Mistral", () => MistralEndpoint, () => PluginAiSettings.MistralKey, "https://console.mistral.ai/api-keys");
        public static readonly AiProvider Groq = new AiProvider("groq", "Groq", () => AiAssistant.Endpoint, () => AiAssistant.ApiKey, "https://console.groq.com/keys");

        public static readonly AiProvider[] All = { Nvidia, Mistral, Groq };

        private readonly Func<string> _endpoint, _key;

        private AiProvider(string id, string name, Func<string> endpoint, Func<string> key, string keyPage)
        {
            Id = id;
            Name = name;
            _endpoint = endpoint;
            _key = key;
            KeyPage = keyPage;
        }

        public string Id { get; }

        public string Name { get; }

        /// <summary>Where its keys are made.</summary>
        public string KeyPage { get; }

        public string Endpoint => _endpoint();

        public string Key() => _key() ?? "";

        public bool HasKey => !string.IsNullOrWhiteSpace(Key());
    }
}
