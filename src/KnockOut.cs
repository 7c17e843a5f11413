/*
 * Knocks out the entities picked by the target grouping. Targets that block a knockout are removed
 * first. Each remaining target is flagged with the parent action's guid until the end of this turn
 * and added to one KnockOutModification, which is then queued on the match operation. Nothing
 * changes and false is returned while the grouping waits for player input or when no target
 * remains.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MatchLogic
{
    [Serializable]
    public class KnockOut : SubAction
    {
        #region JSON serialized variables
        [JsonProperty]
        public EntityGrouping target = new EntityGrouping();
        #endregion

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity
            , StateInformation stateInformation)
        {
            List<MatchEntity> targetList = target.GetEntities(selfEntity, stateInformation);

            // Stopping before any flag is set keeps a pending player selection from acting on a
            // partial target list.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                return false;

            // Blocking targets are removed from targetList in place, so the empty check below sees
            // only the targets that remain.
            MatchUtils.RemoveBlockedSubActionEntities(targetList
                , SubActionType.Knockout
                , selfEntity
                , parentAction
                , false
                ,stateInformation);

            if (targetList.Count == 0)
            {
                return false;
            }

            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subActionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            KnockOutModification knockOutModification = new KnockOutModification(parentAction, selfEntity, actionProcessID, subActionProcessID);

            // Every target goes into the same modification, so one run queues a single knockout
            // record.
            foreach (MatchEntity entity in targetList)
            {
                entity.SetMetaData(MetaDataKey.CardFlagForKnockOut, parentAction.actionGuid, selfEntity.isPlayer1, stateInformation, PlayerDuration.UntilEndOfThisTurn);

                knockOutModification.AddKnockOutDelta(entity, stateInformation);
            }

            stateInformation.matchOperation.AddModification(knockOutModification);

            return true;
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        #region Cloning Operations
        public override SubActionType GetSubActionType()
        {
            return SubActionType.Knockout;
        }
        #endregion
    }
}
