/*
 * Sets the Golem minion's summon stats and drives its per-tick movement. Gravity applies first,
 * then a snap back to the owner when ai[1] is zero, then either following the owner or walking
 * around.
 */
using Microsoft.Xna.Framework;

namespace Terraria.ALREDOR.Minions {
    public class Golem : ALREDORMinion {
        public Golem() {
            this.MinionID = ALREDORMinionID.Golem;
            this.ProjID = 373;

            this.SummonLvl = 1;
            this.BaseDamage = 5;
            this.BaseTime = 60;
            this.ExperienceYield = 50;
        }

        public static bool GolemAI(Projectile minion) {
            Gravity(minion, 1f);

            if (minion.ai[1] == 0f) {
                int maxPullPixels = 500;

                // A set localAI[0] widens the pull range from 500 to 1100 pixels.
                if (minion.localAI[0] > 0f)
                    maxPullPixels += 600;

                SnapToOwner(minion, maxPullPixels);
            }

            // A nonzero ai[0] selects following the owner; zero leaves the golem wandering near
            // its spot.
            if (minion.ai[0] != 0f) {
                FollowOwner(minion, 0.2f, 200);
            } else {
                WalkAround(minion, 85, 0.08f, 6.5f);
            }

            return true;
        }
    }
}
