/*
 * Sorts queued actions in place by ascending matchAction priority, and leaves the list untouched
 * when any entry or its action is null.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public static class QueuedActionSorter
    {
        public static void SortByPriority(List<QueuedAction> queuedActions)
        {
            if(queuedActions.All(action => action?.matchAction != null))
                queuedActions.Sort((action1, action2) =>
                    action1.matchAction.priority.CompareTo(action2.matchAction.priority));
        }
    }
}
