/*
 * Holds the parent action, acting entity and state information so that callers can build
 * ApplyDirectDamageRunner instances by passing only per-use arguments.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class ApplyDirectDamageRunnerFactory : IApplyDirectDamageRunnerFactory
    {
        private readonly MatchAction _parentAction;
        private readonly MatchEntity _selfEntity;
        private readonly StateInformation _stateInformation;

        public ApplyDirectDamageRunnerFactory(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            _stateInformation = stateInformation;
            _selfEntity = selfEntity;
            _parentAction = parentAction;
        }

        public ISubActionRunner Create(IReadOnlyList<MatchEntity> targetedEntities, NumberVariableTotal damageValue,
            bool applyResistanceActive, bool applyResistanceBench, bool applyWeaknessActive, bool applyWeaknessBench,
            bool applyEffectsOpActive, bool applyEffectsOpBench, int maxDamage)
        {
            // Every call returns a new runner that shares the stored state object; maxDamage moves
            // from last argument to third, and the six flags pass through in the same order.
            return new ApplyDirectDamageRunner(targetedEntities, damageValue, maxDamage, _stateInformation, _selfEntity, _parentAction,
                applyResistanceActive, applyResistanceBench, applyWeaknessActive, applyWeaknessBench,
                applyEffectsOpActive, applyEffectsOpBench);
        }
    }
}
