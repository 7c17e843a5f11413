/*
 * Carries the outcome of an action-block check: a blocked flag and the ActionModification items
 * that go with it, both set once in a constructor.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class ActionBlockEvaluationResult
    {
        public ActionBlockEvaluationResult(bool actionIsBlocked, IEnumerable<ActionModification> actionBlockModifications)
        {
            ActionIsBlocked = actionIsBlocked;
            ActionBlockModifications = actionBlockModifications;
        }
        
        /// <summary>
        /// Uses an empty array, so the modifications enumerate as empty rather than null.
        /// </summary>
        public ActionBlockEvaluationResult(bool actionIsBlocked): this(actionIsBlocked, new ActionModification[0])
        {
        }
        
        public bool ActionIsBlocked { get; }
        public IEnumerable<ActionModification> ActionBlockModifications { get; }
    }
}
