/*
 * Wraps one HealModification created in the constructor and fills it card by card; Build returns
 * that same instance, so WithHealedCard calls made after Build still change the returned
 * modification.
 */
namespace MatchLogic
{
    public class HealModificationBuilder : IHealModificationBuilder, IActionModificationBuilder<HealModification>
    {
        private readonly HealModification _modification;
        private readonly StateInformation _stateInformation;

        public HealModificationBuilder(
            MatchAction modificationAction, 
            MatchEntity modificationOrigin,
            string actionProcessId,
            string subActionProcessId,
            StateInformation stateInformation)
        {
            _stateInformation = stateInformation;
            _modification = new HealModification(modificationAction, modificationOrigin, actionProcessId, subActionProcessId);
        }

        public HealModification Build()
        {
            return _modification;
        }

        public IHealModificationBuilder WithHealedCard(
            CardEntity cardEntity, 
            int healAmount, 
            int totalHealed, 
            int finalDamageCounters)
        {
            // Each call appends another heal delta using the stored state; the same card added
            // twice gets two deltas.
            _modification.AddHealedCard(cardEntity, _stateInformation, healAmount, totalHealed, finalDamageCounters);
            return this;
        }
    }
}
