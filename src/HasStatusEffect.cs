/*
 * Checks whether the entities in a grouping carry a status effect. The effect is matched by
 * application type, by effect class, by class plus enum value, or by coming from the action
 * currently being processed. Each entity is tested in turn, and anyMatch chooses between "any
 * entity" and "every entity" checks, stopping as soon as the answer is known. The combined answer
 * is compared with conditionalResult, so FALSE inverts it, and the entities and grouping are
 * returned with the value.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
	[System.Serializable]
	public class HasStatusEffect : ConditionalVariable
	{
		public enum ConditionalType
		{
			None,
			StatusEffectByApplicationType,
			StatusEffectByType,
			StatusEffectByTag,
			CausedByParentAction,
		}

		[JsonProperty][DefaultValue(ConditionalType.StatusEffectByTag)] public ConditionalType conditionalType;
		[JsonProperty][DefaultValue(StatusEffectApplicationType.Ability)] public StatusEffectApplicationType searchStatusEffectType;
		[JsonProperty][DefaultValue(StatusEffectKey.ModifyDamage)] public StatusEffectKey statusEffectClass;
		[JsonProperty]
		public int effectEnumValue;
		[JsonProperty]
		public EntityGrouping entityGrouping = new EntityGrouping();
		[JsonProperty]
		public StringVariable stringValue1 = new StringVariable();
		[JsonProperty]
		public bool anyMatch = false;
		[JsonProperty]
		public bool checkOutOfPlayEffectsOnCard = false;
		/// <summary>
		/// When set, searches all effects applied to the entity instead of asking the working board
		/// for the active ones.
		/// </summary>
		[JsonProperty]
		public bool checkInactiveEffects = false;

		public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
		{
			bool conditionResult = false;
			
			// With no entities the loop never runs, so conditionResult stays false and the final
			// value is false, or true when inverted.
			List<MatchEntity> entities = entityGrouping.GetEntities(selfEntity, stateInformation);

			foreach (MatchEntity entity in entities)
			{
				bool foundEffect = false;

				switch (conditionalType)
				{
					case ConditionalType.None:
						// Returns false directly, without applying conditionalResult, whenever the
						// grouping has at least one entity.
						return new HasStatusEffectConditionalValue(false, entities, entityGrouping );

					case ConditionalType.StatusEffectByApplicationType:
						if (checkInactiveEffects)
						{
							foundEffect = entity.GetAllAppliedStatusEffects().Any(x => MatchUtils.DoesStatusEffectApplicationTypeMatch(searchStatusEffectType, x.statusEffect.statusEffectApplicationType));
						}
						else
						{
							foundEffect = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByApplicationType(searchStatusEffectType, entity, stateInformation).Count > 0;
						}
						break;

					case ConditionalType.StatusEffectByType:
						if (checkInactiveEffects)
						{
							foundEffect = entity.GetAllAppliedStatusEffects().Any(x => x.statusEffect.GetType() == StatusEffect.GetTypeFromKey(statusEffectClass));
						}
						else
						{
							foundEffect = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(StatusEffect.GetTypeFromKey(statusEffectClass), entity, stateInformation).Count > 0;
						}
						break;

					case ConditionalType.StatusEffectByTag:
						if (!checkOutOfPlayEffectsOnCard)
						{
							if (checkInactiveEffects)
							{
								foundEffect = entity.GetAllAppliedStatusEffects().Any(x => x.statusEffect.GetType() == StatusEffect.GetTypeFromKey(statusEffectClass) && x.statusEffect.GetEffectEnumValue() == effectEnumValue);
							}
							else
							{
								foundEffect = stateInformation.matchOperation.workingBoard.HasStatusEffectByType(StatusEffect.GetTypeFromKey(statusEffectClass), effectEnumValue, entity, stateInformation);
							}
						}
						else
						{
							// This branch searches the effects that originate from the entity, and
							// an effectEnumValue of 0 accepts any enum value of the matching
							// class.
							var currentStatusEffects = entity.GetStatusEffectsOriginatingFromEntity(stateInformation);
							foreach (AppliedStatusEffect statusEffect in currentStatusEffects)
							{
								if (statusEffect.statusEffect.GetType() == StatusEffect.GetTypeFromKey(statusEffectClass) &&
								   (statusEffect.statusEffect.GetEffectEnumValue() == effectEnumValue || effectEnumValue == 0))
								{
									foundEffect = true;
									break;
								}
							}
						}
					break;
					
					case ConditionalType.CausedByParentAction:
						MatchAction parentAction = MatchUtils.GetCurrentOperationAction(stateInformation);
						// Without a current action nothing can match, so the entity counts as
						// lacking the effect.
						if (parentAction != null)
						{
							foundEffect = entity.GetAllAppliedStatusEffects(stateInformation)
								.Any(effect => effect.actionSourceID == parentAction.actionSourceID);
						}
						break;
						
					default:
						throw new System.ArgumentOutOfRangeException("conditionalType", "Unhandled Conditional of type: " + this.conditionalType.ToString());
				}

				if (foundEffect)
				{
					conditionResult = true;

					if (anyMatch)
					{
						break;
					}
				}

				// In every-entity mode the first entity without the effect decides the result.
				// With three entities where the second lacks it, the third is never checked and
				// the result is false.
				if (!anyMatch && !foundEffect)
				{
					conditionResult = false;
					break;
				}
			}

            // The equality performs the inversion: found with TRUE gives true, found with FALSE
            // gives false, and not found with FALSE gives true.
            return new HasStatusEffectConditionalValue((conditionResult == (this.conditionalResult == ConditionalResult.TRUE)), entities, entityGrouping);
		}

        public override List<Tuple<string, string>> GetLocParams(string filteredObjectName)
        {
            return new List<Tuple<string, string>>();
        }
	}
}
