/*
 * Queues a list of subaction indexes into the current action. With target entities it queues the
 * list once per entity, using that entity's id. With no targets it queues the list loopValue times
 * with an empty id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class ForEachAddSubAction: SubAction
    {
        [JsonProperty]
        public EntityGrouping target = new();

        [JsonProperty]
        public NumberVariableTotal loopValue = new();

        [JsonProperty]
        public List<int> subActionsToPerformOnEachEntity = new();

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            var targetEntities = target.GetEntities(selfEntity, stateInformation);
            // If the operation is waiting for input after the targets are resolved, nothing is
            // inserted and false is returned.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            // A null loopValue counts as 1. Example: loopValue 3 with no targets inserts the list
            // three times, while 0 or a negative value inserts nothing but still returns true.
            var loopCount = loopValue?.GetValue(selfEntity, stateInformation) ?? 1;
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }
            
            if (targetEntities.Count == 0)
            {
                for (var i = 0; i < loopCount; i++)
                {
                    stateInformation.matchOperation
                        .GetCurrentAction()
                        .InsertSubActionsByIndex(
                            subActionsToPerformOnEachEntity,
                            parentAction,
                            "",
                            stateInformation.matchOperation.workingBoard
                        );
                }
            }
            else
            {
                // With targets, loopValue is not used: each entity gets one insertion, and a null
                // entity is passed as an empty id.
                foreach (var entity in targetEntities)
                {
                    for (var i = 0; i < 1; i++)
                    {
                        stateInformation.matchOperation
                            .GetCurrentAction()
                            .InsertSubActionsByIndex(
                                subActionsToPerformOnEachEntity,
                                parentAction,
                                entity?.entityID ?? "",
                                stateInformation.matchOperation.workingBoard
                            );
                    }
                }
            }

            return true;
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.ForEachEntity;
        }
    }
}
