using System;

namespace IxbeLia.Core
{
    /// <summary>
    /// Marks a static setting field that is written to and read from the client's settings file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SettingAttribute : Attribute
    {
        public SettingAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }

        /// <summary>Read separately from the other settings.</summary>
        public bool Remembered { get; set; }

        /// <summary>
        /// NaN means no lower bound. Bounds apply only to int, float and double fields.
        /// </summary>
        public double Min { get; set; } = double.NaN;

        /// <summary>
        /// NaN means no upper bound.
        /// </summary>
        public double Max { get; set; } = double.NaN;

        /// <summary>Read when the current key is missing, so renames keep the saved value.</summary>
        public string LegacyKey { get; set; }
    }
}
