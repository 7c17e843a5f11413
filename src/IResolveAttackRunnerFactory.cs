/*
 * Creates a runner that resolves the given damage modifications.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface IResolveAttackRunnerFactory
{
    public ISubActionRunner Create(IEnumerable<ApplyDamageModification> damageToResolve);
}
