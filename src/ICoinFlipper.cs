/*
 * Flips the requested number of coins and returns the resulting coin flip state.
 */
namespace MatchLogic;

public interface ICoinFlipper
{
    public CoinFlipState FlipCoins(int numberOfCoins);
}
