/*
 * Exercises each kind of turn move on seeded starts through the Match helpers: benching, attaching
 * energy, evolving, items, supporters, stadiums, tools, abilities, retreating and ending the turn.
 * Each test pairs accepted moves with refused ones, told apart by whether the returned operation
 * is a new object, then reads counts, damage counters and HP from the working board.
 */
using System.Linq;
using Xunit;
using static MatchLogic.Tests.Match;

namespace MatchLogic.Tests
{
    /// <summary>
    /// The moves of a turn, each sent the way the host sends it; a refused move leaves the
    /// previous operation as the state of the match.
    /// </summary>
    public class TurnTests
    {
        /// <summary>
        /// Tells a benchable basic creature from other cards by its card source's format and stage.
        /// </summary>
        private static bool IsBasic(CardEntity card) => card.cardSource.cardFormat == CardFormat.Daldedor && card.cardSource.cardStage == CardStage.Basic;

        [Fact]
        public void PlaceBenchesBasicsFromHandUntilTheBenchIsFull()
        {
            var op = Started(252); // player 2 begins with six basics in hand
            // A non-basic from hand and a basic still in the deck are both refused.
            Assert.Same(op, Bench(op, 2, Hand(op, 2).First(c => !IsBasic(c)).entityID));
            Assert.Same(op, Bench(op, 2, op.workingBoard.p2Deck.First(IsBasic).entityID));
            // Five of the six basics fit; the bench then holds 5 and the sixth is refused.
            for (int i = 0; i < 5; i++)
            {
                var next = Bench(op, 2, Hand(op, 2).First(IsBasic).entityID);
                Assert.NotSame(op, next);
                op = next;
            }
            Assert.Equal(5, op.workingBoard.p2Bench.Count);
            Assert.Same(op, Bench(op, 2, Hand(op, 2).First(IsBasic).entityID));
        }

        [Fact]
        public void EnergyAttachesOncePerTurnAndPaysAttackCosts()
        {
            var op = Started(6); // player 1 begins, Cindercub active, two Fire Energy in hand
            string active = op.workingBoard.p1Active.entityID, foe = op.workingBoard.p2Active.entityID;
            // The first Fire Energy attaches; a second in the same turn is refused.
            op = Play(op, OperationType.Attach, 1, InHand(op, 1, "Fire Energy"), active);
            Assert.Single(op.workingBoard.p1Active.attachedEnergy);
            Assert.Same(op, Play(op, OperationType.Attach, 1, InHand(op, 1, "Fire Energy"), active));

            // After both players end, one energy is short of Hot Coin's cost and the attack is
            // refused; with the second energy it is accepted.
            op = Play(Play(op, OperationType.End, 1), OperationType.End, 2);
            Assert.Same(op, Play(op, OperationType.Use, 1, active, foe, BoardPos.NONE, "ML-001-atk2"));
            op = Play(op, OperationType.Attach, 1, InHand(op, 1, "Fire Energy"), active);
            Assert.Equal(2, op.workingBoard.p1Active.attachedEnergy.Count);
            Assert.NotSame(op, Play(op, OperationType.Use, 1, active, foe, BoardPos.NONE, "ML-001-atk2"));
        }

        [Fact]
        public void EvolveKeepsEnergyAndDamageButNotOnTheTurnTheBasicCameIntoPlay()
        {
            var op = Started(2); // player 1 begins, Cindercub active, Blazehound in hand
            string active = op.workingBoard.p1Active.entityID;
            // Refused on player 1's first turn, the turn the Active came into play.
            Assert.Same(op, Play(op, OperationType.Evolve, 1, InHand(op, 1, "Blazehound"), active));
            // Three counters are set directly so the evolution can be checked to keep them.
            op.workingBoard.p1Active.damageCounters = 3;
            op = Play(Play(op, OperationType.End, 1), OperationType.End, 2);
            op = Play(op, OperationType.Attach, 1, InHand(op, 1, "Fire Energy"), active);
            string benched = InHand(op, 1, "Cindercub");
            op = Bench(op, 1, benched);
            // The Cindercub benched this turn cannot evolve, while the Active, in play since an
            // earlier turn, can.
            Assert.Same(op, Play(op, OperationType.Evolve, 1, InHand(op, 1, "Blazehound"), benched));

            op = Play(op, OperationType.Evolve, 1, InHand(op, 1, "Blazehound"), active);
            var evolved = op.workingBoard.p1Active;
            Assert.Equal("Blazehound", evolved.cardName);
            // Blazehound keeps the 3 counters and the one energy attached this turn.
            Assert.Equal(3, evolved.damageCounters);
            Assert.Single(evolved.attachedEnergy);
        }

        [Fact]
        public void ItemHealsAndIsDiscarded()
        {
            var op = Started(2);
            op.workingBoard.p1Active.damageCounters = 5;
            // Berry Tonic asks for a target; choosing the Active takes it from 5 counters to 2,
            // and the card goes to the discard.
            op = Play(op, OperationType.Use, 1, InHand(op, 1, "Berry Tonic"), "", BoardPos.NONE, "ML-T01-use");
            Assert.True(Choose(op, op.workingBoard.p1Active.entityID));
            Assert.Equal(2, op.workingBoard.p1Active.damageCounters);
            Assert.Equal("Berry Tonic", op.workingBoard.p1Discard.Single().cardName);
        }

        [Fact]
        public void SupporterDrawsIsDiscardedAndOnlyOnePerTurn()
        {
            var op = Started(27); // Field Notes draws player 1 the other Field Notes
            int hand = Hand(op, 1).Count;
            op = Play(op, OperationType.Use, 1, InHand(op, 1, "Field Notes"), "", BoardPos.NONE, "ML-T02-use");
            // The hand ends two larger although Field Notes itself leaves it, so three cards are
            // drawn; the drawn Field Notes is then refused as a second supporter this turn.
            Assert.Equal(hand + 2, Hand(op, 1).Count);
            Assert.Equal("Field Notes", op.workingBoard.p1Discard.Single().cardName);
            Assert.Same(op, Play(op, OperationType.Use, 1, InHand(op, 1, "Field Notes"), "", BoardPos.NONE, "ML-T02-use"));
        }

        [Fact]
        public void StadiumLowersRetreatCostsAndANewOneDiscardsTheOld()
        {
            var op = Started(2); // both players hold Sunlit Grove
            // Player 2's Active retreats for 1 before the stadium and for 0 after player 1 places
            // Sunlit Grove, so the stadium lowers costs on both sides.
            Assert.Equal(1, op.workingBoard.p2Active.GetRetreatCost(new StateInformation(op)));
            op = Play(op, OperationType.Place, 1, InHand(op, 1, "Sunlit Grove"), "", BoardPos.BoardStadium);
            Assert.Equal(0, op.workingBoard.p2Active.GetRetreatCost(new StateInformation(op)));

            // Player 2 places its own Sunlit Grove the next turn; the stadium now belongs to
            // player 2 and player 1's copy is discarded.
            op = Play(Play(op, OperationType.End, 1), OperationType.Place, 2, InHand(op, 2, "Sunlit Grove"), "", BoardPos.BoardStadium);
            Assert.False(op.workingBoard.stadium.isPlayer1);
            Assert.Equal("Sunlit Grove", op.workingBoard.p1Discard.Single().cardName);
        }

        [Fact]
        public void ToolRaisesTheHPOfTheCreatureItIsAttachedTo()
        {
            var op = Started(2);
            // Bark Shield on player 1's Active brings its total HP to 100, while player 2's Active
            // stays at 60.
            op = Play(op, OperationType.Attach, 1, InHand(op, 1, "Bark Shield"), op.workingBoard.p1Active.entityID);
            Assert.Single(op.workingBoard.p1Active.attachedTools);
            Assert.Equal(100, op.workingBoard.p1Active.GetTotalHP(new StateInformation(op)));
            Assert.Equal(60, op.workingBoard.p2Active.GetTotalHP(new StateInformation(op)));
        }

        [Fact]
        public void AbilityOncePerTurnAndTriggeredActionOnBenching()
        {
            var op = Play(Started(6), OperationType.End, 1); // player 2: Bramblebuck active, Dewmole in hand
            string buck = op.workingBoard.p2Active.entityID;
            int deck = op.workingBoard.p2Deck.Count;
            // Bramblebuck's ability takes one card from the deck; a second use this turn is
            // refused.
            op = Play(op, OperationType.Use, 2, buck, "", BoardPos.NONE, "ML-004-use");
            Assert.Equal(deck - 1, op.workingBoard.p2Deck.Count);
            Assert.Same(op, Play(op, OperationType.Use, 2, buck, "", BoardPos.NONE, "ML-004-use"));

            // Benching Dewmole triggers an action that takes one more card, leaving the deck two
            // below where it started.
            op = Bench(op, 2, InHand(op, 2, "Dewmole"));
            Assert.Equal(deck - 2, op.workingBoard.p2Deck.Count);
        }

        [Fact]
        public void RetreatPaysWithChosenEnergyOncePerTurn()
        {
            var op = Started(2); // Cindercub (retreat 1) active, Sparkit and Fire Energy in hand
            var cub = op.workingBoard.p1Active;
            // Retreat is refused with an empty bench, then with no energy to pay the cost of 1.
            Assert.Same(op, Play(op, OperationType.Retreat, 1, cub.entityID));
            op = Bench(op, 1, InHand(op, 1, "Sparkit"));
            Assert.Same(op, Play(op, OperationType.Retreat, 1, cub.entityID));
            op = Play(op, OperationType.Attach, 1, InHand(op, 1, "Fire Energy"), cub.entityID);

            // The retreat asks first for the energy to pay with, then for the benched creature to
            // promote; Sparkit comes up and the Fire Energy is discarded.
            op = Play(op, OperationType.Retreat, 1, cub.entityID);
            Assert.True(Choose(op, op.workingBoard.p1Active.attachedEnergy[0].entityID));
            Assert.True(Choose(op, op.workingBoard.p1Bench[0].entityID));
            Assert.Equal("Sparkit", op.workingBoard.p1Active.cardName);
            Assert.Equal("Fire Energy", op.workingBoard.p1Discard.Single().cardName);
            op = Play(op, OperationType.Place, 1, InHand(op, 1, "Sunlit Grove"), "", BoardPos.BoardStadium); // retreat now free
            // Retreat stays refused although Sunlit Grove makes it free, since one retreat has
            // already been made this turn.
            Assert.Same(op, Play(op, OperationType.Retreat, 1, op.workingBoard.p1Active.entityID));
        }

        [Fact]
        public void EndPassesTheTurnExpiresThisTurnsEffectsAndDraws()
        {
            var started = Started(6);
            int firstTurn = started.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount);
            // Ending records the current turn count on player 1 as its last turn played.
            var op = Play(started, OperationType.End, 1);
            Assert.Equal(firstTurn, Player(op, 1).lastTurnPlayed);
            // Bramblebuck's ability leaves a status effect that lasts this turn; an End sent by
            // player 1, whose turn it is not, is refused.
            op = Play(op, OperationType.Use, 2, op.workingBoard.p2Active.entityID, "", BoardPos.NONE, "ML-004-use");
            Assert.NotEmpty(op.workingBoard.p2Active.GetAllAppliedStatusEffects());
            Assert.Same(op, Play(op, OperationType.End, 1));
            int hand = Hand(op, 1).Count;

            // Player 2's End hands the turn to player 1, who draws one card; the turn count reads
            // 3 and the ability's effect has expired.
            op = Play(op, OperationType.End, 2);
            Assert.Equal(1, CurrentPlayer(op));
            Assert.Equal(3, op.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount));
            Assert.Equal(hand + 1, Hand(op, 1).Count);
            Assert.Empty(op.workingBoard.p2Active.GetAllAppliedStatusEffects());
        }
    }
}
