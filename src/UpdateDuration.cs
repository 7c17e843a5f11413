using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// This class handles updating any durations for given player entity/entities based on (presumably) turn setup/advance.
    /// </summary>
    [Serializable]
    public class UpdateDuration : SubAction
    {
        /// <summary>
        /// Passed in PlayerDuration's indicate which Durations we will update
        /// </summary>
        [JsonProperty] public List<PlayerDuration> playerDurationsToUpdate = new List<PlayerDuration>();
        [JsonConstructor]
        public UpdateDuration()
        { }

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subactionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            // One modification holds all metadata deltas from this duration tick; it is added even
            // when there are none.
            UpdateDurationModification durationModification = new UpdateDurationModification(parentAction, selfEntity, actionProcessID, subactionProcessID);
            // Update Duration returns: a list of applied status effects that expired & the list of updated deltas
            var result = stateInformation.matchOperation.workingBoard.UpdateAllDurations(stateInformation, playerDurationsToUpdate);
            List<AppliedStatusEffect> expiredAppliedStatusEffects = result.Item1;
            Dictionary<MatchEntity, List<MetaDataKey>> updatedDeltasDictionary = result.Item2;
            durationModification.SetUpdatedDeltas(updatedDeltasDictionary, stateInformation);
            stateInformation.matchOperation.AddModification(durationModification);

            // Add RemoveStatusEffectModifications - you can have multiple status effect durations on the same effect (proto storm), so this should be a separate modification.
            RemoveStatusEffectModification removeStatusEffectModification = new RemoveStatusEffectModification(parentAction, selfEntity, actionProcessID, subactionProcessID);
            MatchBoard workingBoard = stateInformation.matchOperation.workingBoard;
            foreach (AppliedStatusEffect appliedStatusEffect in expiredAppliedStatusEffects)
            {
                // Each removal is looked up by the ID of the entity the effect was applied to, not
                // by the entity running this action.
                removeStatusEffectModification.AddRemoveStatusEffect(workingBoard.GetEntityByID(appliedStatusEffect.appliedToEntityID), appliedStatusEffect.statusEffect.statusEffectType, appliedStatusEffect.statusEffect.GetEffectEnumValue(), appliedStatusEffect.statusEffect.statusEffectApplicationType, stateInformation);
            }
            // Added even when nothing expired, so it can be empty.
            stateInformation.matchOperation.AddModification(removeStatusEffectModification);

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
            return SubActionType.UpdateDuration;
        }
    }
}
