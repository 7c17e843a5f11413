/*
 * Base builder contract whose Build returns a finished play effect delta of type TDelta.
 */
namespace MatchLogic;

public interface IPlayEffectDeltaBuilder<TDelta> where TDelta : PlayEffectDelta
{
    TDelta Build();
}
