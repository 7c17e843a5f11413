/*
 * Builds a targeted coin flip damage modification, pairing a target entity with its coin flip and
 * damage modifications.
 */
namespace MatchLogic;

public interface ITargetedCoinFlipDamageModificationBuilder : IActionModificationBuilder<TargetedCoinFlipDamageModification>
{
    public ITargetedCoinFlipDamageModificationBuilder WithTarget(MatchEntity entity,
        CoinFlipModification coinMod, ApplyDamageModification damageMod);
}
