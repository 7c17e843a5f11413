/*
 * A match action triggered by a game event: it is valid only when the current trigger event has
 * the configured type, the target grouping includes the trigger entity or has no locations, and
 * all its conditions pass.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class GameAction : MatchAction
    {
        [DefaultValue(GameMode.Standard), JsonProperty] public GameMode gameMode;

        [DefaultValue(MatchEventType.DuringEndTurn), JsonProperty]
        public MatchEventType triggerEventType;

        [JsonProperty] public EntityGrouping triggerTarget = new EntityGrouping();

        [JsonConstructor]
        public GameAction()
        {
        }

        public override bool IsValidAction(MatchEntity selfEntity, StateInformation stateInformation)
        {
            if (stateInformation.triggerEvent.matchEventType == triggerEventType)
            {
                // An empty entityLocations list works as a wildcard accepting any trigger entity,
                // though Includes is still evaluated first.
                if (triggerTarget.Includes(stateInformation.triggerEvent.triggerEntity, selfEntity, stateInformation) || triggerTarget.entityLocations.Count == 0)
                {
                    return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, conditions);
                }
            }

            return false;
        }

    }
}
