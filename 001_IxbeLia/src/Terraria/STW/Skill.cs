using System;

namespace Terraria.STW
{
	/// <summary>Enumeration to represent the available skills.</summary>
	public enum Skill
	{
		None,
		Combat,
		Melee,
		Range,
		Magic,
		MeleeAndRange,
		Mining,
		Crafting,
		Chemistry,
		Fishing,
		Summoning
	}
}
