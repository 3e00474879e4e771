// Stand-in for the game's AchievementManager: the registered achievements and their icon indexes.
// The stand-in registers none.
using System.Collections.Generic;
using System.Linq;

namespace Terraria.Achievements
{
	public partial class AchievementManager
	{
		private readonly Dictionary<string, Achievement> _achievements = new Dictionary<string, Achievement>();
		private readonly Dictionary<string, int> _achievementIconIndexes = new Dictionary<string, int>();

		public List<Achievement> CreateAchievementsList() => _achievements.Values.ToList();

		public int GetIconIndex(string achievementName) => _achievementIconIndexes.TryGetValue(achievementName, out int index) ? index : 0;
	}

	public partial class Achievement
	{
		public readonly string Name;

		public Achievement(string name) { Name = name; }
	}
}
