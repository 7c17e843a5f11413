/*
 * Fluent builder for a coin flip modification. Each With call sets one value and returns the
 * builder type, so calls chain before Build. The values are heads count, flip and final flip
 * result strings, stay-open and flip-until flags, which coin to use, and a UI message override.
 */
namespace MatchLogic;

public interface ICoinFlipModificationBuilder : IActionModificationBuilder<CoinFlipModification>
{
     public ICoinFlipModificationBuilder WithHeadsCount(int headsCount);
     public ICoinFlipModificationBuilder WithFlipResults(string flipResults);
     public ICoinFlipModificationBuilder WithFinalFlipResults(string finalFlipResults);
     public ICoinFlipModificationBuilder WithStayOpen(bool stayOpen);
     public ICoinFlipModificationBuilder WithFlipUntil(bool flipUntil);
     public ICoinFlipModificationBuilder WithUseP1Coin(bool useP1Coin);
     public ICoinFlipModificationBuilder WithUiMessageOverride(string uiMessageOverride);
}
