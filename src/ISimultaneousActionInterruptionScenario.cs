/*
 * Tests whether one future queued action should interrupt the current action.
 */
namespace MatchLogic;

public interface ISimultaneousActionInterruptionScenario
{
    public bool ActionShouldInterrupt(QueuedAction currentAction, QueuedAction futureAction);
}
