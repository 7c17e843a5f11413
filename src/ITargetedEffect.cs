/*
 * Delivers target conditions through a caller-supplied list instead of a return value.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface ITargetedEffect
{
    public void GetTargetConditions(List<ConditionalVariable> listCopyConditions);
}
