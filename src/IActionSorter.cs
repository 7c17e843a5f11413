/*
 * Decides whether a queued action should be placed at the front of the queue.
 */
namespace MatchLogic;

public interface IActionSorter
{
    bool ShouldEnqueueInFront(QueuedAction queuedAction);
}
