/*
 * Finds every static field in this assembly that carries SettingAttribute, caches the list sorted
 * by key, and moves values between those fields and a Preferences store. Read loads either the
 * remembered or the other group, falling back to a legacy key, parsing enums by name and clamping
 * numbers to the attribute's range. Write saves all fields at once, enums as names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxbeLia.Networking;
using Terraria.IO;

namespace IxbeLia.Core
{
    /// <summary>Reads and saves the fields marked with the SettingAttribute.</summary>
    internal static class SettingFields
    {
        /// <summary>
        /// Selects the generic Get&lt;T&gt;(key, default) overload whose default is passed by
        /// value. Single throws unless exactly one such overload exists.
        /// </summary>
        private static readonly MethodInfo GetMethod = typeof(Preferences).GetMethods()
            .Single(m => m.Name == "Get" && m.IsGenericMethodDefinition
                && m.GetParameters().Length == 2 && !m.GetParameters()[1].ParameterType.IsByRef);

        private static List<Entry> _entries;

        private static List<Entry> Entries
        {
            get
            {
                if (_entries == null)
                {
                    // Built once on first use. Sorting by key with ordinal comparison gives Write
                    // a fixed order across runs.
                    _entries = LoadableTypes()
                        .SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                        .Select(info => new Entry {
                            Field = info,
                            Setting = info.GetCustomAttribute<SettingAttribute>() })
                        .Where(entry => entry.Setting != null)
                        .OrderBy(entry => entry.Setting.Key, StringComparer.Ordinal)
                        .ToList();
                }

                return _entries;
            }
        }

        /// <summary>
        /// Reading types can fail part way when the game lacks things they reference, the loadable ones are what count.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes()
        {
            try
            {
                return typeof(SettingFields).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException tlex)
            {
                // Types that failed to load appear as nulls in the exception's list and are
                // dropped.
                return tlex.Types.Where(t => t != null);
            }
        }

        public static void Read(Preferences store, bool remembered)
        {
            foreach (Entry entry in Entries.Where(e => e.Setting.Remembered == remembered))
            {
                // The legacy key is used only when the current key is absent and the legacy one is
                // present, so a saved value under the new name always wins.
                string key = !store.Contains(entry.Setting.Key) && entry.Setting.LegacyKey != null && store.Contains(entry.Setting.LegacyKey)
                    ? entry.Setting.LegacyKey : entry.Setting.Key;

                if (!store.Contains(key))
                {
                    continue;
                }

                try
                {
                    // The field's current value serves as the default, so an absent or unreadable
                    // entry leaves the field as it was.
                    object fallback = entry.Field.GetValue(null);

                    // Enums are stored as text and parsed case-insensitively. Other types go
                    // through the store's Get for the field's own type.
                    object value = entry.Field.FieldType.IsEnum
                        ? ParseEnum(entry.Field.FieldType, store.Get<string>(key, fallback.ToString()), fallback)
                        : GetMethod.MakeGenericMethod(entry.Field.FieldType).Invoke(store, new object[] { key, fallback });

                    entry.Field.SetValue(null, Clamp(value, entry.Setting));
                }
                catch (Exception ex)
                {
                    // A failure on one field is logged and does not stop the remaining fields from
                    // loading.
                    ClientLog.LogException(ex);
                }
            }
        }

        public static void Write(Preferences store)
        {
            foreach (Entry entry in Entries)
            {
                // When ServerModes.TryGetKept returns a value for the field, that value is saved
                // in place of the field's current one.
                object value = ServerModes.TryGetKept(entry.Field, out object kept) ? kept : entry.Field.GetValue(null);

                store.Put(entry.Setting.Key, entry.Field.FieldType.IsEnum ? value.ToString() : value);
            }
        }

        private static object ParseEnum(Type type, string text, object fallback)
        {
            try { return Enum.Parse(type, text, true); }
            catch { return fallback; }
        }

        private static object Clamp(object value, SettingAttribute setting)
        {
            // NaN marks a bound that is not set. Only int, float and double values are clamped,
            // and other types pass through.
            if (double.IsNaN(setting.Min) && double.IsNaN(setting.Max))
            {
                return value;
            }

            switch (value)
            {
                // Example: with Min 0 and Max 10, an int 15 is clamped to 10 through double
                // arithmetic and cast back.
                case int i: return (int)Math.Max(double.IsNaN(setting.Min) ? int.MinValue : setting.Min, Math.Min(double.IsNaN(setting.Max) ? int.MaxValue : setting.Max, i));
                case float f: return (float)Math.Max(double.IsNaN(setting.Min) ? float.MinValue : setting.Min, Math.Min(double.IsNaN(setting.Max) ? float.MaxValue : setting.Max, f));
                case double d: return Math.Max(double.IsNaN(setting.Min) ? double.MinValue : setting.Min, Math.Min(double.IsNaN(setting.Max) ? double.MaxValue : setting.Max, d));
                default: return value;
            }
        }

        private sealed class Entry
        {
            public FieldInfo Field;
            public SettingAttribute Setting;
        }
    }
}
