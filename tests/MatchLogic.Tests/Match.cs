using System.Collections.Generic;
using System.Linq;
using MatchLogic.Example;
using MatchLogic.Utils;
using Xunit;

// Tests swap the process-wide caches, and matches share the cached game actions whose sub-actions keep
// per-run state: run the tests one at a time.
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

        public static MatchOperation Start(int seed = 1, bool debug = false) =>
            Host.StartMatch("match-" + seed, debug, new FixedSeedGenerator(seed));

        /// <summary>A new match operation, not yet queued or handled; its seeds come from the library's own generator.</summary>
        public static MatchOperation Unstarted(string matchID) => new MatchOperation(matchID, GameMode.Standard, GameplayType.Casual,
            "p1", "Ann", Host.FireDeck, 1200, true, true, false, "p2", "Bo", Host.GrassDeck, 1200, true, true, false, new DateBasedVersion(System.DateTime.UtcNow));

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
        public static MatchOperation Started(int seed = 1, bool debug = false)
        {
            var operation = Start(seed, debug);
            while (operation.status == OperationStatus.WaitingForInput) ChooseFirst(operation);
            Assert.Equal(OperationStatus.Finished, operation.status);
            return operation;
        }

        public static PlayerEntity Player(MatchOperation operation, int number) =>
            number == 1 ? operation.workingBoard.player1 : operation.workingBoard.player2;

        public static int CurrentPlayer(MatchOperation operation) =>
            operation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer);

        public static CardEntity Active(MatchBoard board, int number) => number == 1 ? board.p1Active : board.p2Active;

        public static List<CardEntity> Hand(MatchOperation operation, int number) =>
            number == 1 ? operation.workingBoard.p1Hand : operation.workingBoard.p2Hand;

        /// <summary>
        /// The current player attaches the first energy card of their hand to their active, then uses
        /// the attack or, with none given, ends the turn.
        /// </summary>
        public static MatchOperation Turn(MatchOperation operation, string attackGuid = null)
        {
            int player = CurrentPlayer(operation);
            var attached = AttachEnergy(operation);
            Assert.NotSame(operation, attached);
            var next = attackGuid == null ? Play(attached, OperationType.End, player)
                : Play(attached, OperationType.Use, player, Active(attached.workingBoard, player).entityID, actionGuid: attackGuid);
            Assert.NotSame(attached, next);
            return next;
        }

        /// <summary>
        /// Seed 3: player 2 benches a basic, player 1's active knocks out player 2's active in two
        /// attacks and is left to choose a prize (then player 2 promotes).
        /// </summary>
        public static MatchOperation PrizeChoice()
        {
            var operation = Started(3);
            var basic = Hand(operation, 2).First(c => c.cardSource.cardStage == CardStage.Basic);
            operation = Bench(operation, 2, basic.entityID);
            foreach (string attack in new[] { null, "ML-001-atk1", null, "ML-001-atk1" }) operation = Turn(operation, attack);
            Assert.Equal("ko-prize", operation.GetPreviousSelection().variableSelection.variableSelectionSettings.selectionID);
            return operation;
        }

        /// <summary>The player places the card from their hand on their bench.</summary>
        public static MatchOperation Bench(MatchOperation operation, int player, string cardID) =>
            Play(operation, OperationType.Place, player, cardID, "", player == 1 ? BoardPos.Player1Bench : BoardPos.Player2Bench);

        /// <summary>The entity ID of the first card with this name in the player's hand.</summary>
        public static string InHand(MatchOperation operation, int number, string cardName) =>
            Hand(operation, number).First(c => c.cardName == cardName).entityID;

        public static MatchOperation Play(MatchOperation operation, OperationType type, int player, string origin = null,
            string target = "", BoardPos targetPos = BoardPos.NONE, string actionGuid = "", int seed = 1) =>
            Host.Play(operation, new PlayerOperation(type, operation.matchID, origin ?? Player(operation, player).entityID,
                actionGuid, target, targetPos, player == 1 ? "p1" : "p2"), new FixedSeedGenerator(seed));

        /// <summary>The player in turn attaches the first energy card of their hand to their active.</summary>
        public static MatchOperation AttachEnergy(MatchOperation operation)
        {
            int player = CurrentPlayer(operation);
            var energy = Hand(operation, player).First(c => c.GetCardFormat(operation.workingBoard) == CardFormat.BasicEnergy);
            return Play(operation, OperationType.Attach, player, energy.entityID, Active(operation.workingBoard, player).entityID);
        }

        /// <summary>Makes the match's coin flips come up as given (true = heads), in order; the last one repeats.</summary>
        public static void Coins(MatchOperation operation, params bool[] heads) =>
            operation.CoinFlipRandomBoolGetterOverride = new FixedCoins { heads = heads };

        private class FixedCoins : IRandomBoolGetter
        {
            public bool[] heads;
            private int flips;
            public bool GetRandomBool() => heads[System.Math.Min(flips++, heads.Length - 1)];
        }
    }
}
