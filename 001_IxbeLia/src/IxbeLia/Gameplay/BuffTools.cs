using System.Collections.Generic;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Gameplay
{
	/// <summary>Buffs you give yourself (.buff, the buff picker); permanent ones come back after death.</summary>
	public static class BuffTools
	{
		/// <summary>The longest time a buff is given for: about 500 hours.</summary>
		public const int PermanentTicks = 108000000;

		private static readonly HashSet<int> _permanent = new HashSet<int>();

		/// <summary>Gives you buff <paramref name="type"/> for <paramref name="ticks"/>; false when it did not take.</summary>
		public static bool Give(int type, int ticks, bool permanent)
		{
			Player me = Main.LocalPlayer;
			if (type <= 0 || type >= BuffID.Count || me == null)
				return false;
			me.AddBuff(type, permanent ? PermanentTicks : ticks, false);
			bool given = me.FindBuffIndex(type) >= 0;
			if (given && permanent)
				_permanent.Add(type);
			else
				_permanent.Remove(type);
			return given;
		}

		/// <summary>Whether the buff is one kept for good.</summary>
		public static bool IsPermanent(int type) => _permanent.Contains(type);

		/// <summary>Each update: the permanent buffs are given again once you live again; a permanent buff you take off yourself is forgotten.</summary>
		public static void Update()
		{
			Player me = Main.LocalPlayer;
			if (_permanent.Count == 0 || Main.gameMenu || me == null)
				return;
			if (me.dead)
			{
				_wasDead = true;
				return;
			}
			foreach (int type in new List<int>(_permanent))
			{
				if (me.FindBuffIndex(type) >= 0)
					continue;
				if (_wasDead)
					me.AddBuff(type, PermanentTicks, false);
				else
					_permanent.Remove(type);
			}
			_wasDead = false;
		}

		private static bool _wasDead;
	}
}
