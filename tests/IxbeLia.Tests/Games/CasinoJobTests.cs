using System.Linq;
using IxbeLia.Casino;
using IxbeLia.Games;
using IxbeLia.Identity;
using Xunit;

namespace IxbeLia.Tests.Games
{
    /// <summary>The casino's games as its buttons play them, alone in a world: the tables run on this client.</summary>
    public class CasinoJobTests : System.IDisposable
    {
        public void Dispose()
        {
            CasinoWindow.Close();
            Play.Leave();
        }

        static int PokerHands => CasinoWallet.PokerWins + CasinoWallet.PokerLosses + CasinoWallet.PokerSplits;
        static int BlackjackRounds => CasinoWallet.BlackjackWins + CasinoWallet.BlackjackLosses + CasinoWallet.BlackjackPushes;
        static int Bets => CasinoWallet.BetsWins + CasinoWallet.BetsLosses + CasinoWallet.BetsEven;

        /// <summary>The casino's theme loads and plays while its window is open, with no error logged.</summary>
        [Fact]
        public void TheThemePlaysWhileTheCasinoIsOpen()
        {
            Play.InWorld();
            System.DateTime opened = System.DateTime.Now;
            CasinoWindow.OpenCards();
            Play.For(1);
            Assert.True(CasinoMusic.Playing, "the theme is not playing");
            Assert.DoesNotContain(IxbeLia.Core.ClientLog.Recent, e => e.when >= opened && e.report.Contains("Casino music"));
        }

        [Fact]
        public void PokerAgainstABotIsPlayedToTheShowdownAndSettledInTheWallet()
        {
            Play.InWorld();
            int hands = PokerHands;
            Assert.True(CasinoNet.HostPoker(10, 1000, 1, false));
            CasinoWindow.OpenCards();
            Play.Until(() =>
            {
                PokerTable t = CasinoNet.Poker;
                int me = CasinoNet.MySeat;
                // Checks and calls to the end.
                if (t.ToAct == me && t.Phase >= PokerPhase.Preflop && t.Phase <= PokerPhase.River)
                    CasinoNet.Act(t.ToCall(me) == 0 ? PokerAction.Check : PokerAction.Call, 0);
                return PokerHands > hands;
            }, 60);
            Assert.Equal(hands + 1, PokerHands);
            Assert.Equal(PokerPhase.Showdown, CasinoNet.Poker.Phase);
            Assert.Equal(CasinoNet.Poker.Seats[CasinoNet.MySeat].Stack, CasinoWallet.OnTable);
            CasinoNet.Close();
            Assert.Equal(0, CasinoWallet.OnTable);
        }

        [Fact]
        public void BlackjackRoundIsBetPlayedByTheHintAndPaid()
        {
            Play.InWorld();
            int rounds = BlackjackRounds;
            Assert.True(CasinoNet.HostBlackjack(10, 500, false));
            CasinoNet.Act(BlackjackAction.Bet, 20);
            Play.Until(() =>
            {
                BlackjackTable t = CasinoNet.Blackjack;
                int me = CasinoNet.MySeat;
                // The play the window hints at: hit, stand, double or split.
                if (t.Phase == BlackjackPhase.Playing && t.ToActSeat == me)
                    CasinoNet.Act(BlackjackHands.BestPlay(t.Seats[me].Hands[t.ToActHand].Cards, t.Dealer[0], t.CanDouble(me), t.CanSplit(me)), 0);
                return BlackjackRounds > rounds;
            }, 30);
            Assert.Equal(rounds + 1, BlackjackRounds);
            Assert.All(CasinoNet.Blackjack.Seats[CasinoNet.MySeat].Hands, h => Assert.InRange(h.Result, BlackjackResult.Lose, BlackjackResult.Blackjack));
            CasinoNet.Close();
        }

        /// <summary>More chips asked for than the wallet has free, when the house's gift cannot cover them all: the seat gets what left the wallet.</summary>
        [Fact]
        public void ChipsAddedAtTheSeatAreTheChipsTakenFromTheWallet()
        {
            Play.InWorld();
            Assert.True(CasinoNet.HostBlackjack(10, 500, false));
            // A wallet run 100 below nothing by earlier losses.
            long lost = CasinoWallet.FromGames + CasinoWallet.PokerNet + CasinoWallet.BlackjackNet + CasinoWallet.BetsChips + CasinoWallet.Gifts + 100;
            CasinoWallet.PokerNet -= lost;
            try
            {
                CasinoNet.AddChips(1000);
                Assert.Equal(CasinoWallet.OnTable, CasinoNet.Blackjack.Seats[CasinoNet.MySeat].Stack);
            }
            finally
            {
                CasinoWallet.PokerNet += lost;
                CasinoNet.Close();
            }
        }

        [Fact]
        public void SlotMachineSpinIsPaidByItsLines()
        {
            Play.InWorld();
            // Away from any table first, so only the spin can pay.
            BetsWindow.Test("leave");
            int bets = Bets;
            BetsWindow.Test("slots spin");
            Play.Until(() => Bets > bets, 10);
            Assert.Equal(bets + 1, Bets);
            // The result goes on the bets board.
            Assert.Contains(Scores.Ranking(Scores.Bets), e => e.Id == ClientIdentity.Id);
            BetsWindow.Test("leave");
        }

        [Fact]
        public void RouletteSpinPaysTheBetsOnTheNumber()
        {
            Play.InWorld();
            long chips = CasinoWallet.BetsChips;
            BetsWindow.Test("roulette bet");
            var bets = BetsNet.Mine.ToArray();
            Assert.NotEmpty(bets);
            BetsWindow.Test("roulette go");
            Assert.Equal(BetsPhase.Running, BetsNet.Phase);
            Play.Until(() => BetsNet.Phase == BetsPhase.Result, 20);
            Assert.Equal(BetsNet.Outcome, BetsNet.History[0]);
            long paid = bets.Sum(b => Roulette.Payout(b.Key, b.Value, BetsNet.Outcome));
            Assert.Equal(paid, BetsNet.LastPayout);
            // The stakes left the wallet when they were put down; the payout came back whole.
            Assert.Equal(chips - bets.Sum(b => b.Value) + paid, CasinoWallet.BetsChips);
            BetsWindow.Test("leave");
        }

        [Fact]
        public void HorseRaceBetsArePaidFromTheFinish()
        {
            Play.InWorld();
            long chips = CasinoWallet.BetsChips;
            BetsWindow.Test("horses bet");
            var bets = BetsNet.Mine.ToArray();
            Assert.NotEmpty(bets);
            BetsWindow.Test("horses go");
            HorseRace race = BetsNet.Race;
            long paid = bets.Sum(b => race.Payout(b.Key, b.Value));
            // Leaving while they run settles the race already decided.
            BetsWindow.Test("leave");
            Assert.Equal(race.Order[0], BetsNet.History[0]);
            Assert.Equal(paid, BetsNet.LastPayout);
            Assert.Equal(chips - bets.Sum(b => b.Value) + paid, CasinoWallet.BetsChips);
        }

        [Fact]
        public void BigWinsAreToldInTheChatAndATableLinkSeatsThePlayer()
        {
            Play.InWorld();
            // A jackpot is told even right after another win.
            CasinoNews.Won(CasinoGame.Slots, 12500, 1);
            Assert.Contains("JACKPOT! ", CasinoNews.LastLine);
            Assert.Contains(" won 12,500 chips on the slot machine!", CasinoNews.LastLine);
            CasinoNews.TableOpened(Terraria.Main.myPlayer, CasinoGame.Roulette, 7, "");
            Assert.StartsWith("clicked", BetsWindow.Test("click"));
            Assert.True(BetsNet.AtTable);
            Assert.Equal(CasinoGame.Roulette, BetsNet.Game);
            // The wallet: what is free is the total less what sits on a table.
            Assert.Equal(CasinoWallet.Total - CasinoWallet.OnTable, CasinoWallet.Free);
            BetsWindow.Test("leave");
        }

        /// <summary>A Roulette win on number 1 right after another report waits out the quiet period like any win but a slot Jackpot.</summary>
        [Fact]
        public void ARouletteWinOnNumberOneSoonAfterAnotherIsNotToldAgain()
        {
            Play.InWorld();
            CasinoNews.Won(CasinoGame.Poker, 8290);
            CasinoNews.Won(CasinoGame.Roulette, 5000, 1);
            Assert.DoesNotContain("on number 1!", CasinoNews.LastLine);
        }
    }
}
