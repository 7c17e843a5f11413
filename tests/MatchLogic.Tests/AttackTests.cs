/*
 * Plays whole matches on the shipped cards and checks attacks, special conditions, knock outs,
 * game ends, timeouts and a few engine helpers. The private helpers each send one host move and
 * return the resulting operation, and the scenario helpers chain them from a seeded start, so
 * several tests share the same opening turns. A refused move hands back the same operation object,
 * so Assert.Same marks a refusal and Assert.NotSame an accepted move. Every board check reads the
 * working board of the latest operation.
 */
using System.Linq;
using MatchLogic.Example;
using Xunit;
using Tag = MatchLogic.SpecialConditionEffect.EffectTag;

namespace MatchLogic.Tests
{
    /// <summary>
    /// Attacks, the between-turns checkup, knock outs, the end of the game, concede and timeouts,
    /// played on the shipped cards. Seed 4: player 1 (Cindercub, Fire, resists Grass) goes first
    /// against player 2's Mossling (Grass, 60 HP, weak to Fire). Seed 15: player 1's Sparkit goes
    /// first against player 2's Dewmole (Grass, 70 HP).
    /// </summary>
    public class AttackTests
    {
        /// <summary>
        /// Reads the given player's Active card from the operation's working board; the checks on
        /// damage and conditions go through it.
        /// </summary>
        private static CardEntity Active(MatchOperation op, int player) => Match.Active(op.workingBoard, player);

        /// <summary>
        /// Attaches the first basic energy card in the player's hand to that player's Active card;
        /// LINQ's First throws, failing the test, if the hand holds no basic energy.
        /// </summary>
        private static MatchOperation Attach(MatchOperation op, int player) => Match.Play(op, OperationType.Attach, player,
            Match.Hand(op, player).First(c => c.baseCardFormat == CardFormat.BasicEnergy).entityID, Active(op, player).entityID);

        /// <summary>
        /// Uses an attack of the player's Active card, picked by its attack ID such as ML-001-atk1,
        /// with no target given.
        /// </summary>
        private static MatchOperation Use(MatchOperation op, int player, string attack) =>
            Match.Play(op, OperationType.Use, player, Active(op, player).entityID, actionGuid: attack);

        private static MatchOperation Bench(MatchOperation op, int player, string name) => Match.Bench(op, player, Match.InHand(op, player, name));

        private static MatchOperation End(MatchOperation op, int player) => Match.Play(op, OperationType.End, player);

        /// <summary>Seed 4 up to player 1's second turn, each player having attached one energy.</summary>
        private static MatchOperation SecondRound(bool bench = false)
        {
            // Player 1 attaches and ends at once, since attacks are refused on the first turn; the
            // returned operation starts player 1's second turn.
            var op = End(Attach(Match.Started(4), 1), 1);
            // Bramblebuck goes to player 2's bench before player 2 attaches, so the knock-out
            // tests have a creature to promote.
            if (bench) op = Bench(op, 2, "Bramblebuck");
            return End(Attach(op, 2), 2);
        }

        /// <summary>Cindercub's Singe (20, twice that on Mossling) on this turn and the next one knocks Mossling out.</summary>
        private static MatchOperation SingeTwice(MatchOperation op) =>
            Use(End(Use(Attach(op, 1), 1, "ML-001-atk1"), 2), 1, "ML-001-atk1");

        [Fact]
        public void AttackNeedsItsEnergyAndNotTheFirstTurnThenDealsDamageWithWeaknessAndResistanceAndEndsTheTurn()
        {
            // On player 1's first turn one energy is attached, yet the attack is still refused
            // because it is the first turn.
            var op = Attach(Match.Started(4), 1);
            Assert.Same(op, Use(op, 1, "ML-001-atk1"));
            op = End(op, 1);
            // Player 2 has no energy attached yet, so Mossling's attack is refused.
            Assert.Same(op, Use(op, 2, "ML-003-atk1"));

            // With its energy attached Mossling attacks; Cindercub resists Grass and the check
            // expects no counters on it, and the turn passes back to player 1.
            op = Use(Attach(op, 2), 2, "ML-003-atk1");
            Assert.Equal(0, Active(op, 1).damageCounters);
            Assert.Equal(1, Match.CurrentPlayer(op));

            // Singe deals 20 and Mossling's Fire weakness doubles it to 40, which shows as 4
            // damage counters at 10 HP each; the attack then ends player 1's turn.
            op = Use(Attach(op, 1), 1, "ML-001-atk1");
            Assert.Equal(4, Active(op, 2).damageCounters);
            Assert.Equal(2, Match.CurrentPlayer(op));
        }

        [Fact]
        public void AttackEffectsFlipCoinsSetConditionsAndOfferAChoiceThatHeals()
        {
            var op = SecondRound();
            // The coin results passed to Match.Coins come before Hot Coin, which here burns
            // Mossling and leaves it with 4 counters.
            Match.Coins(op, true, false, true);
            op = Use(Attach(op, 1), 1, "ML-001-atk2");
            Assert.True(Active(op, 2).HasSpecialConditionEffect(Tag.Burn));
            Assert.Equal(4, Active(op, 2).damageCounters);

            // Mossling's third attack stops for a text choice; a copy of the selection is edited
            // and sent back through Host.Answer, which returns false for index 2 and true for
            // index 1.
            op = Use(Attach(op, 2), 2, "ML-003-atk3");
            var answer = op.GetPreviousSelection().CopySelection();
            ((TextSelection)answer.variableSelection).selectedIndex = 2;
            Assert.False(Host.Answer(op, answer));
            ((TextSelection)answer.variableSelection).selectedIndex = 1;
            Assert.True(Host.Answer(op, answer));
            // The accepted option takes Mossling from 4 counters to 3 and clears its Burn.
            Assert.Equal(3, Active(op, 2).damageCounters);
            Assert.False(Active(op, 2).HasSpecialConditionEffect(Tag.Burn));

            // Player 1 ends without attacking, then Mossling's second attack poisons Cindercub;
            // the check expects one counter on it.
            op = Use(Attach(End(op, 1), 2), 2, "ML-003-atk2");
            Assert.True(Active(op, 1).HasSpecialConditionEffect(Tag.Poison));
            Assert.Equal(1, Active(op, 1).damageCounters);
        }

        [Fact]
        public void ParalysisAndSleepStopAttackAndRetreatUntilTheCheckupEndsThemAndAttacksPlaceDamageAndMoveEnergy()
        {
            // Seed 15 with coin results set before any move; both players bench a second creature
            // so Sparkit's third attack has a bench to move energy to and Dewmole's attack has two
            // targets for counters.
            var op = Match.Started(15);
            Match.Coins(op, true, false, true);
            op = End(Bench(Attach(op, 1), 1, "Sparkit"), 1);
            op = End(Bench(Attach(op, 2), 2, "Dewmole"), 2);
            // Sparkit's first attack paralyzes Dewmole; player 2 may still attach energy, but
            // attacking and retreating are refused.
            op = Use(Attach(op, 1), 1, "ML-006-atk1");
            Assert.True(Active(op, 2).HasSpecialConditionEffect(Tag.Paralyze));
            op = Attach(op, 2);
            Assert.Same(op, Use(op, 2, "ML-005-atk1"));
            Assert.Same(op, Match.Play(op, OperationType.Retreat, 2));
            // Ending player 2's turn runs the checkup, which ends the paralysis.
            op = End(op, 2);
            Assert.False(Active(op, 2).HasSpecialConditionEffect(Tag.Paralyze));

            // Player 1's third energy goes on Sparkit for its second attack, which puts Dewmole to
            // sleep; the same two refusals follow and the end of player 2's turn clears the Sleep.
            op = Use(Attach(op, 1), 1, "ML-006-atk2");
            Assert.True(Active(op, 2).HasSpecialConditionEffect(Tag.Sleep));
            Assert.Same(op, Use(op, 2, "ML-005-atk1"));
            Assert.Same(op, Match.Play(op, OperationType.Retreat, 2));
            op = End(op, 2);
            Assert.False(Active(op, 2).HasSpecialConditionEffect(Tag.Sleep));

            // Sparkit now holds three energy, one from each of player 1's turns, so its third
            // attack needs no attach; it asks which energy moves, the first option is reparented
            // to the benched Sparkit, leaving 3 − 1 = 2 on the Active, and Dewmole carries 6
            // counters.
            op = Use(op, 1, "ML-006-atk3");
            var reparent = op.GetPreviousSelection().CopySelection();
            var energy = ((ReparentSelection)reparent.variableSelection).reparentOptions[0];
            energy.SetNewParentEntityID(op.workingBoard.p1Bench[0].entityID);
            Assert.True(Host.Answer(op, reparent));
            Assert.Equal(energy.entityID, op.workingBoard.p1Bench[0].attachedEnergy.Single().entityID);
            Assert.Equal(2, Active(op, 1).attachedEnergy.Count);
            Assert.Equal(6, Active(op, 2).damageCounters);

            // With no condition left Dewmole's retreat is accepted; that result is discarded and
            // the test goes on from op with the attack instead.
            Assert.NotSame(op, Match.Play(op, OperationType.Retreat, 2));
            // Dewmole's attack asks where its damage counters go: 4 on the first target is
            // refused, while 1 on the Active Sparkit and 2 on the benched one are accepted.
            op = Use(op, 2, "ML-005-atk1");
            var damage = op.GetPreviousSelection().CopySelection();
            var placed = ((DamageSelection)damage.variableSelection).finalDamageSelections;
            placed[0].newDamageCounters = 4;
            Assert.False(Host.Answer(op, damage));
            placed[0].newDamageCounters = 1;
            placed[1].newDamageCounters = 2;
            Assert.True(Host.Answer(op, damage));
            Assert.Equal(1, Active(op, 1).damageCounters);
            Assert.Equal(2, op.workingBoard.p1Bench[0].damageCounters);
        }

        [Fact]
        public void RetreatEndsTheSpecialConditionsOfTheCreatureThatLeavesTheActiveSpot()
        {
            // Hot Coin burns Mossling, then player 2 retreats it to Bramblebuck; the two
            // ChooseFirst calls answer the selections the retreat raises, and Mossling reaches the
            // bench without its Burn.
            var op = SecondRound(bench: true);
            Match.Coins(op, true, false);
            op = Use(Attach(op, 1), 1, "ML-001-atk2");
            var mossling = Active(op, 2).entityID;
            Assert.True(Active(op, 2).HasSpecialConditionEffect(Tag.Burn));

            op = Match.Play(op, OperationType.Retreat, 2);
            Match.ChooseFirst(op);
            Match.ChooseFirst(op);
            Assert.Equal(mossling, op.workingBoard.p2Bench.Single().entityID);
            Assert.False(op.workingBoard.p2Bench.Single().HasSpecialConditionEffect(Tag.Burn));
        }

        [Fact]
        public void KnockedOutCreatureIsDiscardedWithItsEnergyTheAttackerTakesAPrizeAndTheOwnerPromotes()
        {
            // Two Singes put 8 counters, 80 damage, on the 60 HP Mossling; player 1 is asked
            // first, for the prize, and player 2 next, for the promotion.
            var op = SingeTwice(SecondRound(bench: true));
            Assert.Equal("p1", op.GetPreviousSelection().selectingPlayerID);
            int hand = Match.Hand(op, 1).Count;
            Match.ChooseFirst(op);
            Assert.Equal("p2", op.GetPreviousSelection().selectingPlayerID);
            Match.ChooseFirst(op);

            // Taking one prize leaves 5 of the 6 slots filled and adds one card to player 1's
            // hand; Mossling and its one Grass Energy go to the discard, sorted by name descending
            // so the compared order is fixed.
            Assert.Equal(OperationStatus.Finished, op.status);
            Assert.Equal(5, op.workingBoard.p1Prize.Count(p => p != null));
            Assert.Equal(hand + 1, Match.Hand(op, 1).Count);
            Assert.Equal(new[] { "Mossling", "Grass Energy" }, op.workingBoard.p2Discard.Select(c => c.cardName).OrderByDescending(n => n));
            // Bramblebuck is promoted and the turn belongs to player 2.
            Assert.Equal("Bramblebuck", Active(op, 2).cardName);
            Assert.Equal(2, Match.CurrentPlayer(op));
        }

        [Fact]
        public void CardMatchPairsEachCardOnceAndKeepsTheMatchedCardsInFront()
        {
            // groupA holds two Fire Energy around one other card and groupB two more Fire Energy;
            // matching by card name pairs each energy once.
            var board = Match.Started(4).workingBoard;
            var cards = board.p1Deck.Concat(board.p1Hand).ToList();
            var energy = cards.Where(c => c.cardName == "Fire Energy").Take(4).ToList();
            var other = cards.First(c => c.cardName != "Fire Energy");
            var groupA = new System.Collections.Generic.List<CardEntity> { energy[0], other, energy[1] };
            var groupB = new System.Collections.Generic.List<CardEntity> { energy[2], energy[3] };

            var matches = new CardMatcher().FindAndSortCardMatches(groupA, groupB, [CardFilter.CardFilterType.CardName]);
            Assert.Equal(new[] { energy[0], energy[1] }, matches.Item1);
            Assert.Equal(new[] { energy[2], energy[3] }, matches.Item2);
            // FindAndSortCardMatches also reorders groupA in place, matched cards first and the
            // unmatched card last.
            Assert.Equal(new[] { energy[0], energy[1], other }, groupA);
        }

        [Fact]
        public void ARainbowEnergyCountCountsEveryEnergy()
        {
            var op = Match.Started(4);
            // A CardCountVariable read from JSON that counts energy under the Rainbow filter on
            // cards in its owner's hand; the check expects it to equal the number of basic energy
            // cards in player 1's hand, whatever their type.
            var count = Newtonsoft.Json.JsonConvert.DeserializeObject<NumberVariable>(@"{""$type"": ""MatchLogic.CardCountVariable"",
                ""checkEnergyCount"": true, ""energyTypeFilter"": ""Rainbow"", ""cardGrouping"": {""entityLocations"": [{""category"": ""SelfPlayer"",
                ""entityPositions"": [""Hand""]}], ""groupingSize"": {""$type"": ""MatchLogic.AllNumberVariableTotal""}}}", DeserializeResolver.settings);
            int energy = Match.Hand(op, 1).Count(c => c.baseCardFormat == CardFormat.BasicEnergy);
            // With no energy in hand the final check could pass on zero, so the hand must hold
            // some.
            Assert.NotEqual(0, energy);
            Assert.Equal(energy, count.GetVariableValue(Active(op, 1), new StateInformation(op)).value);
        }

        [Fact]
        public void AKnockOutByAnAttackThatAlsoBurnsIsRecordedUnderTheAttacksName()
        {
            // Singe leaves Mossling with 4 counters and player 2 ends; Hot Coin then knocks
            // Mossling out, and the last CardKnockedOutByAction entry on it names the attack
            // rather than the Burn it can apply.
            var op = End(Use(Attach(SecondRound(bench: true), 1), 1, "ML-001-atk1"), 2);
            string mossling = Active(op, 2).entityID;
            Match.Coins(op, true);
            op = Use(Attach(op, 1), 1, "ML-001-atk2");
            Assert.Equal("Hot Coin", op.workingBoard.GetEntityByID(mossling).GetAllStringMetaData(MetaDataKey.CardKnockedOutByAction).Last());
        }

        [Fact]
        public void GameEndsWithAWinnerOnTheLastPrizeOnNoCreatureLeftAndOnAnEmptyDeck()
        {
            // noCreature: player 2 has no bench, so the knock out leaves no creature; ChooseFirst
            // answers player 1's prize choice.
            var noCreature = SingeTwice(SecondRound());
            Match.ChooseFirst(noCreature);
            var lastPrize = SecondRound(bench: true);
            // lastPrize: removing five of player 1's six prizes leaves one, so the knock out takes
            // the last prize.
            lastPrize.workingBoard.p1Prize.RemoveRange(0, 5);
            lastPrize = SingeTwice(lastPrize);
            Match.ChooseFirst(lastPrize); // the last prize; player 2 is not asked to promote
            // deckOut: player 2's deck is emptied before player 1 ends, so player 2 has no card to
            // draw when its turn starts.
            var deckOut = SecondRound();
            deckOut.workingBoard.p2Deck.Clear();
            deckOut = End(deckOut, 1);

            foreach (var op in new[] { noCreature, lastPrize, deckOut })
            {
                Assert.Equal(OperationStatus.Finished, op.status);
                Assert.True(op.workingBoard.isGameOver);
                Assert.Equal(1, Match.Player(op, 1).GetMetaData<int>(MetaDataKey.PlayerWinConditions));
                Assert.Equal(0, Match.Player(op, 2).GetMetaData<int>(MetaDataKey.PlayerWinConditions));
                Assert.Equal(1, op.actionModifications.OfType<EndGameModification>().Single().winner);
            }
            // Player 1's stats credit Cindercub, ML-001, with 80 damage, the two Singes of 40
            // each.
            var stats = noCreature.actionModifications.OfType<EndGameModification>().Single().player1Stats;
            Assert.Equal("ML-001", stats.mvpCardSourceID);
            Assert.Equal(80, stats.damageDealt);
        }

        [Fact]
        public void TimeoutsAnswerSelectionsEndTheTurnAndQuitEndsTheGameForTheOtherPlayer()
        {
            // Every setup selection is answered by timeout until the match stops waiting; the
            // timeout answers still give player 2 an Active.
            var op = Match.Start(4);
            while (op.status == OperationStatus.WaitingForInput)
            {
                op.HandlePlayerSelectionTimeOut();
                op.Handle();
            }
            Assert.NotNull(Active(op, 2));
            // An EndTurnTimeout from player 1 passes the turn to player 2.
            op = Match.Play(op, OperationType.EndTurnTimeout, 1);
            Assert.Equal(2, Match.CurrentPlayer(op));

            // Quit, forced quit and match timeout are each played from the same op, so each branch
            // is checked alone; the quit by player 1 and the forced quit by player 2 give the win
            // to the other player, with the end reason recorded on the winner.
            var quit = Match.Play(op, OperationType.Quit, 1);
            var forced = Match.Play(op, OperationType.TimeoutForceQuit, 2);
            var matchTimeout = Match.Play(op, OperationType.MatchTimeout, 2);
            Assert.True(quit.workingBoard.isGameOver);
            Assert.Equal(1, Match.Player(quit, 2).GetMetaData<int>(MetaDataKey.PlayerWinConditions));
            Assert.Equal(1, Match.Player(forced, 1).GetMetaData<int>(MetaDataKey.PlayerWinConditions));
            Assert.Equal("[OpponentTimeout]", Match.Player(forced, 1).GetMetaData<string>(MetaDataKey.GameEndReason));
            Assert.Equal("[OpponentMatchTimeout]", Match.Player(matchTimeout, 1).GetMetaData<string>(MetaDataKey.GameEndReason));
        }

        [Fact]
        public void AnswersOutsideTheSelectionsLimitsAreRefused()
        {
            // Seed 15 stops at the first setup selection; an empty answer, two offered cards and
            // an answer holding a hand energy card are each refused, and one offered card is
            // accepted.
            var op = Match.Start(15);
            var offered = ((EntitySelection)op.GetPreviousSelection().variableSelection).selectionGroups[0].validOptions;
            Assert.False(Match.Choose(op));
            Assert.False(Match.Choose(op, offered[0].entityID, offered[1].entityID));
            var answer = op.GetPreviousSelection().CopySelection();
            var energy = Match.Hand(op, 1).First(c => c.baseCardFormat == CardFormat.BasicEnergy);
            ((EntitySelection)answer.variableSelection).selectionGroups[0].selectedOptions.Add(new CardAddress(energy.entityID, energy.currentPos));
            Assert.False(Host.Answer(op, answer));
            Assert.True(Match.Choose(op, offered[0].entityID));
        }
    }
}
