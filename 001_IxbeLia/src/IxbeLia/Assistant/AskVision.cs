using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using IxbeLia.Languages;
using Newtonsoft.Json.Linq;

namespace IxbeLia.Assistant;

/// <summary>
/// A picture for the assistant: its data and type, or a link to it.
/// </summary>
public sealed class AskImage
{
    /// <summary>
    /// When Data is set, ImagePart sends the data and ignores Url.
    /// </summary>
    public byte[] Data;
    public string Type;
    public string Url;
}

/// <summary>
/// Pictures for the assistant: image links in the player's words and pictures given as data. Models that can't
/// see get the pictures described in text first by the vision model <see cref="Model"/>.
/// </summary>
internal static class AskVision
{
    public const string Model = "qwen/qwen3.8-27b";
    /// <summary>
    /// Describe splits any number of pictures into batches of this size; WithImages sends only the
    /// first five.
    /// </summary>
    private const int PerRequest = 5;       // pictures sent in one request
    private const int MaxSide = 1600;       // longest side of a picture that is sent

    /// <summary>Whether a model sees pictures (and so receives them without a description step).</summary>
    public static bool CanSee(string model) =>
        !string.IsNullOrEmpty(model) && (model.IndexOf("qwen3.8", StringComparison.OrdinalIgnoreCase) >= 0
                                         || model.IndexOf("llama-4", StringComparison.OrdinalIgnoreCase) >= 0);

    /// <summary>
    /// The link has to end in an image extension, optionally followed by a query, and then
    /// whitespace or the end of the text. A link followed directly by a comma doesn't match.
    /// </summary>
    private static readonly Regex ImageLink = new(
        @"https?://\S+?\.(?:png|jpe?g|gif|webp)(?:\?\S*)?(?=\s|$)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>Pictures inside the player's words — image links, which become pictures of their own instead
    /// of staying text the model has to fetch.</summary>
    public static List<AskImage> LinksIn(string question) =>
        new(System.Linq.Enumerable.Select(System.Linq.Enumerable.Cast<Match>(ImageLink.Matches(question ?? "")),
            m => new AskImage { Url = m.Value }));

    /// <summary>Tags the words for pictures that are coming, so the model and the player see where each one
    /// belongs: "[Image 1] [Image 2]".</summary>
    public static string Tags(int count) =>
        string.Join(" ", System.Linq.Enumerable.Range(1, count).Select(i => "[" + L10n.F("Image {0}", i) + "]"));

    /// <summary>Describes the pictures through the vision model. Pictures are sent a few at a time, and the
    /// descriptions are read back for the main model, which then answers the real question.</summary>
    public static string Describe(List<AskImage> images, string question)
    {
        var parts = new StringBuilder();
        // each batch says which number its pictures start from, so the descriptions keep counting across batches
        for (int start = 0; start < images.Count; start += PerRequest)
        {
            // For 12 pictures the batches are 0–4, 5–9 and 10–11, told to number from 1, 6 and 11.
            var batch = images.Skip(start).Take(PerRequest).ToList();
            string ask =
                // the question is quoted only to say what about the pictures matters, not to be answered
                "Another assistant that can't see will answer this question using only your description: \"" + question + "\".\n" +
                "For each picture, write \"[Image N]\" and then what it shows, in detail: objects, people, places, " +
                "colors, numbers, and any text exactly as written. If it is from a game (Terraria or another), name " +
                "the items, enemies, bosses, biomes and interface you recognize. Point out what matters for the " +
                "question. Don't answer the question; just describe. Plain text, no markdown.\n" +
                "Pictures here are numbered from " + (start + 1) + ".";
            var content = new JArray { new JObject { ["type"] = "text", ["text"] = ask } };
            foreach (var image in batch)
                content.Add(ImagePart(image));
            // effort "none": this pass describes, it doesn't reason
            var answer = GroqClient.CompleteMessages(Model, new JArray { new JObject
            {
                ["role"] = "user",
                ["content"] = content,
            } }, 1500, 0.2f, "none").Trim();
            parts.AppendLine(answer);
        }
        // Each batch's description is on its own line before the whole text is cleaned.
        return AnswerFormat.Clean(parts.ToString()).Trim();
    }

    /// <summary>The pictures as content parts for a chat request, after the question's own text.</summary>
    public static JArray WithImages(string text, List<AskImage> images)
    {
        var content = new JArray { new JObject { ["type"] = "text", ["text"] = text } };
        foreach (var image in images.Take(PerRequest))
            content.Add(ImagePart(image));
        return content;
    }

    private static JObject ImagePart(AskImage image)
    {
        string url = image.Url;
        if (image.Data != null)
        {
            // a picture given as data is scaled down before it is sent
            byte[] data = Shrink(image.Data, out var type) ?? image.Data;
            url = "data:" + (type ?? image.Type ?? "image/png") + ";base64," + Convert.ToBase64String(data);
        }
        return new JObject { ["type"] = "image_url", ["image_url"] = new JObject { ["url"] = url } };
    }

    /// <summary>The picture scaled so neither side passes MaxSide, re-encoded as JPEG. Null when the picture
    /// can't be read.</summary>
    private static byte[] Shrink(byte[] data, out string type)
    {
        type = null;
        try
        {
            var pixels = ChatImages.PictureFiles.ReadPixels(data);
            if (pixels == null) return null;
            var scaled = pixels.Fit(MaxSide, MaxSide, true);
            var jpeg = scaled.ToJpeg(88);
            type = "image/jpeg";
            return jpeg;
        }
        catch
        {
            return null;
        }
    }
}
