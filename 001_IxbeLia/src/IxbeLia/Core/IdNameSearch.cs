/*
 * A two-way map between integer ids and the names of constant fields, built by reflection. Create
 * fills both dictionaries in one pass, and the lookups only read them afterwards. Name lookups
 * ignore case.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace IxbeLia.Core
{
    /// <summary>
    /// Name/id lookup over a set of identifier constants. Several constants may share one
    /// id, so the id side keeps the first name and the name side keeps them all.
    /// </summary>
    public sealed class IdNameSearch
    {
        private readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        private readonly Dictionary<string, int> _ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public int Count { get { return _names.Count; } }

        public static IdNameSearch Create(Type idClass, Type idType)
        {
            var search = new IdNameSearch();
            foreach (var field in idClass.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Only const fields of exactly idType are taken; static readonly fields and
                // constants of other types are skipped.
                if (!field.IsLiteral || field.FieldType != idType)
                    continue;
                // Convert.ToInt32 throws OverflowException for a constant outside int range, such
                // as a uint above int.MaxValue.
                int id = Convert.ToInt32(field.GetValue(null));
                // When ids repeat, the field that GetFields returns first keeps the id's name.
                // Names that differ only in case also keep the first id.
                if (!search._names.ContainsKey(id))
                    search._names[id] = field.Name;
                if (!search._ids.ContainsKey(field.Name))
                    search._ids[field.Name] = id;
            }
            return search;
        }

        public string GetName(int id)
        {
            string name;
            // An unknown id yields text such as "Unknown (42)" instead of failing.
            return _names.TryGetValue(id, out name) ? name : "Unknown (" + id + ")";
        }

        public bool TryGetName(int id, out string name) { return _names.TryGetValue(id, out name); }

        public bool TryGetId(string name, out int id) { return _ids.TryGetValue(name, out id); }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name; TryGetId is the non-throwing form.
        /// </summary>
        public int GetId(string name) { return _ids[name]; }

        public bool ContainsName(string name) { return _ids.ContainsKey(name); }

        public bool ContainsId(int id) { return _names.ContainsKey(id); }
    }
}
