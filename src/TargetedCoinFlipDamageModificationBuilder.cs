/*
 * Wraps one TargetedCoinFlipDamageModification created in the constructor. WithTarget appends a
 * target delta and returns the builder for chaining. Build returns that same instance, so targets
 * added after Build still change the returned modification.
 */
namespace MatchLogic
{
    public class TargetedCoinFlipDamageModificationBuilder : ITargetedCoinFlipDamageModificationBuilder
    {
        private readonly TargetedCoinFlipDamageModification _modification;

        public TargetedCoinFlipDamageModificationBuilder(string modificationActionGuid, string modificationEntityId, string actionProcessId, string subActionProcessId)
        {
            _modification = new TargetedCoinFlipDamageModification(modificationActionGuid, modificationEntityId, actionProcessId, subActionProcessId);
        }

        public TargetedCoinFlipDamageModification Build()
        {
            return _modification;
        }

        public ITargetedCoinFlipDamageModificationBuilder WithTarget(MatchEntity entity, CoinFlipModification coinMod, ApplyDamageModification damageMod)
        {
            _modification.AddTarget(entity, coinMod, damageMod);
            return this;
        }
    }
}
