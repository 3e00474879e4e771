// Stand-in for the game's SetFactory: builds an ID class's Sets arrays, one entry per id.
namespace Terraria.ID
{
	public class SetFactory
	{
		private readonly int _size;

		public SetFactory(int size)
		{
			_size = size;
		}

		public bool[] CreateBoolSet(params int[] types) => CreateBoolSet(false, types);

		public bool[] CreateBoolSet(bool defaultState, params int[] types)
		{
			bool[] set = new bool[_size];
			for (int i = 0; i < set.Length; i++)
				set[i] = defaultState;
			foreach (int type in types)
				set[type] = !defaultState;
			return set;
		}
	}
}
