/*
 * Client-side anti-lag throttling for Terraria. It drops incoming projectiles, sounds, particles
 * and nebula level-up events per remote player, and thins or caps newly created dust. Update runs
 * once per game update: it lowers the global block timers by one, recounts live dust and passes
 * each player to ChatTools.UpdateSpamCounters. Each ShouldBlockIncoming method adds to a spam
 * counter stored on that Player; at its threshold it sets that player's block timer, marks repeat
 * offenders and posts a chat notice. The command handlers change the same remembered settings.
 */
using System;
using System.Linq;
using IxbeLia.Community;
using IxbeLia.Core;
using IxbeLia.Languages;
using IxbeLia.Networking;
using Terraria;
using Terraria.DataStructures;
using Terraria.GameContent.Drawing;
using Terraria.ID;

namespace IxbeLia.Rendering
{
   public static class AntiLag
   {
      /// <summary>
      /// Percentage of dust let through by SkipDust; at 100 no random thinning happens.
      /// </summary>
      [Setting("DustDensity", Remembered = true, Min = 0, Max = 100)]
      public static int DustLevel = 100;

      [Setting("AntiLagProjectiles", Remembered = true)]
      public static bool AntiLagProjectiles;

      [Setting("AntiLagSounds", Remembered = true)]
      public static bool AntiLagSounds;

      [Setting("AntiLagParticles", Remembered = true)]
      public static bool AntiLagParticles;

      [Setting("AntiLagFps", Remembered = true)]
      public static bool AntiLagFps;

      [Setting("ParticleLimiter", Remembered = true)]
      public static bool ParticleLimiter;

      /// <summary>
      /// Global block timers, counted in updates; Update lowers each by one until it reaches zero.
      /// </summary>
      public static int GlobalBlockedProjTime;

      public static int NoSoundsTime;

      public static int NoKillSoundTime = 0;

      public static int DisableProjLightTime;

      [Setting("ParticleLimit", Remembered = true, Min = 50, Max = 6000)]
      public static int ParticleLimit = 1500;

      /// <summary>
      /// Set to the live dust total by Update, then raised by BlockNewDust for each dust it allows,
      /// so the cap also holds between updates.
      /// </summary>
      public static int ActiveDustCount;

      /// <summary>
      /// Last warning time per player slot; the default value is far in the past, so a player's
      /// first warning always goes out.
      /// </summary>
      private static readonly DateTime[] _lagWarnedAt = new DateTime[256];

      public static void WarnLagAttempt(int owner)
      {
         // Slot 255, which the other methods treat as the server, is never warned about here, and
         // neither is the local player.
         if (owner < 0 || owner >= 255 || owner == Main.myPlayer) return;
         var player = Main.player[owner];
         if (player == null || !player.active) return;
         // At most one notice per player every two minutes; a second attempt 90 seconds after the
         // first stays silent.
         if (DateTime.UtcNow - _lagWarnedAt[owner] < TimeSpan.FromMinutes(2)) return;
         _lagWarnedAt[owner] = DateTime.UtcNow;
         ClientChat.Notice(L10n.F("{0} seems to be trying to lag the game.", player.name));
      }

      /// <summary>Whether the game makes no dust this time: the dust level lets only its share through, then the limits.</summary>
      public static bool SkipDust() => (DustLevel < 100 && Main.rand.Next(100) >= DustLevel) || BlockNewDust();

      /// <summary>Each update: the block timers run down, the spam counts fall, and the dust now alive is counted.</summary>
      public static void Update()
      {
         if (GlobalBlockedProjTime > 0) GlobalBlockedProjTime--;
         if (NoSoundsTime > 0) NoSoundsTime--;
         if (NoKillSoundTime > 0) NoKillSoundTime--;
         if (DisableProjLightTime > 0) DisableProjLightTime--;
         // Counts the whole dust array on each update rather than tracking creations and removals.
         ActiveDustCount = Main.dust.Count(d => d != null && d.active);
         for (int i = 0; i < Main.player.Length; i++)
            if (Main.player[i] != null) ChatTools.UpdateSpamCounters(Main.player[i], i);
      }

      public static bool BlockNewDust()
      {
         // While FPS is low, all new dust is refused, whatever the limit.
         if (AntiLagFps && Performance.IsLowFPS) return true;
         if (ParticleLimiter)
         {
            // With limit 1500 and 1499 alive, one more is allowed and the count becomes 1500;
            // later dust is refused until Update recounts.
            if (ActiveDustCount >= ParticleLimit) return true;
            ActiveDustCount++;
         }

         return false;
      }

      public static bool ShouldBlockIncomingProjectile(ProjectileKey key, int type)
      {
         int spawner = key.Spawner;
         // Out-of-range spawners, the local player, invalid types and hostile projectile types are
         // never blocked, not even by the global timer; slot 255 passes this check.
         if (spawner < 0 || spawner > 255 || spawner == Main.myPlayer || type <= 0 || type >= ProjectileID.Count || Main.projHostile[type]) return false;
         var player = Main.player[spawner];
         Projectile projectile;
         // True when the slot holds no projectile or one of another type, meaning a new spawn
         // rather than an update of an existing projectile; only these count as spam.
         bool misidentifiedProj = !key.TryGet(out projectile) || projectile.type != type;
         if (AntiLagProjectiles && misidentifiedProj && player.blockProjectileRecieveTime <= 0 && (player.active || spawner == 255))
         {
            // Spawner 0 is not counted while TShockDisableTime is positive.
            if (spawner != 0 || ServerDetection.TShockDisableTime <= 0) player.spammedProjectileCount++;
            // Type 706 adds 14 on top of the usual 1, so twelve of them reach the threshold of
            // 180.
            if (type == 706) player.spammedProjectileCount += 14;
            if (player.spammedProjectileCount >= 180)
            {
               if (!player.isProjectileSpammer)
               {
                  // The server slot is never flagged, so it always gets the 5-second block and the
                  // repeat branch never runs for it.
                  if (spawner != 255) player.isProjectileSpammer = true;
                  player.blockProjectileRecieveTime = 300;
                  ClientChat.Notice("[Anti Lag] Detected projectile spam from " + (spawner == 255 ? "the Server!" : player.name + ". They have been flagged as a projectile spammer & their projectiles have been blocked for 5 seconds."));
               }
               else
               {
                  player.blockProjectileRecieveTime = 900;
                  ClientChat.Notice("[Anti Lag] Detected projectile spam from known spammer " + player.name + ". Their projectiles have been blocked for 15 seconds.");
               }
            }
         }

         // Also deactivates the projectile already in the slot, so blocking removes the local copy
         // as well as refusing the update.
         if (GlobalBlockedProjTime > 0 || player.blockProjectileRecieveTime > 0)
         {
            if (projectile != null && projectile.active) projectile.active = false;
            return true;
         }

         return false;
      }

      public static bool ShouldBlockIncomingSound(int playerIndex)
      {
         if (playerIndex < 0 || playerIndex > 255 || playerIndex == Main.myPlayer) return false;
         var player = Main.player[playerIndex];
         // Existing blocks and NoSoundsTime apply even when AntiLagSounds is off; the setting only
         // controls counting and new blocks.
         if (player.blockSoundRecieveTime > 0 || NoSoundsTime > 0) return true;
         if (!AntiLagSounds) return false;
         player.spammedSoundCount++;
         // The sound that reaches 100 is itself blocked, along with all that follow while the
         // timer runs.
         if (player.spammedSoundCount >= 100)
         {
            if (!player.isSoundSpammer)
            {
               if (playerIndex != 255) player.isSoundSpammer = true;
               player.blockSoundRecieveTime = 300;
               ClientChat.Notice("[Anti Lag] Detected sound spam from " + (playerIndex == 255 ? "the Server!" : player.name + ". They have been flagged as a sound spammer & their sounds have been blocked for 5 seconds."));
            }
            else
            {
               player.blockSoundRecieveTime = 900;
               ClientChat.Notice("[Anti Lag] Detected sound spam from known spammer " + player.name + ". Their sounds have been blocked for 15 seconds.");
            }

            return true;
         }

         return false;
      }

      public static bool ShouldBlockIncomingParticle(ParticleOrchestraType type, int playerIndex)
      {
         // Unlike sounds, turning AntiLagParticles off also ignores block timers already set.
         if (!AntiLagParticles || playerIndex < 0 || playerIndex > 255) return false;

         switch (type)
         {
            // These types are never blocked or counted.
            case ParticleOrchestraType.NightsEdge:
            case ParticleOrchestraType.SilverBulletSparkle:
            case ParticleOrchestraType.TrueNightsEdge:
            case ParticleOrchestraType.Excalibur:
            case ParticleOrchestraType.TrueExcalibur:
            case ParticleOrchestraType.TerraBlade:
            case ParticleOrchestraType.ChlorophyteLeafCrystalShot:
            case ParticleOrchestraType.SlapHand:
            case ParticleOrchestraType.FlyMeal:
            case ParticleOrchestraType.WaffleIron:
               return false;
         }

         var player = Main.player[playerIndex];
         if (player.blockParticleRecieveTime > 0) return true;
         // Slot 255 is never counted here, which is why the flagging below needs no server check.
         if (playerIndex < 255) player.spammedParticleCount++;
         if (player.spammedParticleCount >= 360)
         {
            if (!player.isParticleSpammer)
            {
               player.isParticleSpammer = true;
               player.blockParticleRecieveTime = 300;
               ClientChat.Notice("[Anti Lag] Detected particle spam from " + player.name + ". They have been flagged as a particle spammer & their particles have been blocked for 5 seconds.");
            }
            else
            {
               // Repeat particle offenders are blocked for 600 updates, shorter than the 900 used
               // for projectiles, sounds and nebula events.
               player.blockParticleRecieveTime = 600;
               ClientChat.Notice("[Anti Lag] Detected particle spam from known spammer " + player.name + ". Their particles have been blocked for 10 seconds.");
            }

            return true;
         }

         return false;
      }

      public static void CleanupGores()
      {
         // Marks every gore slot inactive in one pass.
         for (int i = 0; i < Main.gore.Length; i++) Main.gore[i].active = false;
         ClientChat.Info("Cleaned up gores.");
      }

      /// <summary>
      /// Ignores any arguments.
      /// </summary>
      internal static void CleanGoresCommand(CommandContext command)
      {
         CleanupGores();
      }

      internal static void AntiLagCommand(CommandContext command)
      {
         // If any of the four measures is off, all four are turned on; they are turned off only
         // when all four were on.
         bool newValue = !AntiLagProjectiles || !AntiLagSounds || !AntiLagParticles || !AntiLagFps;
         AntiLagProjectiles = AntiLagSounds = AntiLagParticles = AntiLagFps = newValue;
         ClientChat.Info("Anti-Lag measures " + (newValue ? "en" : "dis") + "abled.");
      }

      internal static void ParticleLimiterCommand(CommandContext command)
      {
         int limit;
         // A numeric argument sets the limit and always enables the limiter; 20 is clamped to 50.
         // No argument or a non-numeric one just toggles it.
         if (command.Parts.Length > 1 && int.TryParse(command.Parts[1], out limit))
         {
            ParticleLimit = Utils.Clamp(limit, 50, 6000);
            ParticleLimiter = true;
         }
         else ParticleLimiter = !ParticleLimiter;

         ClientChat.Info("Particle Limiter " + (ParticleLimiter ? "enabled (" + ParticleLimit + " max)" : "disabled"));
      }

      internal static void DustCommand(CommandContext command)
      {
         if (command.Parts.Length > 1)
         {
            int percent;
            // A trailing percent sign is accepted, so "35%" sets 35; anything outside 0 to 100
            // leaves the level unchanged.
            if (int.TryParse(command.Parts[1].TrimEnd('%'), out percent) && percent >= 0 && percent <= 100)
            {
               DustLevel = percent;
               ClientChat.Info("Dust level changed to " + DustLevel + "%");
            }
            else
            {
               ClientChat.Error("Invalid Dust level (0 - 100)");
            }

            return;
         }

         ClientChat.Info("Dust level is " + DustLevel + "%");
      }

      public static bool ShouldBlockIncomingNebula(int playerIndex)
      {
         if (playerIndex < 0 || playerIndex > 255 || playerIndex == Main.myPlayer) return false;
         var player = Main.player[playerIndex];
         // No setting turns this check off; remote players are always counted, and 50 events
         // trigger a block.
         if (player.blockNebulaRecieveTime > 0) return true;
         player.spammedNebulaCount++;
         if (player.spammedNebulaCount >= 50)
         {
            if (!player.isNebulaSpammer)
            {
               if (playerIndex != 255) player.isNebulaSpammer = true;
               player.blockNebulaRecieveTime = 300;
               ClientChat.Notice("[Anti Lag] Detected NebulaLevelUp spam from " + (playerIndex == 255 ? "the Server!" : player.name + ". They have been flagged as a Nebula spammer & their NebulaLevelUp packets have been blocked for 5 seconds."));
            }
            else
            {
               player.blockNebulaRecieveTime = 900;
               ClientChat.Notice("[Anti Lag] Detected NebulaLevelUp spam from known spammer " + player.name + ". Their NebulaLevelUp packets have been blocked for 15 seconds.");
            }

            return true;
         }

         return false;
      }
   }
}
