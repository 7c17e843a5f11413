/*
 * Checks what each player is sent: selection info, per-operation result messages and catch-up data
 * are serialized to JSON and searched for entity IDs, which must appear for a player's own cards
 * and be absent for the other player's hand, deck and prizes. It also checks that a hidden prize
 * is chosen through a private placeholder ID, and that replaying an operation from a saved board
 * with its recorded selections and seeds reproduces the same board JSON.
 */
using System.Collections.Generic;
using System.Linq;
using MatchLogic.Example;
using MatchLogic.source.MatchLogic.MatchData;
using Newtonsoft.Json;
using Xunit;

namespace MatchLogic.Tests
{
    public class ClientAndReplayTests
    {
        /// <summary>
        /// One factory supplies a fresh entity provider for each message and catch-up.
        /// </summary>
        private static readonly MatchOperationResultEntityProviderFactory Providers = new MatchOperationResultEntityProviderFactory(true);

        /// <summary>
        /// Builds the JSON result for player 1 or player 2 of the operation, starting at the given
        /// delta index.
        /// </summary>
        private static string Message(MatchOperation operation, int deltaIndex, bool isPlayer1) =>
            new MatchOperationResult(operation, deltaIndex, isPlayer1, false, Providers.CreateMatchOperationResultEntityProvider()).PrintJson();

        /// <summary>
        /// Catch-up data for the given player ID, built from the operation's current board.
        /// </summary>
        private static CatchUpData CatchUp(MatchOperation operation, string playerId) =>
            new CatchUpData(operation.workingBoard, operation, 0, playerId, true, Providers.CreateMatchOperationResultEntityProvider());

        /// <summary>The IDs of the other player's hand, deck and prize cards.</summary>
        private static IEnumerable<string> HiddenFrom(MatchOperation operation, int player)
        {
            var board = operation.workingBoard;
            var cards = player == 1 ? board.p2Hand.Concat(board.p2Deck).Concat(board.p2Prize) : board.p1Hand.Concat(board.p1Deck).Concat(board.p1Prize);
            // Prize slots can be null after a prize is taken, so nulls are skipped.
            return cards.Where(c => c != null).Select(c => c.entityID);
        }

        [Fact]
        public void EachPlayerIsSentTheirOwnCardsButNotTheOtherPlayersHiddenOnes()
        {
            var operation = Match.Start(3);
            // At the start player 1 chooses an Active; the chooser's copy lists the offered card
            // IDs, while the opponent's view carries the selection ID but none of them.
            var selection = operation.GetPreviousSelection();
            Assert.True(selection.ForPlayer1());
            string chooser = JsonConvert.SerializeObject(new PlayerSelectionInfo(selection.CopySelection(), operation), SerializeResolver.settings);
            var other = new OpponentSelectionInfo(selection, operation);
            string otherJson = JsonConvert.SerializeObject(other, SerializeResolver.settings);
            Assert.Equal("setup-active-Player1", other.variableSelectionSettings.selectionID);
            var options = ((EntitySelection)selection.variableSelection).selectionGroups[0].validOptions;
            Assert.NotEmpty(options);
            Assert.All(options, o => Assert.Contains(o.entityID, chooser));
            Assert.All(options, o => Assert.DoesNotContain(o.entityID, otherJson));

            while (operation.status == OperationStatus.WaitingForInput) Match.ChooseFirst(operation);
            // After setup, each player's message must name every card in their own hand and none
            // of the other player's hidden cards.
            foreach (int player in new[] { 1, 2 })
            {
                string message = Message(operation, 0, player == 1);
                Assert.All(Match.Hand(operation, player), c => Assert.Contains(c.entityID, message));
                Assert.All(HiddenFrom(operation, player), id => Assert.DoesNotContain(id, message));
            }
        }

        [Fact]
        public void AMovedCardIsSentWithTheParentLinksOfItsDelta()
        {
            var operation = Match.Started(3);
            string card = Match.Hand(operation, 1)[0].entityID, active = operation.workingBoard.p1Active.entityID;
            var sent = new List<MatchEntity>();
            // A hand card moving onto player 1's Active with a parent ID; the one entity the
            // provider adds must carry that parent link.
            Providers.CreateMatchOperationResultEntityProvider().PopulateUpdatedEntities(operation.workingBoard, new ActionModification.UpdatedEntity
                { entityID = card, prevPos = BoardPos.Player1Hand, curPos = BoardPos.Player1Active, curParentEntityID = active, isCard = true }, sent);
            Assert.Equal(active, ((CardEntity)Assert.Single(sent)).currentParentEntityID);
        }

        [Fact]
        public void BuildingOnePlayersMessageLeavesTheOtherOneComplete()
        {
            var operation = Match.Started(3);
            string card = Match.Hand(operation, 2)[0].entityID;
            // As when a card whose ability was blocked goes back to its owner's hand.
            operation.workingBoard.AddToUpdatedAbilityStates(card);
            // Player 1's message is built first and must not name player 2's hand card; player
            // 2's, built afterwards from the same operation, must still name it.
            int end = operation.actionModifications.Count;

            Assert.DoesNotContain(card, Message(operation, end, true));
            Assert.Contains(card, Message(operation, end, false));
        }

        [Fact]
        public void CatchUpKeepsHiddenCardsPrivateAndItsPrizeChoiceIsAnsweredWithPrivateIds()
        {
            // The operation waits for player 1 to take a prize; each catch-up carries only its own
            // side of the selection info.
            var operation = Match.PrizeChoice();
            var forChooser = CatchUp(operation, "p1");
            var forOther = CatchUp(operation, "p2");
            Assert.Null(forChooser.opponentSelectionInfo);
            Assert.Null(forOther.playerSelectionInfo);
            Assert.Equal(operation.GetPreviousSelection().selectionID, forOther.opponentSelectionInfo.selectionID);
            foreach (var (data, player) in new[] { (forChooser, 1), (forOther, 2) })
            {
                string json = JsonConvert.SerializeObject(data, SerializeResolver.settings);
                Assert.All(HiddenFrom(operation, player), id => Assert.DoesNotContain(id, json));
                Assert.Equal(Match.Hand(operation, player).Select(c => c.entityID), (player == 1 ? data.matchBoard.p1Hand : data.matchBoard.p2Hand).Select(c => c.entityID));
            }
            // The prize options sent to the chooser name no real prize ID.
            string prizeOptions = JsonConvert.SerializeObject(forChooser.playerSelectionInfo, SerializeResolver.settings);
            Assert.All(operation.workingBoard.p1Prize, c => Assert.DoesNotContain(c.entityID, prizeOptions));

            // The answer names the placeholder PRIVATE0, which the host maps to the first prize
            // slot; that card reaches player 1's hand and the promotion selection opens.
            var answer = forChooser.playerSelectionInfo.playerSelection.CopySelection();
            ((EntitySelection)answer.variableSelection).selectionGroups[0].AddToSelectedOptionsByEntityID("PRIVATE0");
            var prize = operation.workingBoard.p1Prize[0];
            Assert.True(Host.Answer(operation, answer));
            Assert.Contains(prize, Match.Hand(operation, 1));
            Assert.Equal("ko-promote", operation.GetPreviousSelection().variableSelection.variableSelectionSettings.selectionID);
        }

        [Fact]
        public void CatchUpDuringSetupHidesTheOtherPlayersActiveAndBenchUntilSetupIsOver()
        {
            var operation = Match.Start(3);
            Match.ChooseFirst(operation);
            // Player 1 takes the first offered Active, then benches another basic; while setup
            // runs, player 2's catch-up names neither card.
            string bench = Match.Hand(operation, 1).First(c => c.cardSource.cardStage == CardStage.Basic).entityID;
            Assert.True(Match.Choose(operation, bench));
            string active = operation.workingBoard.p1Active.entityID;
            string forOther = JsonConvert.SerializeObject(CatchUp(operation, "p2"), SerializeResolver.settings);
            Assert.DoesNotContain(active, forOther);
            Assert.DoesNotContain(bench, forOther);

            while (operation.status == OperationStatus.WaitingForInput) Match.ChooseFirst(operation);
            // Once setup is over, player 2's catch-up board shows both cards in place.
            var after = CatchUp(operation, "p2").matchBoard;
            Assert.Equal(active, after.p1Active.entityID);
            Assert.Equal(bench, after.p1Bench.Single().entityID);
        }

        [Fact]
        public void ReplayReachesTheSameBoardFromTheRecordedSelectionsAndSeeds()
        {
            var start = Match.Unstarted("replay");
            // The board is copied before anything runs, so each replay can restart from it.
            var before = start.workingBoard.CopyMatchBoard();
            start.QueuePlayerOperation();
            start.Handle();
            // Setup is answered with the first basics and empty benches: an empty answer replays too.
            while (start.status == OperationStatus.WaitingForInput) Match.ChooseFirst(start);
            // The board JSON after the live run is the reference for both replays.
            string played = start.workingBoard.PrintJson();

            // Each replay of the same operation reads the recorded seeds from the start.
            foreach (int replay in new[] { 1, 2 })
            {
                // Resetting board and operation makes Handle rerun from the recorded answers and
                // finish with no further input.
                start.ResetBoard(before);
                start.ResetOperation();
                start.Handle();

                Assert.Equal(OperationStatus.Finished, start.status);
                Assert.Equal(played, start.workingBoard.PrintJson());
            }
        }
    }
}
