// Stand-in for ReLogic's IdDictionary: the names of an ID class's constants, looked up by id.
using System.Collections.Generic;
using System.Reflection;

namespace ReLogic.Reflection
{
	public class IdDictionary
	{
		private readonly Dictionary<int, string> names = new Dictionary<int, string>();

		/// <summary>Reads the public constants of type TId declared in TClass; the first name of an id is kept.</summary>
		public static IdDictionary Create<TClass, TId>()
		{
			var dictionary = new IdDictionary();
			foreach (FieldInfo field in typeof(TClass).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (!field.IsLiteral || field.FieldType != typeof(TId)) continue;
				int id = System.Convert.ToInt32(field.GetValue(null));
				if (!dictionary.names.ContainsKey(id)) dictionary.names.Add(id, field.Name);
			}
			return dictionary;
		}

		public bool TryGetName(int id, out string name) => names.TryGetValue(id, out name);

		/// <summary>The stand-in holds only the constants the client names; any other id reads as its number.</summary>
		public string GetName(int id) => names.TryGetValue(id, out string name) ? name : id.ToString();
	}
}
