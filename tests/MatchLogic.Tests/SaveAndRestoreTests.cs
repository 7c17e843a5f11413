/*
 * Checks that match state survives JSON: a board written with SerializeResolver settings is read
 * back by JsonMatchBoardProvider, and an operation restored with DeserializeResolver settings or
 * copied prints the same JSON and plays its next turn alike; blank provider text must throw.
 */
using System;
using System.Collections.Generic;
using MatchLogic;
using MatchLogic.Example;
using Newtonsoft.Json;
using Xunit;

namespace MatchLogic.Tests
{
    public class SaveAndRestoreTests
    {
        [Fact]
        public void JsonMatchBoardProviderReadsBackAStandardJsonBoard()
        {
            // Player 1 gets two cards and player 2 one, so the checks below cover card order and
            // both decks.
            var board = new MatchBoard("match-1", GameMode.Standard, "p1", "Ann", new[] { "card-a", "card-b" }, "p2", "Bo", new[] { "card-c" },
                new DateBasedVersion(DateTime.UtcNow), MatchMode.Standard, 6, false, new Dictionary<string, bool>());
            string json = JsonConvert.SerializeObject(board, SerializeResolver.settings);

            MatchBoard restored = new JsonMatchBoardProvider(json).GetMatchBoard();

            Assert.Equal("match-1", restored.matchID);
            Assert.Equal(board.player1.entityID, restored.player1.entityID);
            Assert.Equal(new[] { "card-a", "card-b" }, restored.p1Deck.ConvertAll(c => c.cardSourceID));
            Assert.Equal(board.p2Deck[0].entityID, restored.p2Deck[0].entityID);
        }

        [Fact]
        public void ARestoredOperationReadsBackEqualAndPlaysOnAsTheOriginal()
        {
            var operation = Match.Started(3);
            string json = operation.PrintJson();
            var restored = JsonConvert.DeserializeObject<MatchOperation>(json, DeserializeResolver.settings);

            // Printed JSON serves as a deep-equality check, since restored is a separate instance.
            Assert.Equal(json, restored.PrintJson());
            Assert.Equal(json, operation.CopyOperation().PrintJson());
            Assert.Equal(operation.workingBoard.PrintJson(), operation.workingBoard.CopyMatchBoard().PrintJson());
            // Both must give the same turn description, so the restored state must be enough to
            // keep playing, not just print alike.
            Assert.Equal(Host.Describe(Match.Turn(operation)), Host.Describe(Match.Turn(restored)));
        }

        [Fact]
        public void JsonMatchBoardProviderRefusesEmptyText()
        {
            // Whitespace-only text counts as empty.
            Assert.Throws<ArgumentException>(() => new JsonMatchBoardProvider("  "));
        }
    }
}
