/*
 * Finds the queued actions a match event triggers during an operation, and processes a list of
 * actions that interrupt that operation.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface IActionInterrupter
{
    void ProcessInterruptingActions(List<QueuedAction> actionsToProcess, MatchOperation matchOperation);
    List<QueuedAction> GetTriggeredActionsTriggeredByEvent(MatchOperation matchOperation, MatchEvent matchEvent);
}
