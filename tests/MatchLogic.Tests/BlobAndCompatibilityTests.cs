/*
 * Checks that a match board written to a blob by AbstractConstruction reads back through
 * JsonMatchBoardProvider and converts to standard JSON, and that AbstractTesting.EqualsTest
 * compares boards field by field, logging each difference to the results' logger. BlobCopy is the
 * round trip the comparison tests share.
 */
using System;
using System.Collections.Generic;
using MatchLogic;
using Xunit;
using ZenviNix;

namespace MatchLogic.Tests
{
    public class BlobAndCompatibilityTests
    {
        /// <summary>
        /// A small board with match ID m, source IDs a and b in player 1's deck and c in player
        /// 2's.
        /// </summary>
        private static MatchBoard NewBoard() => new MatchBoard("m", GameMode.Standard, "p1", "Ann", new[] { "a", "b" }, "p2", "Bo", new[] { "c" },
            new DateBasedVersion(DateTime.UtcNow), MatchMode.Standard, 6, false, new Dictionary<string, bool>());

        private static MatchBoard BlobCopy(MatchBoard board) =>
            new JsonMatchBoardProvider(new AbstractConstruction().ConvertToBlob(board, "MatchBoard").PrintJson()).GetMatchBoard();

        [Fact]
        public void AbstractBlobReadsBackAndConvertsToStandardJson()
        {
            MatchBoard board = NewBoard();
            var provider = new JsonMatchBoardProvider(new AbstractConstruction().ConvertToBlob(board, "MatchBoard").PrintJson());

            MatchBoard restored = provider.GetMatchBoard();
            Assert.Equal("m", restored.matchID);
            Assert.Equal(board.player2.entityID, restored.player2.entityID);
            Assert.Equal(new[] { "a", "b" }, restored.p1Deck.ConvertAll(c => c.cardSourceID));
            Assert.Equal(board.p1Deck[1].entityID, restored.p1Deck[1].entityID);

            Assert.True(provider.TryConvertToStandardJsonFormat(out string standard));
            MatchBoard fromStandard = new JsonMatchBoardProvider(standard).GetMatchBoard();
            Assert.Equal(board.p2Deck[0].entityID, fromStandard.p2Deck[0].entityID);
            Assert.Equal(board.player1.entityID, fromStandard.player1.entityID);
        }

        [Fact]
        public void EqualsTestAllowsAdditionsAndLogsWhatTheNewerStateLacks()
        {
            MatchBoard older = NewBoard();
            MatchBoard newer = BlobCopy(older);
            // The same card now sits in both newer's deck and hand, so newer holds something older
            // lacks.
            newer.p1Hand.Add(newer.p1Deck[0]);

            // EqualsTest is one-sided: extra content in the second argument passes, while the
            // reverse fails and logs the field that differs.
            Assert.True(AbstractTesting.EqualsTest((object)older, newer, new AbstractTestResults()));

            var results = new AbstractTestResults();
            Assert.False(AbstractTesting.EqualsTest((object)newer, older, results));
            Assert.False(results.objectsAreEqual);
            Assert.Contains("Field - p1Hand not equal", results.logger.GetRawText(LogCacheLevel.Diag));
        }

        [Fact]
        public void EqualsTestTellsTwoDifferentStringsApart()
        {
            MatchBoard board = Match.Started(3).workingBoard;
            MatchBoard other = BlobCopy(board);
            string source = other.p2Active.cardSourceID;
            // Changing one string field on the copy must fail the comparison and log both values.
            other.p2Active.cardSourceID = "ML-006";

            var results = new AbstractTestResults();
            Assert.False(AbstractTesting.EqualsTest((object)board, other, results));
            Assert.Contains($"Value - System.String - {source} != ML-006", results.logger.GetRawText(LogCacheLevel.Diag));
        }

        private class Doubled
        {
            [Newtonsoft.Json.JsonProperty] public int value;
            /// <summary>
            /// twice has no setter and is serialized from value; the test checks that EqualsTest
            /// copes with such a computed property.
            /// </summary>
            [Newtonsoft.Json.JsonProperty] public int twice => value * 2;
        }

        [Fact]
        public void EqualsTestComparesAClassWithAComputedJsonProperty()
        {
            var results = new AbstractTestResults();
            Assert.True(AbstractTesting.EqualsTest((object)new Doubled { value = 1 }, new Doubled { value = 1 }, results));
        }

        [Fact]
        public void ALiveBoardEqualsItsBlobCopyWhoseNullFieldsStayNull()
        {
            MatchBoard board = Match.Started(3).workingBoard;
            var results = new AbstractTestResults();
            // On failure the diagnostic log text becomes the assertion message.
            Assert.True(AbstractTesting.EqualsTest((object)board, BlobCopy(board), results), results.logger.GetRawText(LogCacheLevel.Diag));
        }
    }
}
