/*
 * Holds the outcome of running a sub-action as three read-only values: success, whether input is
 * awaited, and the modifications produced. The params overload forwards its array as the sequence,
 * so calling it with no modifications stores an empty array.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class SubActionRunResult
    {
        public bool Successful { get; }
        public bool WaitingForInput { get; }
        public IEnumerable<ActionModification> ActionModifications { get; }

        public SubActionRunResult(bool successful, bool waitingForInput, IEnumerable<ActionModification> actionModifications)
        {
            Successful = successful;
            WaitingForInput = waitingForInput;
            ActionModifications = actionModifications;
        }

        public SubActionRunResult(bool successful, bool waitingForInput, params ActionModification[] actionModifications)
            :this(successful, waitingForInput, (IEnumerable<ActionModification>)actionModifications)
        { }
    }
}
