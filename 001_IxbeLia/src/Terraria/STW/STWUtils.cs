/*
 * Gathers helpers for the STW game code: tile searches and solidity tests, skill-scaled damage
 * formulas, rectangle-against-ellipse overlap, entity distance and direction, helmet frame
 * resizing, weighted random choice, and saving a player as JSON. SavePlayerJSON relies on the two
 * serializer classes below it: CustomResolver drops properties declared on Mount, and
 * PlayerJsonConverter rewrites STWPlayer and STWItem values through a JObject. Patron keeps static
 * Steam ID and tier tables that LoadPatrons fills on a thread-pool thread from a downloaded text
 * list. Each Patron instance looks its own tier up in those tables, and the loader patches
 * Main.playerPatron afterward in case it was built before the list arrived.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Threading;
using Steamworks;

namespace Terraria.STW
{
  public static class STWUtils
  {
    /// <summary>
    /// Shared System.Random used by the tile search below.
    /// </summary>
    public static Random Random = new Random();
    /// <summary>
    /// Builds a fresh STWNPC on every call and sets it up through netDefaults, so callers get their
    /// own object.
    /// </summary>
    public static STWNPC GetNPCById(int id)
    {
      STWNPC newNPC = new STWNPC();
      newNPC.netDefaults(id);
      return newNPC;
    }

    /// <summary>
    /// Picks random offsets of -range to range-1 on each axis, since Random.Next excludes its upper
    /// bound. It keeps the first in-bounds, non-solid tile. After 100 misses it returns the start
    /// tile unchecked.
    /// </summary>
    public static void GetRandomClearTileWithInRange(
      int startTileX,
      int startTileY,
      int tileXRange,
      int tileYRange,
      out int tileX,
      out int tileY)
    {
      int attempts = 0;
      while (true)
      {
        // The cap is tested before drawing, so exactly 100 candidates are tried before falling
        // back.
        if (attempts == 100)
        {
          tileX = startTileX;
          tileY = startTileY;
          break;
        }
        tileX = startTileX + STWUtils.Random.Next(tileXRange * -1, tileXRange);
        tileY = startTileY + STWUtils.Random.Next(tileYRange * -1, tileYRange);
        ++attempts;
        if (TilePlacementValid(tileX, tileY) && !TileSolid(tileX, tileY))
          break;
      }
    }

    /// <summary>
    /// True when the tile lies inside the world grid, with x in [0, maxTilesX) and y in [0,
    /// maxTilesY).
    /// </summary>
    public static bool TilePlacementValid(int tileX, int tileY)
    {
      return tileX >= 0 && tileX < Main.maxTilesX && tileY >= 0 && tileY < Main.maxTilesY;
    }

    /// <summary>
    /// Counts a tile as solid only if it is in bounds, present, active, of a solid type, not
    /// inactive, not a half brick and unsloped. Sloped and half tiles therefore count as clear.
    /// </summary>
    public static bool TileSolid(int tileX, int tileY)
    {
      if (STWUtils.TilePlacementValid(tileX, tileY) && Main.tile[tileX, tileY] != null && (Main.tile[tileX, tileY].active() && Main.tileSolid[(int) Main.tile[tileX, tileY].type]) && (!Main.tile[tileX, tileY].inActive() && !Main.tile[tileX, tileY].halfBrick()))
        return (int) Main.tile[tileX, tileY].slope() == 0;
      return false;
    }

    /// <summary>
    /// Blends the base damage on a Gompertz curve driven by the player's skill level. At skill 0 it
    /// gives about 0.8*damage plus 0.4*damage*e^-lvl, and it rises toward 1.2*damage as skill
    /// grows. For example, damage 50 with level 10 and skill 10 gives rate 2.70, an inner value of
    /// -2.70, an outer value of -0.670 and 20*0.512+40 = 50.2, which truncates to 50.
    /// </summary>
    public static int modifyDamage1(int damage, Skill skill)
    {
      float baseDamage = (float) damage;
      float levelPart = baseDamage * 2f / 5f;
      float fixedPart = baseDamage * 4f / 5f;
      int skillLvl = 0;
      // The level comes from the local player's selected item, not from a parameter, and falls
      // back to the damage itself when it is below 1.
      int lvl = Main.player[Main.myPlayer].inventory[Main.player[Main.myPlayer].selectedItem].craftingLvl;
      if (lvl < 1)
        lvl = damage;
      // Skills other than the three listed leave skillLvl at 0, the bottom of the curve.
      switch (skill)
      {
        case Skill.Melee:
          skillLvl = Main.player[Main.myPlayer].meleeLvl;
          break;
        case Skill.Range:
          skillLvl = Main.player[Main.myPlayer].rangeLvl;
          break;
        case Skill.Magic:
          skillLvl = Main.player[Main.myPlayer].magicLvl;
          break;
      }
      float rate = (float) Math.Log((double) lvl) + 0.4f;
      float innerExponent = (float) -1 * rate / (float) lvl * (float) skillLvl;
      float outerExponent = (float) -1 * (float) lvl * (float) Math.Exp((double) innerExponent);
      float result = levelPart * (float) Math.Exp((double) outerExponent) + fixedPart;
      return (int) result;
    }

    /// <summary>
    /// Scales an item's damage by 1.5% per level the player's matching skill is above or below the
    /// item's crafting level. The gap is clamped to -10..20, so the multiplier runs from 0.85 to
    /// 1.30. For example, damage 40, skill 25 and item level 10 give a gap of 15, a multiplier of
    /// 1.225 and 49.25, which becomes 49.
    /// </summary>
    public static int modifyDamage2(Item item)
    {
      int skillLvl = 0;
      int itemLvl = (int) item.craftingLvl;
      int baseDamage = (int) item.damage;
      Skill skillType = STWItem.getSkillType(item);
      switch (skillType)
      {
        case Skill.Melee:
          skillLvl = Main.player[Main.myPlayer].meleeLvl;
          break;
        case Skill.Range:
          skillLvl = Main.player[Main.myPlayer].rangeLvl;
          break;
        case Skill.Magic:
          skillLvl = Main.player[Main.myPlayer].magicLvl;
          break;
      }
      int lvlDiff = skillLvl - itemLvl;
      if (lvlDiff < -10)
        lvlDiff = -10;
      else if (lvlDiff > 20)
        lvlDiff = 20;
      float damageMult = 1f + (float) lvlDiff * 1.5f / 100f;
      // Adding 0.25 before the int cast lifts values that fall just under a whole number.
      float result = (float) baseDamage * damageMult + 0.25f;
      return (int) result;
    }

    /// <summary>
    /// Uses the same clamped level gap as modifyDamage2 but returns the bonus as a percentage, from
    /// -15 to 30.
    /// </summary>
    public static float getDamageMod(Item item)
    {
      int skillLvl = 0;
      int itemLvl = (int) item.craftingLvl;
      Skill skillType = STWItem.getSkillType(item);
      switch (skillType)
      {
        case Skill.Melee:
          skillLvl = Main.player[Main.myPlayer].meleeLvl;
          break;
        case Skill.Range:
          skillLvl = Main.player[Main.myPlayer].rangeLvl;
          break;
        case Skill.Magic:
          skillLvl = Main.player[Main.myPlayer].magicLvl;
          break;
      }
      int lvlDiff = skillLvl - itemLvl;
      if (lvlDiff < -10)
        lvlDiff = -10;
      else if (lvlDiff > 20)
        lvlDiff = 20;
      float damageMod = 1.5f * (float) lvlDiff;
      return damageMod;
    }

    /// <summary>
    /// Tests the rectangle's centre and four corners against the ellipse. If none hit, it tests
    /// each edge midpoint, but only when that edge's coordinate lies strictly inside the ellipse's
    /// bounding span on that axis.
    /// </summary>
    public static bool CollidingEllipse(Microsoft.Xna.Framework.Rectangle myRect, Microsoft.Xna.Framework.Rectangle targetEllipse)
    {
      if (STWProjectile.isPointInEllipse(new Vector2((float) myRect.Center.X, (float) myRect.Center.Y), targetEllipse) || STWProjectile.isPointInEllipse(new Vector2((float) myRect.X, (float) myRect.Y), targetEllipse) || (STWProjectile.isPointInEllipse(new Vector2((float) (myRect.X + myRect.Width), (float) myRect.Y), targetEllipse) || STWProjectile.isPointInEllipse(new Vector2((float) myRect.X, (float) (myRect.Y + myRect.Height)), targetEllipse)) || STWProjectile.isPointInEllipse(new Vector2((float) (myRect.X + myRect.Width), (float) (myRect.Y + myRect.Height)), targetEllipse))
        return true;
      if (myRect.Top > targetEllipse.Top && myRect.Top < targetEllipse.Bottom)
      {
        Vector2 point = new Vector2((float) myRect.X, (float) myRect.Y);
        // Integer halving of Width puts the midpoint half a pixel left on odd widths.
        point.X = point.X + (float) (myRect.Width / 2);
        if (STWProjectile.isPointInEllipse(point, targetEllipse))
          return true;
      }
      if (myRect.Bottom > targetEllipse.Top && myRect.Bottom < targetEllipse.Bottom)
      {
        Vector2 point = new Vector2((float) myRect.X, (float) (myRect.Y + myRect.Height));
        point.X = point.X + (float) (myRect.Width / 2);
        if (STWProjectile.isPointInEllipse(point, targetEllipse))
          return true;
      }
      if (myRect.Left > targetEllipse.Left && myRect.Left < targetEllipse.Right)
      {
        Vector2 point = new Vector2((float) myRect.X, (float) myRect.Y);
        point.Y = point.Y + (float) (myRect.Height / 2);
        if (STWProjectile.isPointInEllipse(point, targetEllipse))
          return true;
      }
      if (myRect.Right > targetEllipse.Left && myRect.Right < targetEllipse.Right)
      {
        Vector2 point = new Vector2((float) (myRect.X + myRect.Width), (float) myRect.Y);
        point.Y = point.Y + (float) (myRect.Height / 2);
        if (STWProjectile.isPointInEllipse(point, targetEllipse))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Measures centre to centre. The second entity's centre uses integer halving, so an odd width
    /// or height is rounded down by half a pixel.
    /// </summary>
    public static float DistanceBetweenEntities(Entity entity1, Entity entity2)
    {
      Vector2 center1 = new Vector2(entity1.position.X + (float) entity1.width * 0.5f, entity1.position.Y + (float) entity1.height * 0.5f);
      float dx = (float) (entity2.position.X + (float) (entity2.width / 2)) - center1.X;
      float dy = (float) (entity2.position.Y + (float) (entity2.height / 2)) - center1.Y;
      return (float) Math.Sqrt((double) (dx * dx + dy * dy));
    }

    /// <summary>
    /// Returns -1 if the target is left of the base, 1 if right, and 0 when the centres share an X.
    /// </summary>
    public static int DirectionToEntity(Entity baseEntity, Entity target)
    {
      if ((double) target.Center.X < (double) baseEntity.Center.X)
        return -1;
      return (double) target.Center.X > (double) baseEntity.Center.X ? 1 : 0;
    }

    /// <summary>
    /// Treats the sheet as 56-pixel rows and rescales the frame to helmHeight rows. It assumes
    /// source.Height starts at 56. For example, Y 112 with helmHeight 60 becomes frame 2, so Y is
    /// 120 and Height is 60.
    /// </summary>
    public static Microsoft.Xna.Framework.Rectangle adjustHelmet(
      Microsoft.Xna.Framework.Rectangle source,
      int helmHeight)
    {
      source.Height += helmHeight - 56;
      source.Y = source.Y / 56;
      source.Y = source.Y * helmHeight;
      return source;
    }

    /// <summary>
    /// Opens the log in append mode and closes it on every call, so each line is flushed at once.
    /// </summary>
    public static void WriteToLog(string logText)
    {
      using (StreamWriter streamWriter = new StreamWriter("E:\\Documents\\stwlog.txt", true))
        streamWriter.WriteLine(logText);
    }

    /// <summary>
    /// Returns choices[i] with weight 2^(n-1-i), halving at each step, and the last entry always
    /// stops the loop. This holds if Next(max) yields 0..max-1. For n=3: Next(7)&lt;4 picks index 0
    /// with odds 4/7, then Next(3)&lt;2 picks index 1 with odds 2/7 overall, and Next(1) is always
    /// 0, so index 2 gets 1/7.
    /// </summary>
    public static int RandomNormalDistribution(int[] choices)
    {
      int length = choices.Length;
      int max = (int) Math.Pow(2.0, (double) length) - 1;
      int threshold = (int) Math.Pow(2.0, (double) (length - 1));
      int index;
      for (index = 0; Main.rand.Next(max) >= threshold; ++index)
      {
        --length;
        max = (int) Math.Pow(2.0, (double) length) - 1;
        threshold = (int) Math.Pow(2.0, (double) (length - 1));
      }
      return choices[index];
    }

    public static bool SavePlayerJSON(STWPlayer player, string path)
    {
      JsonSerializerSettings settings = new JsonSerializerSettings();
      settings.Error = (EventHandler<Newtonsoft.Json.Serialization.ErrorEventArgs>) ((sender, args) => { });
      settings.NullValueHandling = NullValueHandling.Ignore;
      settings.ContractResolver = (IContractResolver) new CustomResolver();
      settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
      settings.Converters.Add((JsonConverter) new PlayerJsonConverter());
      // Null values are omitted and reference loops are skipped, so back-pointers in the player
      // graph don't recurse.
      string s = JsonConvert.SerializeObject((object) player, Formatting.Indented, settings);
      // FileMode.Create overwrites any earlier save, and ".json" is always appended to the path.
      using (Stream output = (Stream) new FileStream(path + ".json", FileMode.Create))
      {
        using (BinaryWriter binaryWriter = new BinaryWriter(output))
        {
          // BinaryWriter.Write(string) puts a length prefix before the UTF-8 text, so the file
          // reads back with BinaryReader.ReadString, not as plain JSON.
          binaryWriter.Write(s);
          binaryWriter.Flush();
          output.Flush();
        }
      }
      return true;
    }
  }

  /// <summary>
  /// Suppresses properties whose declaring type is Mount or is null, so mount state never reaches
  /// the output.
  /// </summary>
  internal class CustomResolver : DefaultContractResolver
  {
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
      JsonProperty property = base.CreateProperty(member, memberSerialization);
      if (property.DeclaringType == typeof(Mount) || property.DeclaringType == (Type) null)
        property.ShouldSerialize = (Predicate<object>) (instanceOfMinion => false);

      return property;
    }
  }

  /// <summary>
  /// Handles only STWItem and STWPlayer, per CanConvert, by round-tripping them through a JObject.
  /// </summary>
  internal class PlayerJsonConverter : JsonConverter
  {
    // Set while FromObject writes the value itself, so that the serializer doesn't hand it back here.
    [ThreadStatic] private static bool writing;

    public override bool CanWrite { get { return !writing; } }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      Type type = value.GetType();
      if (type == (Type)null) Console.WriteLine("NULL!");
      JObject jobject;
      writing = true;
      try { jobject = (JObject)JToken.FromObject(value, serializer); }
      finally { writing = false; }

      // The player is written unchanged. An item gets an extra leading Item property built from
      // the value itself.
      if (value.GetType() == typeof(STWPlayer))
      {
        Console.WriteLine("Player being written!");
        jobject.WriteTo(writer);
      }
      else if(value.GetType() == typeof(STWItem)) 
      {
        Console.WriteLine("Item being written!");
        jobject.AddFirst(new JProperty("Item", value));
        jobject.WriteTo(writer);
      }
      else if(value.GetType() == typeof(Mount))
      {
        Console.WriteLine("Mount being written");
      }
      else
      {
        jobject.WriteTo(writer);
      }
    }
    /// <summary>
    /// Reading through this converter throws, so it serves for writing only.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      throw new NotSupportedException();
    }


    public override bool CanConvert(Type objectType)
    {
      if (objectType == typeof(STWItem) || objectType == typeof(STWPlayer))
      {
        return true;
      }
      return false;
    }

  }

  /// <summary>
  /// Static tables map Steam IDs to tiers and are shared by all instances. Instance fields keep 0,
  /// null and None if Steam calls fail.
  /// </summary>
  public class Patron
  {
    public static List<ulong> patronSteamIds = new List<ulong>();
    public static Dictionary<ulong, PatronTier> patronMap = new Dictionary<ulong, PatronTier>();

    private ulong steamID = 0;
    private string steamName = null;
    private PatronTier tier = PatronTier.None;

    /// <summary>
    /// Reads the local Steam ID and persona name. The tier is set only if the list has already
    /// loaded, and any exception leaves the defaults in place.
    /// </summary>
    public Patron()
    {
      try
      {
        ulong my_uint64 = SteamUser.GetSteamID().m_SteamID;
        AccountID_t my_uint32 = SteamUser.GetSteamID().GetAccountID();
        string name = SteamFriends.GetPersonaName();

        this.steamID = my_uint64;
        this.steamName = name;

        if (Patron.patronMap.ContainsKey(this.steamID) && this.tier == PatronTier.None)
          this.tier = Patron.patronMap[this.steamID];
      }
      catch { }
    }

    /// <summary>
    /// Checks membership in the ID list, independent of the stored tier.
    /// </summary>
    public bool isPatron()
    {
      return Patron.patronSteamIds.Contains(this.steamID);
    }

    public ulong getSteamID()
    {
      return this.steamID;
    }

    public string getSteamName()
    {
      return this.steamName;
    }

    /// <summary>
    /// Maps each tier to its display label, and None or any unlisted value to an empty string.
    /// </summary>
    public string getTierString()
    {
      switch (this.tier)
      {
        case PatronTier.Patron:
          return "STW Patron";
        case PatronTier.Triple:
          return "Triple STW Patron";
        case PatronTier.Bronze:
          return "Bronze Patron";
        case PatronTier.Silver:
          return "Silver Patron";
        case PatronTier.Gold:
          return "Gold Patron";
        case PatronTier.Amethyst:
          return "Amethyst Patron";
        case PatronTier.Ruby:
          return "Ruby Patron";
        case PatronTier.Diamond:
          return "Diamond Patron";
        default:
          return "";
      }
    }

    public PatronTier getTier()
    {
      return this.tier;
    }

    public void setTier(PatronTier tier)
    {
      this.tier = tier;
    }

    /// <summary>
    /// Returns at once. The tables fill later on a pool thread.
    /// </summary>
    public static void LoadPatrons()
    {
      ThreadPool.QueueUserWorkItem(new WaitCallback(Patron.LoadPatronsThread));
    }

    /// <summary>
    /// Parses lines of the form id|tier. For example, "123|2" adds ID 123 with tier value 2. Lines
    /// with fewer than two fields are skipped, and fields past the second are ignored. A failed
    /// download leaves str null, so nothing is added, but the player patch below still runs.
    /// </summary>
    private static void LoadPatronsThread(object ThreadContext)
    {
      WebClient webClient = new WebClient();
      Stream stream = (Stream) null;
      StreamReader streamReader = (StreamReader) null;
      string str = (string) null;

      try
      {
        stream = webClient.OpenRead("http://patrons.example/stw/patrons.txt");
        streamReader = new StreamReader(stream);
        str = streamReader.ReadToEnd();
      }
      catch { }
      if (str != null && str.Length > 0)
      {
        foreach (string line in str.Split(new string[2]
        {
          "\r\n",
          "\n"
        }, StringSplitOptions.RemoveEmptyEntries))
        {
          string[] strArray2 = line.Split(new char[1]
          {
            '|'
          });
          if (strArray2.Length < 2)
            continue;

          ulong id = Convert.ToUInt64(strArray2[0]);
          PatronTier tier = (PatronTier)Convert.ToInt32(strArray2[1]);

          Patron.patronSteamIds.Add(id);
          Patron.patronMap.Add(id, tier);
        }
      }
      // Covers a Main.playerPatron built before the list arrived. It fills in the tier only if
      // none was set.
      if (Main.playerPatron != null)
      {
        ulong id = Main.playerPatron.getSteamID();
        PatronTier tier = Main.playerPatron.getTier();

        if (Patron.patronMap.ContainsKey(id) && tier == PatronTier.None)
          Main.playerPatron.setTier(Patron.patronMap[id]);
      }
    }
  }
}
