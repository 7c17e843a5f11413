/*
 * Picks, from the actions triggered during a sub-action, those that must interrupt the current
 * action now. A future action qualifies when any configured scenario's ActionShouldInterrupt
 * returns true for it. The result keeps the input order and is deferred, so the scenarios are
 * consulted only when it is enumerated. With the JSON constructor, InterruptionScenarios stays
 * null until it is set from data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class SimultaneousActionInterruptionDecider : ISimultaneousActionInterruptionDecider
    {
        [JsonProperty]
        public IEnumerable<ISimultaneousActionInterruptionScenario> InterruptionScenarios { get; private set; }

        [JsonConstructor]
        public SimultaneousActionInterruptionDecider(){ }

        public SimultaneousActionInterruptionDecider(params ISimultaneousActionInterruptionScenario[] interruptionScenarios)
            : this((IEnumerable<ISimultaneousActionInterruptionScenario>) interruptionScenarios)
        {
        }

        public SimultaneousActionInterruptionDecider(IEnumerable<ISimultaneousActionInterruptionScenario> interruptionScenarios)
        {
            InterruptionScenarios = interruptionScenarios;
        }
        
        public IEnumerable<QueuedAction> GetInterruptingActions(QueuedAction currentAction, List<QueuedAction> futureActions)
        {
            return futureActions.Where(futureAction => InterruptionScenarios.Any(scenario =>
                scenario.ActionShouldInterrupt(currentAction, futureAction)));
        }
    }
}
