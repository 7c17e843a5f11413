/*
 * Read-only view of a coin flip: heads and attempt counts, whether a reflip choice is pending, and
 * that choice's source effect.
 */
namespace MatchLogic;

public interface IReadOnlyCoinFlipState
{
    public int HeadsCount { get; }
    public int TotalAttempts { get; }
    public bool AwaitingPlayerReflipChoice { get; }
    public AppliedStatusEffect CurrentReflipChoiceEffectSource { get; }
}
