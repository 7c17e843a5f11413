/*
 * Writes a value under one metadata key on every entity in a target grouping, or clears that key.
 * It then records a SetMetaDataModification describing the change. The targets are resolved first,
 * then the value. Either step can put the match operation into WaitingForInput, and when that
 * happens the method returns false before anything on the board is touched. Only one value is
 * computed per run, so every target receives the same number or the same string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;

namespace MatchLogic
{
    [Serializable]
    public class SetMetaData : SubAction
    {        
        [DefaultValue(MetaDataKey.GameCurrentPlayer)] [JsonProperty] public MetaDataKey metaDataKey;
        /// <summary>
        /// Chooses the payload: false evaluates numberValue into an int, true evaluates stringValue
        /// into a string. The unused variable is never evaluated.
        /// </summary>
        [JsonProperty] public bool useStr = false;
        [JsonProperty] public NumberVariableTotal numberValue = new NumberVariableTotal();
        [JsonProperty] public StringVariableTotal stringValue = new StringVariableTotal();
        [DefaultValue(PlayerDuration.UntilCanceled)] [JsonProperty] public PlayerDuration duration = PlayerDuration.UntilCanceled;
        [JsonProperty] public EntityGrouping target = new EntityGrouping();
        /// <summary>
        /// When set, the existing data under metaDataKey is cleared before the new value is
        /// written.
        /// </summary>
        [JsonProperty] public bool overwriteData;
        /// <summary>
        /// When set, the key is cleared and no new value is written, but a delta is still recorded
        /// for each target.
        /// </summary>
        [JsonProperty] public bool removeData;

        [JsonConstructor]
        public SetMetaData() { }

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            List<MatchEntity> entities = target.GetEntities(selfEntity, stateInformation);
            // Resolving the grouping may require a player selection, so the status is checked
            // before any value is computed.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            int matchNumberValue = 0;
            string strValue = "";
            if (!useStr)
            {
                // A null numberValue yields 0. Evaluating it can itself request input, hence the
                // second status check below.
                matchNumberValue = numberValue?.GetValue(selfEntity, stateInformation) ?? 0;
                if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                {
                    return false;
                }
            }
            else
            {
                strValue = stringValue?.GetValue(selfEntity, stateInformation) ?? "";
                if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                {
                    return false;
                }
            }

            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subactionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            SetMetaDataModification setMetaModification = new SetMetaDataModification(parentAction, selfEntity, actionProcessID, subactionProcessID);
            // When there is no trigger event, selfEntity stands in as the trigger entity. Only its
            // isPlayer1 side is passed on to SetMetaData.
            MatchEntity triggerEntity = stateInformation.triggerEvent?.triggerEntity ?? selfEntity;
            for (int i = 0; i < entities.Count; i++)
            {
                if (overwriteData)
                {
                    entities[i].ClearMetaData(metaDataKey);
                }

                if (removeData)
                {
                    entities[i].ClearMetaData(metaDataKey);
                }
                else
                {
                    // The int is boxed as object so that both branches of the conditional share a
                    // type.
                    entities[i].SetMetaData(metaDataKey, !useStr ? (object)matchNumberValue : strValue, triggerEntity.isPlayer1, stateInformation, duration);
                }

                // The delta carries the computed value even on removal, so observers see the key,
                // the value and the duration for each target.
                setMetaModification.AddMetaDataDelta(entities[i], metaDataKey, !useStr ? (object)matchNumberValue : strValue, duration, stateInformation);
            }
            // A single modification is added covering all targets; with an empty grouping it is
            // added with no deltas.
            stateInformation.matchOperation.AddModification(setMetaModification);
            return true;
        }

        #region Client-only functions
        internal override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParamList = new List<Tuple<string, string>>();

            return locParamList;
        }
        #endregion

        public override SubActionType GetSubActionType()
        {
            return SubActionType.SetMetaData;
        }
    }
}
