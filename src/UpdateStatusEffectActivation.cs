using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// This class handles updating any activateable status effect's cached progress towards activation.
    /// </summary>
    [Serializable]
    public class UpdateStatusEffectActivation : SubAction
    {
        [JsonConstructor]
        public UpdateStatusEffectActivation()
        { }

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            string actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subactionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            // Update status effect Activation returns: a list of optional status effects - no mods if the list is 0
            var optionalEffects = stateInformation.matchOperation.workingBoard.UpdateStatusEffectActivation();
            // An empty result means nothing became optional, so the client is not sent an empty
            // activation modification.
            if(optionalEffects.Count == 0)
            {
                return true;
            }

            // Otherwise, we will send an activation mod to UI to notify it
            ActivateStatusEffectModification activateModification = new ActivateStatusEffectModification(parentAction, selfEntity, actionProcessID, subactionProcessID);
            // Each entity can contribute several effects, and all of them are packed into one
            // activation modification.
            foreach(KeyValuePair<MatchEntity, List<AppliedStatusEffect>> optionalEffect in optionalEffects)
            {
                foreach(AppliedStatusEffect optionalEntityEffect in optionalEffect.Value)
                {
                    activateModification.AddStatusEffectEntity(optionalEffect.Key, optionalEntityEffect, stateInformation);
                }
            }
            stateInformation.matchOperation.AddModification(activateModification);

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
            return SubActionType.UpdateStatusEffectActivation;
        }
    }
}
