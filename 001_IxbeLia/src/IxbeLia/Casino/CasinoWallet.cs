using System;
using System.IO;
using Newtonsoft.Json.Linq;
using IxbeLia.Core;
using IxbeLia.Games;
using IxbeLia.Identity;
using IxbeLia.Languages;

namespace IxbeLia.Casino;


///<summary> The wallet shared by every casino game on the client. </summary>
public static class CasinoWallet
{
    /// <summary> Chips the wallet starts with, when no game has been won yet. </summary>
    public const int StartChips = 1000;

    /// <summary> Chips a point on the <see cref="Scores.GlobalScore">Global Score</see> arcade
    /// ladder is worth. </summary>
    public const int ChipsPerPoint = 2;

    /// <summary> Least gift the house hands out when the wallet cannot pay a stake
    /// (the Safety Net). </summary>
    public const int Gift = 300;

    /// <summary> Score boards of the casino games. </summary>
    private const int PokerBoard = 6;
    private const int BlackjackBoard = 7;
    private const int BetsBoard = 8;

    public static long PokerNet;
    public static long BlackjackNet;
    public static long BetsChips;
    public static int BetsWins, BetsLosses, BetsEven;
    public static long Gifts;
    public static int GiftCount;

    /// <summary> Chips sitting on a table right now. </summary>
    public static long OnTable;

    public static int PokerWins, PokerLosses, PokerSplits;
    public static int BlackjackWins, BlackjackLosses, BlackjackPushes;

    /// <summary> Chips coming from the games of <see cref="Scores"/>: the starting chips
    /// plus the points of the global score. </summary>
    public static long FromGames
    {
        get
        {
            ulong id = ClientIdentity.Id;
            var (p, q, b, f, m) = Scores.GlobalParts(id);
            int score = p + q + b + f + m + Scores.BreakoutPart(id);
            // Starts at 1000 and adds 2 chips per score point, multiplied as long. A score of 750
            // gives 2500.
            return 1000 + score * (long) ChipsPerPoint;
        }
    }

    public static long Total
    {
        get
        {
            // Load reads the file only once, and later calls keep the fields in memory.
            Load();
            // The sum never drops below zero, even when the games' net is deeply negative.
            return Math.Max(0, FromGames + PokerNet + BlackjackNet + BetsChips + Gifts);
        }
    }

    /// <summary> Chips free to bring to a table. </summary>
    public static long Free => Math.Max(0, Total - OnTable);

    #region RivalBets

    /// <summary> Takes the whole stake out of the wallet (false if it does not have it). </summary>
    public static bool ChargeBet(long chips)
    {
        Load();
        // A stake must be positive and fit in the free chips, meaning those not already on a
        // table.
        if (chips <= 0 || chips > Free) return false;
        // The stake leaves the wallet at once. BetResult later adds back the whole payout, stake
        // included.
        BetsChips -= chips;
        Save();
        return true;
    }

    /// <summary> Puts a stake back into the wallet: a canceled bet gets it back whole. </summary>
    public static void RefundBet(long chips)
    {
        Load();
        BetsChips += chips;
        Save();
    }

    /// <summary> The bet is paid: the chips it brings back (0 for a lost one) go into the
    /// wallet and the correspondent count grows. </summary>
    public static void BetResult(long stake, long payout)
    {
        Load();
        // The payout is the full return. Stake 100 with payout 250 is a win of 150, payout 100
        // counts as even, and 0 as a loss.
        BetsChips += payout;
        if (payout > stake) BetsWins++;
        else if (payout < stake) BetsLosses++;
        else BetsEven++;
        Scores.RecordCasino(BetsBoard, BetsChips, BetsWins, BetsLosses, BetsEven);
        Save();
    }
    #endregion
    
    #region Blackjack & Poker Games
    /// <summary> Annotates the chips taken to a table (false if there are not that many). </summary>
    public static bool Take(long chips)
    {
        Load();
        if (chips <= 0 || chips > Free) return false;
        // This only marks chips as on the table. The total changes only in Settle.
        OnTable += chips;
        Save();
        return true;
    }

    /// <summary> Every chip goes back to the wallet (the table is cleared). </summary>
    public static void Return()
    {
        Load();
        // Saves only when something changed.
        if (OnTable != 0) { OnTable = 0; Save(); }
    }

    /// <summary> Settles the results: the winnings come back into the wallet. </summary>
    /// <param name="poker">Game: true Poker, false Blackjack</param>
    /// <param name="delta">Chips won (or lost, if negative)</param>
    /// <param name="stackNow">Chips the player still has on the table for real</param>
    /// <param name="result">1 won, 0 even, -1 lost (the correspondent count); leaving in the middle of a hand counts as lost</param>
    public static void Settle(bool poker, long delta, long stackNow, int result = -1)
    {
        Load();
        if (poker)
        {
            // Only the net moves the total. OnTable is then set to what is really left on the
            // table.
            PokerNet += delta;
            if (result > 0) PokerWins++;
            else if (result < 0) PokerLosses++;
            else PokerSplits++;
            Scores.RecordCasino(PokerBoard, PokerNet, PokerWins, PokerLosses, PokerSplits);
        }
        else
        {
            BlackjackNet += delta;
            if (result > 0) BlackjackWins++;
            else if (result < 0) BlackjackLosses++;
            else BlackjackPushes++;
            Scores.RecordCasino(BlackjackBoard, BlackjackNet, BlackjackWins, BlackjackLosses,
                BlackjackPushes);
        }
        // A negative stack is read as zero.
        OnTable = Math.Max(0, stackNow);
        Save();
    }
    #endregion

    #region SafetyNet
    /// <summary> Not enough free chips for a stake: the house gives the missing chips,
    /// at least <see cref="Gift"/>. </summary>
    public static bool GiftIfBroke(long needed)
    {
        Load();
        // With enough free chips nothing is given. A needed of zero or less never triggers a gift,
        // since Free is never negative.
        if (Free >= needed) return false;

        // The house gives the missing chips, but at least 300. Free 50 with needed 200 gives 300,
        // and free 0 with needed 1000 gives 1000.
        long gift = Math.Max(Gift, needed - Free);
        Gifts += gift;
        GiftCount++;
        Save();
        ClientChat.Info(L10n.F(
            "Out of chips: the house gives you {0} chips. Good luck!", gift.ToString("N0")));
        return true;
    }
    #endregion

    private static bool _loaded;

    private static string FilePath => Path.Combine(ClientSettings.IxbeLiaFolder, "casino.json");

    public static void Load()
    {
        // A failed read still counts as loaded and keeps whatever was read before the failure.
        if (_loaded) return;
        _loaded = true;
        try
        {
            if (!File.Exists(FilePath)) return;
            JObject o = JObject.Parse(File.ReadAllText(FilePath));
            // Missing keys read as zero, so files with fewer keys still load.
            PokerNet = (long?) o["PokerNet"] ?? 0L;
            BlackjackNet = (long?) o["BlackjackNet"] ?? 0L;
            BetsChips = (long?) o["BetsChips"] ?? 0L;
            BetsWins = (int?) o["BetsWins"] ?? 0;
            BetsLosses = (int?) o["BetsLosses"] ?? 0;
            BetsEven = (int?) o["BetsEven"] ?? 0;
            Gifts = (long?) o["Gifts"] ?? 0L;
            GiftCount = (int?) o["GiftCount"] ?? 0;
            PokerWins = (int?) o["PokerWins"] ?? 0;
            PokerLosses = (int?) o["PokerLosses"] ?? 0;
            PokerSplits = (int?) o["PokerSplits"] ?? 0;
            BlackjackWins = (int?) o["BlackjackWins"] ?? 0;
            BlackjackLosses = (int?) o["BlackjackLosses"] ?? 0;
            BlackjackPushes = (int?) o["BlackjackPushes"] ?? 0;
            // OnTable is never saved, so chips left on a table when the client closed are free
            // again on the next run.
            OnTable = 0;
        }
        catch (Exception e) { ClientLog.LogException(e); }
    }

    private static void Save()
    {
        try
        {
            Directory.CreateDirectory(ClientSettings.IxbeLiaFolder);
            JObject o = new JObject
            {
                ["PokerNet"] = PokerNet,
                ["BlackjackNet"] = BlackjackNet,
                ["BetsChips"] = BetsChips,
                ["BetsWins"] = BetsWins,
                ["BetsLosses"] = BetsLosses,
                ["BetsEven"] = BetsEven,
                ["Gifts"] = Gifts,
                ["GiftCount"] = GiftCount,
                ["PokerWins"] = PokerWins,
                ["PokerLosses"] = PokerLosses,
                ["PokerSplits"] = PokerSplits,
                ["BlackjackWins"] = BlackjackWins,
                ["BlackjackLosses"] = BlackjackLosses,
                ["BlackjackPushes"] = BlackjackPushes
            };
            // The data is written to a side file first, so a failed write leaves the old file
            // untouched.
            string tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, o.ToString());
            if (File.Exists(FilePath)) File.Delete(FilePath);
            File.Move(tmp, FilePath);
        }
        catch (Exception e) { ClientLog.LogException(e); }
    }
}
