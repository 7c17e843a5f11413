/*
 * Returns a status effect's target conditions as a list.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface ITargetedStatusEffect
{
    public List<ConditionalVariable> GetTargetConditions();
}
