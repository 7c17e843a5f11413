/*
 * Resolves the trigger target grouping and reports success only when it yields at least one
 * entity, without changing anything on the board.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    [Serializable]
    public class PickEntity : SubAction
    {
        [Newtonsoft.Json.JsonProperty]
        public EntityGrouping triggerTarget = new EntityGrouping();

        [Newtonsoft.Json.JsonProperty]
        public bool returnToSource;

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            var entities = triggerTarget.GetEntities(selfEntity, stateInformation);
            // If resolving the grouping asks for input, false is returned whatever entities were
            // found.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            return entities.Count > 0;
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>(); 
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.PickEntities;
        }
    }
}
