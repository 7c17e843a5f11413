/*
 * Offers coin flip counts and the reflip choice state through the read-only interface, all read
 * from the object the operation returned when this view was built.
 */
namespace MatchLogic
{
    public class CoinFlipStateFromMatchOperation : IReadOnlyCoinFlipState
    {
        private CoinFlipState _coinFlipState;

        public CoinFlipStateFromMatchOperation(MatchOperation matchOperation)
        {
            _coinFlipState = matchOperation.GetCoinFlipState();
        }

        public int HeadsCount => _coinFlipState.HeadsCount;
        public int TotalAttempts => _coinFlipState.TotalAttempts;
        public bool AwaitingPlayerReflipChoice => _coinFlipState.AwaitingPlayerReflipChoice;
        public AppliedStatusEffect CurrentReflipChoiceEffectSource => _coinFlipState.CurrentReflipChoiceEffectSource;
    }
}
