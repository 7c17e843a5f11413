/*
 * Picks which future queued actions should interrupt the current action.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface ISimultaneousActionInterruptionDecider
{
    public IEnumerable<QueuedAction> GetInterruptingActions(
        QueuedAction currentAction,
        List<QueuedAction> futureActions);
}
