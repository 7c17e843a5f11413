/*
 * Computes a number from status effects on the entities picked by entityGrouping. In Value mode it
 * sums the int values of active effects of the class named by statusEffectClass whose enum value
 * matches effectEnumValue. In Count mode it counts active effects of application type
 * statusEffectType that match, with effectEnumValue 0 matching any. The total runs across all
 * entities and is returned as a StatusEffectNumberValue, which adds nothing to damage terms.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace MatchLogic
{
	[Serializable]
	public class StatusEffectNumber : NumberVariable
	{
        [JsonProperty] [DefaultValue(ResultType.Value)]
        public ResultType resultType;
		[JsonProperty] [DefaultValue(StatusEffectApplicationType.Ability)]
		public StatusEffectApplicationType statusEffectType;
		[JsonProperty] [DefaultValue(StatusEffectKey.ModifyDamage)]
		public StatusEffectKey statusEffectClass;
		[JsonProperty]
		public EntityGrouping entityGrouping = new EntityGrouping();
		[JsonProperty]
		public int effectEnumValue; //match enum int values

		public override NumberVariableValue GetVariableValue(MatchEntity selfEntity, StateInformation stateInformation)
		{
			var retValue = 0;
            var workingBoard = stateInformation.matchOperation.workingBoard;
			foreach (var entityResult in entityGrouping.GetEntities(selfEntity, stateInformation))
			{
                switch (resultType)
                {
                    case ResultType.Value:
                        var appliedStatusEffects = workingBoard.GetActiveStatusEffectsByType(StatusEffect.GetTypeFromKey(statusEffectClass), entityResult, stateInformation);
                        foreach (AppliedStatusEffect appliedStatusEffect in appliedStatusEffects)
                        {
                            if (appliedStatusEffect.statusEffect.GetEffectEnumValue() == effectEnumValue)
                            {
                                // The effect's value is computed from the entity that applied it
                                // and the entity it was applied to, both looked up by ID on the
                                // working board.
                                retValue += appliedStatusEffect.statusEffect.GetIntValue(workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID), workingBoard.GetEntityByID(appliedStatusEffect.appliedToEntityID), stateInformation);
                                // The modifier call receives the running total, including earlier
                                // effects and entities, and its result replaces that whole total
                                // rather than only this effect's share.
                                retValue = workingBoard.GetModifierValueForAppliedSpecialCondition(stateInformation, entityResult, appliedStatusEffect, retValue);
                            }
                        }
                        break;

                    case ResultType.Count:
                        var activeAbilityEffects = workingBoard.GetActiveStatusEffectsByApplicationType(statusEffectType, entityResult, stateInformation);
                        foreach (AppliedStatusEffect appliedAbilityEffect in activeAbilityEffects)
                        {
                            if (effectEnumValue == 0 || appliedAbilityEffect.statusEffect.GetEffectEnumValue() == effectEnumValue)
                            {
                                retValue += 1;
                            }
                        }
                        break;
                }
            }
			// The private-card flag is left false.
			return new StatusEffectNumberValue(retValue);
		}

		public enum ResultType
		{
			Value,
			Count
		}
	}
}
