/*
 * Runs the library's host-side checks on matches driven through Match, which wraps Host. Legality
 * checks, extra-data hints and the operation simulator are tried on a second-turn board. Most
 * tests end by comparing the operation's printed JSON with a copy taken beforehand, which proves
 * none of these calls changed the match. The debug tests confirm the debug actions work only in a
 * match started with debug. CardDataReloadTests pushes altered card data into a live board and
 * restores the shipped data afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MatchLogic.Example;
using MatchLogic.source.MatchLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MatchLogic.Tests
{
    public class HostCallTests
    {
        /// <summary>Turn 2: each player has attached one energy to the active; the second player to do so is in turn.</summary>
        internal static MatchOperation SecondTurnWithEnergy()
        {
            var first = Match.AttachEnergy(Match.Started());
            return Match.AttachEnergy(Match.Play(first, OperationType.End, Match.CurrentPlayer(first)));
        }

        [Fact]
        public void LegalityChecksAndHintsAnswerForTheMoveAndLeaveTheMatchUnchanged()
        {
            var operation = SecondTurnWithEnergy();
            int player = Match.CurrentPlayer(operation);
            var active = Match.Active(operation.workingBoard, player);
            string self = Match.Player(operation, player).entityID, state = operation.PrintJson();
            string[] attacks = active.cardSource.useActions.Select(a => a.actionGuid).ToArray();
            // Builds an operation for the player in turn without queueing or handling it, purely
            // to ask checks. The account name follows the player number.
            MatchOperation Move(OperationType type, string origin, string target = "") => new MatchOperation(
                new PlayerOperation(type, operation.matchID, origin, "", target, BoardPos.NONE, player == 1 ? "p1" : "p2"), operation);

            var energy = Match.Hand(operation, player).First(c => c.GetCardFormat(operation.workingBoard) == CardFormat.BasicEnergy);
            // A second energy this turn fails, which matches the energyLimit of 1 read from the
            // extra data below.
            Assert.False(Move(OperationType.Attach, energy.entityID, active.entityID).CanPerformOperation());
            Assert.True(Move(OperationType.End, self).CanPerformOperation());
            // With one energy attached, the active's first attack passes the check and its second
            // does not.
            Assert.True(operation.CanPerformCardAction(operation, active.entityID, attacks[0]));
            Assert.False(operation.CanPerformCardAction(operation, active.entityID, attacks[1]));
            Assert.True(Move(OperationType.End, self).CanPerformOperationWithoutLosing(player == 1, false));
            Assert.False(Move(OperationType.Quit, self).CanPerformOperationWithoutLosing(player == 1, false));

            var extra = operation.GetExtraMatchOperationData();
            // The hints are taken from whichever card entity's entry holds the first attack's
            // GUID, and they agree with CanPerformCardAction above.
            var hints = extra.extraCardEntityData.First(c => c.testCardUseActions.ContainsKey(attacks[0])).testCardUseActions;
            Assert.True(hints[attacks[0]]);
            Assert.False(hints[attacks[1]]);
            Assert.All(extra.extraPlayerEntityData, p => Assert.Equal((1, 1, 5), (p.supporterLimit, p.energyLimit, p.benchLimit)));

            // Given the board, the active, the attack looked up by GUID and 1, the simulator
            // yields exactly one board. On that board the other player's active has taken damage;
            // 3 - player turns 1 into 2 and 2 into 1.
            var boards = new OperationSimulator().SimulateMatchActionToProducePotentialBoardStates(operation.workingBoard, active,
                operation.workingBoard.GetActionByGUID(attacks[0]), 1);
            Assert.True(Match.Active(Assert.Single(boards), 3 - player).damageCounters > 0);
            Assert.Equal(state, operation.PrintJson());
        }

        [Fact]
        public void CardActionChecksAndHintsAskAsTheCardsOwnerAfterTheOtherPlayersEnd()
        {
            // Three turns of attaching an energy and ending: the player in turn has an energy, and the last move is the other player's End.
            var operation = Match.Turn(Match.Turn(Match.Turn(Match.Started())));
            var active = Match.Active(operation.workingBoard, Match.CurrentPlayer(operation));
            string attack = active.cardSource.useActions[0].actionGuid, state = operation.PrintJson();

            // The last operation was the other player's End, so its account differs from the
            // active's owner. The card-action check and the hint still pass for the owner's
            // attack.
            Assert.NotEqual(active.ownerPlayerId, operation.playerOperation.accountID);
            Assert.True(operation.CanPerformCardAction(operation, active.entityID, attack));
            Assert.True(operation.GetExtraMatchOperationData().extraCardEntityData.First(c => c.testCardUseActions.ContainsKey(attack)).testCardUseActions[attack]);
            Assert.Equal(state, operation.PrintJson());
        }

        [Fact]
        public void CheckWithoutLosingRunsTheEndOfTurnOfAnEnd()
        {
            var operation = SecondTurnWithEnergy();
            int player = Match.CurrentPlayer(operation);
            string state = operation.PrintJson();
            var end = new MatchOperation(new PlayerOperation(OperationType.End, operation.matchID, Match.Player(operation, player).entityID,
                "", "", BoardPos.NONE, player == 1 ? "p1" : "p2"), operation);

            // With the second argument true, the same End that passed with false in the first test
            // now fails, and the original operation is still unchanged.
            Assert.False(end.CanPerformOperationWithoutLosing(player == 1, true));
            Assert.Equal(state, operation.PrintJson());
        }

        [Fact]
        public void SimulatorGivesNoBoardsForAnAttackByThePlayerNotInTurn()
        {
            var operation = SecondTurnWithEnergy();
            var other = Match.Active(operation.workingBoard, 3 - Match.CurrentPlayer(operation));
            string state = operation.PrintJson();

            // Asking for an attack by the active of the player not in turn produces no boards at
            // all.
            Assert.Empty(new OperationSimulator().SimulateMatchActionToProducePotentialBoardStates(operation.workingBoard, other,
                operation.workingBoard.GetActionByGUID(other.cardSource.useActions[0].actionGuid), 1));
            Assert.Equal(state, operation.PrintJson());
        }

        [Fact]
        public void DebugMatchRunsTheDebugActionsAndForceWinEndsTheGameForItsUser()
        {
            var operation = Match.Started(debug: true);
            int player = Match.CurrentPlayer(operation), other = 3 - player;
            // Hands are read from the untouched operation, because Play builds a new one. The draw
            // adds exactly one card, while the same action by the other player is refused and
            // returns the original.
            var drawn = Match.Play(operation, OperationType.Use, player, actionGuid: "debug-draw-card");
            Assert.Equal(Match.Hand(operation, player).Count + 1, Match.Hand(drawn, player).Count);
            Assert.Same(operation, Match.Play(operation, OperationType.Use, other, actionGuid: "debug-draw-card"));

            // In a debug match the player not in turn can force a win for themselves, which ends
            // the game. In a plain match the same move is refused.
            var won = Match.Play(drawn, OperationType.Use, other, actionGuid: "debug-force-win");
            Assert.True(won.workingBoard.isGameOver);
            Assert.True(won.workingBoard.IsPlayerWinner(other == 1));
            var plain = Match.Started();
            Assert.Same(plain, Match.Play(plain, OperationType.Use, other, actionGuid: "debug-force-win"));
        }
    }

    [Collection("caches")]
    public class CardDataReloadTests
    {
        /// <summary>The host's part: new data for card ML-001 (20 more HP, 5 more damage on its first attack).</summary>
        private class Reloader : CardDataReloaderBase<CardEntity>
        {
            /// <summary>
            /// Records each board passed to UpdateAndSaveNewBoardState, so the test can check which
            /// boards the base class saved.
            /// </summary>
            public readonly List<MatchBoard> saved = new List<MatchBoard>();

            protected override IReadOnlyDictionary<string, CardSource> UpdateCachedCardSources()
            {
                // Rebuilds the whole card cache from the shipped JSON with ML-001's hp raised by
                // 20 and its first attack's first sub-action explicitValue raised by 5. It then
                // reports only ML-001 as changed.
                var json = JObject.Parse(File.ReadAllText(Path.Combine(Host.DataFolder, "CardData.json")));
                var card = json["cardDictionary"]["ML-001"];
                card["hp"] = (int)card["hp"] + 20;
                var damage = card["useActions"][0]["subActions"][0]["damageValue"]["value1"];
                damage["explicitValue"] = (int)damage["explicitValue"] + 5;
                var data = json.ToObject<CardData>(JsonSerializer.Create(DeserializeResolver.settings));
                new CardCacheAdapter().Initialize(data.GetCardDictionary(), data.GetEvolutionDictionary());
                return new Dictionary<string, CardSource> { ["ML-001"] = data.GetCardDictionary()["ML-001"] };
            }

            /// <summary>
            /// Pairs each card entity on the board whose cardSourceID was updated with its new
            /// CardSource, leaving all other cards out.
            /// </summary>
            protected override IReadOnlyDictionary<CardEntity, CardSource> GetCardEntitiesToUpdateForMatchBoard(MatchBoard board,
                IReadOnlyDictionary<string, CardSource> updated) =>
                board.AllEntityList().OfType<CardEntity>().Where(c => updated.ContainsKey(c.cardSourceID)).ToDictionary(c => c, c => updated[c.cardSourceID]);

            protected override bool UpdateAndSaveNewBoardState(MatchBoard board, IEnumerable<CardSource> sources)
            {
                saved.Add(board);
                return sources.Any();
            }
        }

        [Fact]
        public void ReloadedCardDataReachesTheCardsOfLiveBoardsAndTheMatchPlaysOn()
        {
            var operation = HostCallTests.SecondTurnWithEnergy();
            int player = Match.CurrentPlayer(operation);
            var card = Match.Active(operation.workingBoard, player);
            Assert.Equal("ML-001", card.cardSourceID);
            int hp = card.cardSource.hp;
            // Each call attacks from the same pre-attack operation, so the damage before and after
            // the reload is measured from the same starting board.
            MatchBoard Attacked() => Match.Play(operation, OperationType.Use, player, card.entityID, actionGuid: "ML-001-atk1").workingBoard;
            int damage = Match.Active(Attacked(), 3 - player).damageCounters;
            var reloader = new Reloader();
            try
            {
                Assert.True(reloader.UpdateCardData(new[] { operation.workingBoard }));
                Assert.Same(operation.workingBoard, Assert.Single(reloader.saved));
                // The same entity object now reads the new hp, so the reload reached the card on
                // the live board.
                Assert.Equal(hp + 20, card.cardSource.hp);
                Assert.True(Match.Active(Attacked(), 3 - player).damageCounters > damage);
            }
            finally
            {
                // Restores the shipped data even when an assert fails, because the caches are
                // process-wide.
                Host.LoadData(Host.DataFolder);
            }
        }
    }
}
