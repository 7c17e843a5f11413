/*
 * Builds a card's AppliedStatusEffect lists by reading its passive and triggered actions fresh on
 * every call; the class keeps no fields, so nothing carries over between calls. Most queries run
 * in two passes. The first collects actions that have a passive effect, are allowed during setup
 * or in an active game, and are on a card in play or marked to work out of play. The second keeps
 * those whose conditions do not fail, and passive queries also apply ability-block and blocked-ID
 * checks. GetStatusEffectsOriginatingFromEntity joins the caller's match-entity effects with the
 * passive query and, under the visual override, the triggered query. The filter and retained-list
 * members only log an error and return empty lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
	[System.Serializable]
	public class CardEntityGetStatusEffects_Original : ICardEntityGetStatusEffects
	{
		/// <summary>
		/// Gets the status effects of all the active TriggeredActions within a cardEntity whose conditions pass.
		/// </summary>
		public List<AppliedStatusEffect> GetActiveTriggeredStatusEffects(CardEntity cardEntity, StateInformation stateInformation)
		{
			var returnValue = new List<AppliedStatusEffect>();
		
			// Read once before the loop. An action on an out-of-play card survives only if its
			// worksOutOfPlay flag is set.
			var isCardEntityNotOutOfPlay = !cardEntity.IsOutOfPlay();
			
			var passives = new List<TriggeredAction>();
			var triggered = cardEntity.GetTriggeredActions(true, null);
			foreach (var triggeredAction in triggered)
			{
				// Actions without a passive effect, or whose effect sets hideVisualsFromClient,
				// are dropped before any condition is evaluated.
				if (triggeredAction.passiveEffect != null && !triggeredAction.passiveEffect.hideVisualsFromClient)
				{
					// While isGameActive is false only actions flagged worksInSetup pass; once the
					// game is active every action passes this gate.
					if (stateInformation.isGameActive || triggeredAction.worksInSetup)
					{
						if (isCardEntityNotOutOfPlay || triggeredAction.worksOutOfPlay)
						{
							passives.Add(triggeredAction);
						}
					}
				}
			}
			
			foreach (var passive in passives)
			{
				// For triggered effects, overrideVisuals alone decides whether visualConditions
				// replace affectConditions; there is no caller flag. The effect is kept only when
				// no condition in the chosen set fails.
				if (!MatchUtils.AnyConditionalVariablesFailed(cardEntity, stateInformation, passive.passiveEffect.overrideVisuals ? passive.passiveEffect.visualConditions : passive.passiveEffect.affectConditions))
				{
					// Each kept action becomes a new effect applied by and to the same card,
					// lasting until canceled. Unlike the passive queries, no ability-block or
					// blocked-ID check is made here.
					returnValue.Add(new AppliedStatusEffect(cardEntity, cardEntity, passive.passiveEffect, PlayerDuration.UntilCanceled, stateInformation, passive.actionGuid, passive.actionName, passive.actionSourceID, passive.actionType));
				}
			}
			
			return returnValue;
		}

		/// <summary>
		/// Returns the match-entity effects followed by one new AppliedStatusEffect per passive
		/// action. None of the setup, play-state, condition or block checks used by the other
		/// queries are applied, and a null passiveEffect is passed through as is.
		/// </summary>
		public List<AppliedStatusEffect> GetAllAppliedStatusEffects(CardEntity cardEntity, List<AppliedStatusEffect> matchEntityAppliedStatusEffects, StateInformation stateInformation)
		{
			var returnValue = new List<AppliedStatusEffect>();
			
			returnValue.AddRange(matchEntityAppliedStatusEffects);
			var passives = cardEntity.GetPassiveActions();
			
			foreach (var passiveAction in passives)
			{
				returnValue.Add(new AppliedStatusEffect(cardEntity, cardEntity, passiveAction.passiveEffect,PlayerDuration.UntilCanceled, stateInformation, passiveAction.actionGuid, passiveAction.EffectName,passiveAction.actionSourceID, passiveAction.actionType));
			}

			return returnValue;
		}

		
		/// <summary>
		/// Passive counterpart of GetActiveTriggeredStatusEffects, with two extra blocking checks.
		/// Hidden-visual effects are not excluded here.
		/// </summary>
		public List<AppliedStatusEffect> GetActivePassiveStatusEffects(CardEntity cardEntity, StateInformation stateInformation, bool useVisualOverride = false)
		{
			var returnValue = new List<AppliedStatusEffect>();

			var isCardEntityNotOutOfPlay = !cardEntity.IsOutOfPlay();
			
			var passives = new List<PassiveAction>();
			foreach (var passiveAction in cardEntity.GetPassiveActions())
			{
				if (passiveAction.passiveEffect != null)
				{
					if (stateInformation.isGameActive || passiveAction.worksInSetup)
					{
						if (isCardEntityNotOutOfPlay || passiveAction.worksOutOfPlay)
						{
							passives.Add(passiveAction);
						}
					}
				}
			}
			
			foreach (var passive in passives)
			{
				// visualConditions are used only when the caller passes useVisualOverride and the
				// effect has overrideVisuals. Example: useVisualOverride false with
				// overrideVisuals true still evaluates affectConditions.
				if (!MatchUtils.AnyConditionalVariablesFailed(cardEntity, stateInformation, useVisualOverride && passive.passiveEffect.overrideVisuals ? passive.passiveEffect.visualConditions : passive.passiveEffect.affectConditions))
				{
					// Ability-type actions are dropped when the card reports their EffectName as
					// blocked; other action types skip this check.
					if (passive.actionType != ActionType.Ability || !cardEntity.IsAbilityBlocked(passive.EffectName))
					{
						// Any action whose actionGuid is among the card's blocked effect IDs is
						// dropped, whatever its action type.
						if (!cardEntity.GetBlockedEffectIDs().Contains(passive.actionGuid))
						{
							returnValue.Add(new AppliedStatusEffect(cardEntity, cardEntity, passive.passiveEffect,PlayerDuration.UntilCanceled, stateInformation, passive.actionGuid, passive.EffectName, passive.actionSourceID, passive.actionType));
						}
					}
				}
			}

			return returnValue;
		}


		/// <summary>
		/// Concatenates three sources in order: the match-entity effects, the active passive
		/// effects, and then, only with useVisualOverride, the active triggered effects.
		/// </summary>
		public List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntity(CardEntity cardEntity, List<AppliedStatusEffect> matchEntityAppliedStatusEffects, StateInformation stateInformation, bool useVisualOverride = false, bool checkIfOutOfPlay = true, bool includeDisabled = false)
		{
			var returnValue = new List<AppliedStatusEffect>();

			if (!cardEntity.IsOutOfPlay() | checkIfOutOfPlay)
			{
				returnValue.AddRange(matchEntityAppliedStatusEffects);
			}
			returnValue.AddRange(GetActivePassiveStatusEffects(cardEntity, stateInformation, useVisualOverride));
			// Triggered effects are added only when the visual override is requested. Without it,
			// the card's own actions contribute passive effects alone.
			if (useVisualOverride)
			{
				returnValue.AddRange(GetActiveTriggeredStatusEffects(cardEntity, stateInformation));
			}
			
			return returnValue;
		}

		/// <summary>
		/// Same two-pass scheme as GetActivePassiveStatusEffects, but limited to one
		/// StatusEffectApplicationType and always evaluating affectConditions. The match-entity
		/// effects come first in the result.
		/// </summary>
		public List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntityByApplicationType(CardEntity cardEntity, List<AppliedStatusEffect> matchEntityAppliedStatusEffects, StatusEffectApplicationType statusEffectApplicationType, StateInformation stateInformation, bool checkIfOutOfPlay = true)
		{
			var returnValue = new List<AppliedStatusEffect>();

			var isCardEntityNotOutOfPlay = !cardEntity.IsOutOfPlay();
			
			if (isCardEntityNotOutOfPlay | checkIfOutOfPlay)
			{
				returnValue.AddRange(matchEntityAppliedStatusEffects);
			}
			
			var passives = new List<PassiveAction>();
			foreach (var passiveAction in cardEntity.GetPassiveActions())
			{
				if (passiveAction.passiveEffect != null)
				{
					if (stateInformation.isGameActive || passiveAction.worksInSetup)
					{
						if (isCardEntityNotOutOfPlay || passiveAction.worksOutOfPlay)
						{
							// The application type is matched while collecting, so mismatched
							// actions never reach condition evaluation.
							if (passiveAction.passiveEffect.statusEffectApplicationType == statusEffectApplicationType)
							{
								passives.Add(passiveAction);
							}
						}
					}
				}
			}
			
			foreach (var passive in passives)
			{
				if (!MatchUtils.AnyConditionalVariablesFailed(cardEntity, stateInformation, passive.passiveEffect.affectConditions))
				{
					if (passive.actionType != ActionType.Ability || !cardEntity.IsAbilityBlocked(passive.EffectName))
					{
						// Here the blocked-ID list is consulted only for Tool and SpecialEnergy
						// effects. An effect of another application type whose GUID is blocked is
						// still returned if it passed the ability-block check above.
						if (passive.passiveEffect.statusEffectApplicationType == StatusEffectApplicationType.Tool || passive.passiveEffect.statusEffectApplicationType == StatusEffectApplicationType.SpecialEnergy)
						{
							if (cardEntity.GetBlockedEffectIDs().Contains(passive.actionGuid))
							{
								continue;
							}
						}
							
						returnValue.Add(new AppliedStatusEffect(cardEntity, cardEntity, passive.passiveEffect,PlayerDuration.UntilCanceled, stateInformation, passive.actionGuid, passive.EffectName, passive.actionSourceID, passive.actionType));
					}
				}
			}

			return returnValue;
		}


		/// <summary>
		/// Matches the passive effect's exact runtime type, since GetType equality means subclasses
		/// of effectType do not match. It then applies conditions and both block checks.
		/// </summary>
		public List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntityByType(CardEntity cardEntity, List<AppliedStatusEffect> matchEntityAppliedStatusEffects, System.Type effectType, StateInformation stateInformation, bool checkIfOutOfPlay = true)
		{
			var returnValue = new List<AppliedStatusEffect>();
			
			var isCardEntityNotOutOfPlay = !cardEntity.IsOutOfPlay();
			
			if (isCardEntityNotOutOfPlay | checkIfOutOfPlay)
			{
				foreach (var appliedStatusEffect in matchEntityAppliedStatusEffects)
				{
					returnValue.Add(appliedStatusEffect);
				}
			}

			var passives = new List<PassiveAction>();
			foreach (var passiveAction in cardEntity.GetPassiveActions())
			{
				if (passiveAction.passiveEffect != null)
				{
					if (stateInformation.isGameActive || passiveAction.worksInSetup)
					{
						if (passiveAction.passiveEffect.GetType() == effectType)
						{
							if (isCardEntityNotOutOfPlay || passiveAction.worksOutOfPlay)
							{
								passives.Add(passiveAction);
							}
						}
					}
				}
			}
			
			foreach (var passive in passives)
			{
				if (!MatchUtils.AnyConditionalVariablesFailed(cardEntity, stateInformation, passive.passiveEffect.affectConditions))
				{
					if (passive.actionType != ActionType.Ability || !cardEntity.IsAbilityBlocked(passive.EffectName))
					{
						if (cardEntity.GetBlockedEffectIDs().Contains(passive.actionGuid))
						{
							continue;
						}
						
						// Defaults to -1 when the action has no originAppliedStatusEffect;
						// otherwise the origin's turnApplied is copied. This is the only method in
						// this class that passes a turn to the constructor.
						var turnApplied = -1;
						if (passive.originAppliedStatusEffect != null)
						{
							turnApplied = passive.originAppliedStatusEffect.turnApplied;
						}
						
						returnValue.Add(new AppliedStatusEffect(cardEntity, cardEntity, passive.passiveEffect,PlayerDuration.UntilCanceled, stateInformation, passive.actionGuid, passive.EffectName, passive.actionSourceID, passive.actionType, turnApplied));
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Filter-based lookup has no use in this implementation. It logs an error and returns an
		/// empty list, so a caller receives no effects from it.
		/// </summary>
		public List<AppliedStatusEffect> GetStatusEffectsBasedOnFilter(CardEntity cardEntity, List<CardEntity.PassiveEffect> passiveEffects, StateInformation stateInformation, DetermineStatusEffectsFilter filter, StatusEffectApplicationType statusEffectApplicationType = StatusEffectApplicationType.NONE, System.Type effectType = null)
		{
			PelnetorServiceLogger.Log(
				"CardEntityGetStatusEffects_Original should not use GetStatusEffectsBasedOnFilter.",
				PelnetorServiceLogger.LogLevel.ERROR
			);
			return new List<AppliedStatusEffect>();
		}

		/// <summary>
		/// Receives the retained list and actions but reads neither. It logs and returns a new
		/// empty list, so nothing is cached.
		/// </summary>
		public List<CardEntity.PassiveEffect> UpdateAndReturnCachedListOfPassiveStatusEffects(CardEntity cardEntity, List<CardEntity.PassiveEffect> retainedList, List<IPassiveAction> actions, StateInformation stateInformation) 
		{
			// Overriding with empty list since it's not necessary here
			PelnetorServiceLogger.Log(
				"CardEntityGetStatusEffects_Original should not use UpdateAndReturnCachedListOfPassiveStatusEffects.",
				PelnetorServiceLogger.LogLevel.ERROR
			);
			return new List<CardEntity.PassiveEffect>();
		}
		
		/// <summary>
		/// Returns a new empty list after logging on each call, so no shared list is ever exposed.
		/// </summary>
		public List<CardEntity.PassiveEffect> GetRetainedListOfPassiveEffects()
		{
			PelnetorServiceLogger.Log(
				"CardEntityGetStatusEffects_Original should not use GetRetainedListOfPassiveEffects.",
				PelnetorServiceLogger.LogLevel.ERROR
			);
			return new List<CardEntity.PassiveEffect>();
		}
		
		/// <summary>
		/// Same as GetRetainedListOfPassiveEffects, but for the triggered list.
		/// </summary>
		public List<CardEntity.PassiveEffect> GetRetainedListOfTriggeredPassiveEffects()
		{
			PelnetorServiceLogger.Log(
				"CardEntityGetStatusEffects_Original should not use GetRetainedListOfTriggeredPassiveEffects.",
				PelnetorServiceLogger.LogLevel.ERROR
			);
			return new List<CardEntity.PassiveEffect>();
		}
	}
}
