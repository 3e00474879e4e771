/*
 * Reward chest that tracks which players claimed it. ClaimChest adds a player once, only when the
 * rewardConditions delegate returns true, and stamps the day. For chests with a positive respawn
 * time, RespawnChest clears the claims once today is later than the last claim day.
 */
using System.Collections.Generic;
using System;

namespace Terraria.STW
{
	public class STWRewardChest : STWChest
	{
		// "Private" members
		private List<STWPlayer> claimedBy;
		private DateTime lastClaim;
		private List<int> items;

		// Public members
		public RewardConditions rewardConditions = null;

		public STWRewardChest(RewardConditions conditions, int respawn = -1) : base(false)
		{
			this.claimedBy = new List<STWPlayer>();
			this.rewardConditions = conditions;
			this.chestRespawnTime = respawn;
		}

		public void RespawnChest()
		{
			if(this.chestRespawnTime > 0)
			{
				if(DateTime.Today > this.lastClaim)
					this.claimedBy.Clear();
			}
		}

		public void ClaimChest(STWPlayer player)
		{
			if(this.claimedBy.Contains(player) || !this.rewardConditions())
				return;
			
			this.claimedBy.Add(player);
			this.lastClaim = DateTime.Today;
		}
	}
}
