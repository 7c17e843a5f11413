using System.Collections.Generic;
using System.Linq;
using MatchLogic.Example;
using MatchLogic.Utils;
using Xunit;

// Host helper tests replace and clear the static card cache and logger, so no test runs beside them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MatchLogic.Tests
{
    /// <summary>
    /// Drives matches the way the example host does, on the shipped data, with fixed seeds.
    /// </summary>
    internal static class Match
    {
        static Match()
        {
            Host.LoadData(Host.DataFolder);
        }

        public static MatchOperation Start(int seed = 1, bool debug = false)
        {
            // A test of the card cache may have cleared it since the data was loaded.
            if (!CardCache.CachedCards.ContainsKey("ML-001")) Host.LoadData(Host.DataFolder);
            return Host.StartMatch("match-" + seed, debug, new FixedSeedGenerator(seed));
        }

        /// <summary>Answers the pending entity selection with the given entities (its first group).</summary>
        public static bool Choose(MatchOperation operation, params string[] entityIDs)
        {
            Assert.Equal(OperationStatus.WaitingForInput, operation.status);
            var answer = operation.GetPreviousSelection().CopySelection();
            var group = ((EntitySelection)answer.variableSelection).selectionGroups[0];
            foreach (string id in entityIDs) group.AddToSelectedOptionsByEntityID(id);
            return Host.Answer(operation, answer);
        }

        /// <summary>Answers the pending entity selection with its first valid options, as many as it needs.</summary>
        public static void ChooseFirst(MatchOperation operation)
        {
            var group = ((EntitySelection)operation.GetPreviousSelection().variableSelection).selectionGroups[0];
            Assert.True(Choose(operation, group.validOptions.Take(group.minAmount).Select(o => o.entityID).ToArray()));
        }

        /// <summary>Starts a match and answers setup with the first basic of each hand and an empty bench.</summary>
        public static MatchOperation Started(int seed = 1)
        {
            var operation = Start(seed);
            while (operation.status == OperationStatus.WaitingForInput) ChooseFirst(operation);
            Assert.Equal(OperationStatus.Finished, operation.status);
            return operation;
        }

        public static PlayerEntity Player(MatchOperation operation, int number) =>
            number == 1 ? operation.workingBoard.player1 : operation.workingBoard.player2;

        public static int CurrentPlayer(MatchOperation operation) =>
            operation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer);

        public static List<CardEntity> Hand(MatchOperation operation, int number) =>
            number == 1 ? operation.workingBoard.p1Hand : operation.workingBoard.p2Hand;

        /// <summary>The entity ID of the first card with this name in the player's hand.</summary>
        public static string InHand(MatchOperation operation, int number, string cardName) =>
            Hand(operation, number).First(c => c.cardName == cardName).entityID;

        public static MatchOperation Play(MatchOperation operation, OperationType type, int player, string origin = null,
            string target = "", BoardPos targetPos = BoardPos.NONE, string actionGuid = "", int seed = 1) =>
            Host.Play(operation, new PlayerOperation(type, operation.matchID, origin ?? Player(operation, player).entityID,
                actionGuid, target, targetPos, player == 1 ? "p1" : "p2"), new FixedSeedGenerator(seed));
    }
}
