/*
 * Builds a sub-action runner that applies a damage value to the targeted entities. It takes
 * separate resistance, weakness and effect flags for active and bench, plus a maxDamage value.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface IApplyDirectDamageRunnerFactory
{
    public ISubActionRunner Create(IReadOnlyList<MatchEntity> targetedEntities, NumberVariableTotal damageValue, bool applyResistanceActive, bool applyResistanceBench, 
        bool applyWeaknessActive, bool applyWeaknessBench, bool applyEffectsOpActive, bool applyEffectsOpBench, int maxDamage);
}
