/*
 * Checks how a match starts on the shipped data. It confirms the loaded data reaches both caches
 * and survives a serialize round trip, and it follows how setup deals, redraws hands without a
 * basic and begins the first turn. It also confirms that a setup answer outside its limits and a
 * move out of turn are refused without changing the board.
 */
using System.Linq;
using MatchLogic.Example;
using Newtonsoft.Json;
using Xunit;

namespace MatchLogic.Tests
{
    public class MatchStartTests
    {
        [Fact]
        public void LoadedDataReachesBothCachesAndTheClientPathAddsNothingTwice()
        {
            Assert.Equal(OperationStatus.WaitingForInput, Match.Start().status);
            Assert.Equal("Cindercub", MatchUtils.GetCardCache().Get("ML-001").cardName);
            int rules = GameDataCache.GetRules(GameMode.Base).Count;
            Assert.True(rules > 0 && GameDataCache.HasRulesAndActionsForGameMode(GameMode.Base));

            var message = new GameDataCacheMessage { gameRules = GameDataCache.GetRules(GameMode.Base), gameActions = GameDataCache.GetActions(GameMode.Base) };
            // The rules and actions go through the library's serialize and deserialize settings,
            // the way a client message would. The actions must come back as GameAction, and adding
            // them to LegacyGameDataCache must leave the rule count unchanged.
            var sent = JsonConvert.DeserializeObject<GameDataCacheMessage>(JsonConvert.SerializeObject(message, SerializeResolver.settings), DeserializeResolver.settings);
            Assert.All(sent.gameActions, a => Assert.IsType<GameAction>(a));
            new LegacyGameDataCache().AddCachedObjects(sent);
            Assert.Equal(rules, GameDataCache.GetRules(GameMode.Base).Count);
        }

        [Fact]
        public void StartDealsChoosesActivesLaysPrizesAndBeginsTheFirstTurn()
        {
            var operation = Match.Start();
            var board = operation.workingBoard;
            int first = Match.CurrentPlayer(operation);
            // Before any setup answer, the coin-toss winner is the player in turn, hands hold 7
            // cards and the game is not yet active.
            Assert.Equal(1, Match.Player(operation, first).GetMetaData<int>(MetaDataKey.PlayerWonStartingCoinToss));
            Assert.Equal(7, board.p1Hand.Count);
            Assert.Equal(0, board.player1.GetMetaData<int>(MetaDataKey.PlayerSetupState));
            Assert.False(MatchUtils.IsGameActive(operation));

            while (operation.status == OperationStatus.WaitingForInput) Match.ChooseFirst(operation);

            Assert.Equal(OperationStatus.Finished, operation.status);
            Assert.True(MatchUtils.IsGameActive(operation));
            Assert.Equal(first, board.boardEntity.GetMetaData<int>(MetaDataKey.GameFirstPlayer));
            Assert.NotNull(board.p1Active);
            Assert.NotNull(board.p2Active);
            Assert.Equal(6, board.p1Prize.Count);
            Assert.Equal(6, board.p2Prize.Count);
            // Traced: 7 cards are dealt, and one basic moved to the active leaves 6 with an empty
            // bench. The player going first holds one card more.
            Assert.Equal(first == 1 ? 7 : 6, board.p1Hand.Count);
            Assert.Equal(first == 2 ? 7 : 6, board.p2Hand.Count);
            Assert.Equal(1, board.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount));
        }

        [Fact]
        public void AHandWithNoBasicCreatureIsShuffledBackAndRedrawn()
        {
            // Seeds 1 to 40 are tried until a start in which player 1 redrew. The redrawn hand
            // again holds 7 cards, including a basic Daldedor.
            var operation = Enumerable.Range(1, 40).Select(seed => Match.Start(seed))
                .First(op => op.workingBoard.player1.GetMetaData<int>(MetaDataKey.PlayerMulliganCount) > 0);
            Assert.Equal(7, operation.workingBoard.p1Hand.Count);
            Assert.Contains(operation.workingBoard.p1Hand, c => c.cardSource.cardFormat == CardFormat.Daldedor && c.cardSource.cardStage == CardStage.Basic);
        }

        [Fact]
        public void ASetupAnswerOutsideItsLimitsAndAMoveOutOfTurnAreRefused()
        {
            var operation = Enumerable.Range(1, 40).Select(seed => Match.Start(seed))
                .First(op => op.workingBoard.p1Hand.Count(c => c.cardSource.cardStage == CardStage.Basic && c.cardSource.cardFormat == CardFormat.Daldedor) > 1);
            var basics = operation.workingBoard.p1Hand.Where(c => c.cardSource.cardStage == CardStage.Basic && c.cardSource.cardFormat == CardFormat.Daldedor);
            // Choosing every basic at once breaks the selection's limits, so Answer refuses it.
            // The selection stays pending and no active is placed.
            Assert.False(Match.Choose(operation, basics.Select(c => c.entityID).ToArray()));
            Assert.Equal(OperationStatus.WaitingForInput, operation.status);
            Assert.Null(operation.workingBoard.p1Active);

            operation = Match.Started();
            int other = 3 - Match.CurrentPlayer(operation);
            string before = operation.workingBoard.PrintJson();
            // An End by the player not in turn returns the same operation and leaves the board's
            // JSON as it was.
            Assert.Same(operation, Match.Play(operation, OperationType.End, other));
            Assert.Equal(before, operation.workingBoard.PrintJson());
        }
    }
}
