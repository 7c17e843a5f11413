using System.Linq;
using Xunit;

namespace MatchLogic.Tests
{
    public class MatchStartTests
    {
        [Fact]
        public void StartDealsChoosesActivesLaysPrizesAndBeginsTheFirstTurn()
        {
            var operation = Match.Started();
            var board = operation.workingBoard;
            int first = Match.CurrentPlayer(operation);
            System.Console.WriteLine(MatchLogic.Example.Host.Describe(operation));
            Assert.NotNull(board.p1Active);
            Assert.NotNull(board.p2Active);
            Assert.Equal(6, board.p1Prize.Count);
            Assert.Equal(6, board.p2Prize.Count);
            Assert.Equal(first == 1 ? 7 : 6, board.p1Hand.Count);
            Assert.Equal(first == 2 ? 7 : 6, board.p2Hand.Count);
        }
    }
}
