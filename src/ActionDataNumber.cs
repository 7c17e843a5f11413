/*
 * Computes a number for a card rule from the action being resolved right now. With
 * ExtraEnergyCount selected, it reports how much of the triggering card's energy, after filtering
 * by type, goes beyond the cost of that action. Missing trigger events, missing current actions
 * and non-card entities or actions all give zero, as does turning off currentOperationAction. No
 * result from here marks private cards as involved.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    [System.Serializable]
    public class ActionDataNumber : NumberVariable
    {
        /// <summary>
        /// Selects which measurement GetVariableValue makes; only ExtraEnergyCount is computed, and
        /// NONE reaches the throw below.
        /// </summary>
        [JsonProperty][DefaultValue(ActionField.ExtraEnergyCount)] public ActionField actionField = ActionField.ExtraEnergyCount;
        /// <summary>
        /// When false, GetVariableValue returns zero at once without looking at the state.
        /// </summary>
        [JsonProperty][DefaultValue(true)] public bool currentOperationAction = true;
        /// <summary>
        /// Passed to the energy extraction helper so that only energy of this type counts against
        /// the cost.
        /// </summary>
        [JsonProperty][DefaultValue(EnergyType.Colorless)] public EnergyType energyTypeFilter = EnergyType.Colorless;

        public enum ActionField
        {
            NONE,
            ExtraEnergyCount
        }

        [JsonConstructor]
        public ActionDataNumber() : base() { }

        public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation)
        {
            Tuple<string, MatchAction> entityTuple = null;

            // Each early return gives 0 with no private cards, so a rule evaluated outside a
            // triggered action reads as zero rather than failing.
            if (currentOperationAction)
            {
                if (stateInformation.triggerEvent == null)
                {
                    return new ActionDataNumberValue(0, false);
                }

                MatchAction currentAction = MatchUtils.GetCurrentOperationAction(stateInformation);

                if (currentAction == null)
                {
                    return new ActionDataNumberValue(0, false);
                }

                // The tuple pairs the trigger entity's ID with the action, and its non-null value
                // is what allows the energy branch below to run.
                entityTuple = new Tuple<string, MatchAction>(stateInformation.triggerEvent.triggerEntity.entityID, currentAction);
            }
            else
            {
                return new ActionDataNumberValue(0, false);
            }

            var value = 0;

            if (actionField == ActionField.ExtraEnergyCount)
            {
                // Both type tests must pass: a trigger entity that is not a CardEntity, or an
                // action that is not a CardAction, leaves value at 0.
                if (entityTuple != null &&
                    stateInformation.triggerEvent.triggerEntity is CardEntity cardEntity &&
                    entityTuple.Item2 is CardAction cardAction)
                {
                    // The action's cost is compared with the card's total energy, filtered by
                    // energyTypeFilter, and the helper's count of extra energy is added to value.
                    string energyCost = cardEntity.GetEnergyCost(stateInformation, cardAction, null);
                    string totalEnergy = cardEntity.GetTotalEnergy(stateInformation);
                    List<string> extractedEnergy = MatchUtils.ExtractEnergyByFilter(energyTypeFilter, totalEnergy, out string filteredEnergy);
                    value += MatchUtils.CalculateExtraEnergyAmount(energyCost, filteredEnergy, extractedEnergy);
                }
            }
            else
            {
                // Reached for any field other than ExtraEnergyCount, including NONE, but only
                // after the currentOperationAction checks above have passed.
                throw new ArgumentOutOfRangeException("Action Field of " + actionField + " is not currently handled by ActionDataNumber.");
            }
            
            return new ActionDataNumberValue(value, false);
        }
    }
}
