using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeLia.Assistant.PluginMaker
{
    /// <summary>A model the Plugin Maker can work with, keyed "provider:id", and the order Auto tries them in.</summary>
    public sealed class AiModel
    {
        /// <summary>Auto's order: the first with a key does the work, the rest take over when it fails.</summary>
        public static readonly AiModel[] Catalog =
        {
            new AiModel { Provider = AiProvider.Nvidia, Id = "minimaxai/minimax-m3.1-flash", Label = "MiniMax M3.1", Speed = "fast", Note = "Writes and fixes plugins well.", HasEffort = true },
            new AiModel { Provider = AiProvider.Mistral, Id = "mistral-large-latest", Label = "Mistral Large", Speed = "medium", Sees = true, Note = "Sees pictures." },
            new AiModel { Provider = AiProvider.Groq, Id = "openai/gpt-oss-120b", Label = "GPT-OSS 120B", Speed = "fast", HasEffort = true },
            new AiModel { Provider = AiProvider.Groq, Id = "qwen/qwen3.8-27b", Label = "Qwen 3.8", Speed = "fast", Sees = true, Note = "Sees pictures." },
            new AiModel { Provider = AiProvider.Groq, Id = "openai/gpt-oss-20b", Label = "GPT-OSS 20B", Speed = "very fast", Quick = true, HasEffort = true, Note = "Reads each message first (smart routing)." },
        };

        public string Id;
        public string Label;
        public AiProvider Provider;
        /// <summary>Takes pictures.</summary>
        public bool Sees;
        /// <summary>Small and fast: routes messages and answers small talk.</summary>
        public bool Quick;
        public string Speed = "";
        public string Note = "";
        /// <summary>Takes a reasoning effort.</summary>
        public bool HasEffort;

        public string Key => Provider.Id + ":" + Id;

        public static AiModel Get(string key) => Catalog.FirstOrDefault(m => string.Equals(m.Key, key, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The models that do the work, in order, those without a key left out: the chosen one
        /// (and, with fallback on, Auto's others after it), or Auto's whole order.
        /// </summary>
        public static List<AiModel> MainChain()
        {
            IEnumerable<AiModel> auto = Catalog.Where(m => !m.Quick);
            AiModel chosen = PluginAiSettings.Model == "auto" ? null : Get(PluginAiSettings.Model);
            IEnumerable<AiModel> chain = chosen == null ? auto
                : new[] { chosen }.Concat(PluginAiSettings.Fallback ? auto.Where(m => m != chosen) : Enumerable.Empty<AiModel>());
            return chain.Where(m => m.Provider.HasKey).ToList();
        }

        /// <summary>The quick models with a key, for routing.</summary>
        public static List<AiModel> RouterModels() => Catalog.Where(m => m.Quick && m.Provider.HasKey).ToList();
    }
}
