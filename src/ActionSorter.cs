/*
 * Decides whether an action queued by an event goes to the front of the queue, based only on the
 * type of modification that caused the event.
 */
using System.Linq;

namespace MatchLogic
{
    public class ActionSorter : IActionSorter
    {
        public bool ShouldEnqueueInFront(QueuedAction queuedAction)
        {
            MatchEvent matchEvent = queuedAction.triggerEvent;
            if (matchEvent.causedByModification is AttachCardsModification ||
                matchEvent.causedByModification is SwapCardsModification ||
                matchEvent.causedByModification is MoveCardsModification)
            {
                return true;
            }

            // An evolve goes in front unless one of its deltas is a devolve whose evolved-card
            // address has the trigger entity's ID. In that case it falls through to false.
            if (matchEvent.causedByModification is EvolveModification evolution)
            {
                bool HasDelayedDelta = evolution.EvolveCardDeltas.Any(evolveDelta => evolveDelta.devolve
                                                                                     && evolveDelta.evolvedCardToAddress.entityID.Equals(queuedAction.triggerEvent.triggerEntity.entityID));
                if (!HasDelayedDelta)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
