/*
 * Computes a card's status effects while keeping a CardEntity.PassiveEffect entry per action, in
 * two JSON-serialized lists: one for passive actions and one for triggered actions. Each query
 * first calls UpdateAndReturnCachedListOfPassiveStatusEffects. That call adds entries for new
 * actions, refreshes their worksOutOfPlay, worksInSetup and isBlocked flags, and removes entries
 * whose action is gone. Passive queries then pass the retained list to
 * GetStatusEffectsBasedOnFilter, which applies the setup, play-state and block gates and the
 * filter's condition test. Results are built from each entry's stored appliedPassiveEffect, not
 * from new objects.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MatchLogic
{
	[System.Serializable]
	public class CardEntityGetStatusEffects_PassiveStatusEffectsRetainedOnCardEntity : ICardEntityGetStatusEffects
	{
		/// <summary>
		/// Entries for passive actions, matched to actions by their id holding the action GUID.
		/// JsonProperty lets Newtonsoft.Json set the property despite its private setter, so the
		/// retained state survives serialization.
		/// </summary>
		[JsonProperty]
		public List<CardEntity.PassiveEffect> retainedListOfPassiveEffects { get; private set; } = new List<CardEntity.PassiveEffect>();
		
		/// <summary>
		/// Same structure for triggered actions; only GetActiveTriggeredStatusEffects updates it.
		/// </summary>
		[JsonProperty]
		public List<CardEntity.PassiveEffect> retainedListOfTriggeredPassiveEffects { get; private set; } = new List<CardEntity.PassiveEffect>();
		
		/// <summary>
		/// Returns the live list itself, so a caller that modifies it changes this object's
		/// retained state.
		/// </summary>
		public List<CardEntity.PassiveEffect> GetRetainedListOfPassiveEffects()
		{
			return retainedListOfPassiveEffects;
		}
		
		public List<CardEntity.PassiveEffect> GetRetainedListOfTriggeredPassiveEffects()
		{
			return retainedListOfTriggeredPassiveEffects;
		}

		public List<AppliedStatusEffect> GetActiveTriggeredStatusEffects(CardEntity cardEntity, StateInformation stateInformation)
		{
			var returnValue = new List<AppliedStatusEffect>();
		
			var isCardEntityNotOutOfPlay = !cardEntity.IsOutOfPlay();
			
			var passives = new List<CardEntity.PassiveEffect>();
			// Triggered actions are converted to IPassiveAction so they go through the same
			// retained-list update as passive actions.
			var triggeredActions = cardEntity.GetTriggeredActions(true, null).ToList<IPassiveAction>();
			// Refreshes the triggered retained list before filtering. The returned list is that
			// same retained list.
			var triggeredPassiveEffects = UpdateAndReturnCachedListOfPassiveStatusEffects(cardEntity, retainedListOfTriggeredPassiveEffects, triggeredActions, stateInformation);
			foreach (var passiveEffect in triggeredPassiveEffects)
			{
				if (passiveEffect.appliedPassiveEffect.statusEffect != null && !passiveEffect.appliedPassiveEffect.statusEffect.hideVisualsFromClient)
				{
					// worksInSetup and worksOutOfPlay are the cached flags just written by the
					// update call.
					if (stateInformation.isGameActive || passiveEffect.worksInSetup)
					{
						if (isCardEntityNotOutOfPlay || passiveEffect.worksOutOfPlay)
						{
							passives.Add(passiveEffect);
						}
					}
				}
			}
			
			foreach (var passiveEffect in passives)
			{
				// ShouldOverrideVisualConditions alone picks visualConditions over
				// affectConditions; there is no caller flag on this path.
				if (!MatchUtils.AnyConditionalVariablesFailed(cardEntity, stateInformation, passiveEffect.appliedPassiveEffect.statusEffect.ShouldOverrideVisualConditions() ? passiveEffect.appliedPassiveEffect.statusEffect.visualConditions : passiveEffect.appliedPassiveEffect.statusEffect.affectConditions))
				{
					// The stored applied effect is added as is. This triggered path does not
					// consult the entry's isBlocked flag.
					returnValue.Add(passiveEffect.appliedPassiveEffect);
				}
			}
			
			return returnValue;
		}

		public List<AppliedStatusEffect> GetAllAppliedStatusEffects(CardEntity cardEntity, List<AppliedStatusEffect> matchEntityAppliedStatusEffects, StateInformation stateInformation)
		{
			var returnValue = new List<AppliedStatusEffect>();
			
			returnValue.AddRange(matchEntityAppliedStatusEffects);
			var passiveActions = cardEntity.GetPassiveActions().ToList<IPassiveAction>();
			// The update also refreshes and prunes retainedListOfPassiveEffects. Every remaining
			// entry is then returned without setup, play-state, block or condition checks.
			var passiveEffects = UpdateAndReturnCachedListOfPassiveStatusEffects(cardEntity, retainedListOfPassiveEffects, passiveActions, stateInformation);
			var listOfAppliedStatusEffects = new List<AppliedStatusEffect>();
			foreach (var passiveEffect in passiveEffects)
			{
				listOfAppliedStatusEffects.Add(passiveEffect.appliedPassiveEffect);
			}
			returnValue.AddRange(listOfAppliedStatusEffects);

			return returnValue;
		}

		
		public List<AppliedStatusEffect> GetActivePassiveStatusEffects(CardEntity cardEntity, StateInformation stateInformation, bool useVisualOverride = false)
		{
			var returnValue = new List<AppliedStatusEffect>();
			// Each value of useVisualOverride maps onto one of the two FromEntity filters. They
			// differ only in whether ShouldOverrideVisualConditions may substitute the visual
			// conditions.
			var filter = useVisualOverride ? DetermineStatusEffectsFilter.FromEntityWithVisualOverride : DetermineStatusEffectsFilter.FromEntity;

			var passiveActions = cardEntity.GetPassiveActions().ToList<IPassiveAction>();
			var passiveEffects = UpdateAndReturnCachedListOfPassiveStatusEffects(cardEntity, retainedListOfPassiveEffects, passiveActions, stateInformation);
			
			// passiveEffects and retainedListOfPassiveEffects are the same list, because the
			// update returns the list it was given.
			var listOfAppliedStatusEffects = GetStatusEffectsBasedOnFilter(cardEntity, retainedListOfPassiveEffects, stateInformation, filter);
			returnValue.AddRange(listOfAppliedStatusEffects);

			return returnValue;
		}


		public List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntity(CardEntity cardEntity, List<AppliedStatusEffect> matchEntityAppliedStatusEffects, StateInformation stateInformation, bool useVisualOverride = false, bool checkIfOutOfPlay = true, bool includeDisabled = false)
		{
			var returnValue = new List<AppliedStatusEffect>();

			if (!cardEntity.IsOutOfPlay() | checkIfOutOfPlay)
			{
				returnValue.AddRange(matchEntityAppliedStatusEffects);
			}
			returnValue.AddRange(GetActivePassiveStatusEffects(cardEntity, stateInformation, useVisualOverride));
			if (useVisualOverride)
			{
				returnValue.AddRange(GetActiveTriggeredStatusEffects(cardEntity, stateInformation));
			}
			
			return returnValue;
		}

		public List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntityByApplicationType(CardEntity cardEntity, List<AppliedStatusEffect> matchEntityAppliedStatusEffects, StatusEffectApplicationType statusEffectApplicationType, StateInformation stateInformation, bool checkIfOutOfPlay = true)
		{
			var returnValue = new List<AppliedStatusEffect>();
			var filter = DetermineStatusEffectsFilter.ByApplicationType;
			
			if (!cardEntity.IsOutOfPlay() | checkIfOutOfPlay)
			{
				returnValue.AddRange(matchEntityAppliedStatusEffects);
			}
			
			var passiveActions = cardEntity.GetPassiveActions().ToList<IPassiveAction>();
			// The return value is the retained list passed in, which the next line reads directly.
			// The call is needed to refresh flags and prune entries first.
			UpdateAndReturnCachedListOfPassiveStatusEffects(cardEntity, retainedListOfPassiveEffects, passiveActions, stateInformation);
			
			var listOfAppliedStatusEffects = GetStatusEffectsBasedOnFilter(cardEntity, retainedListOfPassiveEffects, stateInformation, filter, statusEffectApplicationType);
			returnValue.AddRange(listOfAppliedStatusEffects);
			
			return returnValue;
		}
		
		public List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntityByType(CardEntity cardEntity, List<AppliedStatusEffect> matchEntityAppliedStatusEffects, System.Type effectType, StateInformation stateInformation, bool checkIfOutOfPlay = true)
		{
			var returnValue = new List<AppliedStatusEffect>();
			var filter = DetermineStatusEffectsFilter.ByType;

			if (!cardEntity.IsOutOfPlay() | checkIfOutOfPlay)
			{
				foreach (var appliedStatusEffect in matchEntityAppliedStatusEffects)
				{
					returnValue.Add(appliedStatusEffect);
				}
			}
			
			var passiveActions = cardEntity.GetPassiveActions().ToList<IPassiveAction>();
			UpdateAndReturnCachedListOfPassiveStatusEffects(cardEntity, retainedListOfPassiveEffects, passiveActions, stateInformation);
			
			// NONE is passed because the ByType case reads only effectType, never the application
			// type.
			var listOfAppliedStatusEffects = GetStatusEffectsBasedOnFilter(cardEntity, retainedListOfPassiveEffects, stateInformation, filter, StatusEffectApplicationType.NONE, effectType);
			returnValue.AddRange(listOfAppliedStatusEffects);

			return returnValue;
		}
		
		// This moves all the actions that are not currently in the retainedList to the retainedList.
		// Additionally, updates all actions in retainedList with the new status in actions.
		// Returns the updated retainedList.
		public List<CardEntity.PassiveEffect> UpdateAndReturnCachedListOfPassiveStatusEffects(CardEntity cardEntity, List<CardEntity.PassiveEffect> retainedList, List<IPassiveAction> actions, StateInformation stateInformation) 
		{
			// Read once for the whole loop and used only to decide whether a new action gets an
			// entry.
			var isCardOutOfPlay = cardEntity.IsOutOfPlay();
			// By checking if you need to add something to the retainedList or modify already existing values in it,
			// we can use the same loop to do both, reducing overhead.
			foreach (var passiveAction in actions)
			{
				var passiveEffect = passiveAction.GetPassiveEffect();
				var worksOutOfPlay = passiveAction.GetWorksOutOfPlay();
				
				// A fresh entry is made for every action, but it is replaced by the retained one
				// when the action's GUID is already present. Only new actions end up using it.
				var cardEntityPassiveEffect = new CardEntity.PassiveEffect();
				// True only when the card is out of play and the action works out of play.
				// Together with the in-play case it decides whether a new action gets an entry.
				var editCachedPassiveEffects = isCardOutOfPlay && passiveAction.GetWorksOutOfPlay();
				// If the passiveAction is not already stored in retainedList
				if (retainedList.All(effect => effect.id != passiveAction.GetActionGUID()))
				{
					// Skip actions that don't contain any passiveStatusEffect
					if (passiveEffect == null) 
					{
						continue;
					}
					// Example: an out-of-play card and worksOutOfPlay false give false | false, so
					// no AppliedStatusEffect is built for this new action.
					if (!isCardOutOfPlay | editCachedPassiveEffects)
					{
						// The constructor receives retainedList and the fresh entry as extra
						// arguments. The flags set below are written onto that same entry object.
						new AppliedStatusEffect(cardEntity, cardEntity, passiveEffect, PlayerDuration.UntilCanceled, stateInformation, passiveAction.GetActionGUID(),
							passiveAction.GetName(),
							passiveAction.GetActionSourceID(), passiveAction.GetActionType(), retainedList, cardEntityPassiveEffect);
					}
				}
				else
				{
					// Getting the exact CardEntity.PassiveEffect we need to modify
					cardEntityPassiveEffect =
						retainedList.Find(x => x.id == passiveAction.GetActionGUID());
				}
				
				// Set cached bools
				// Note that setting these after the instantiation might be strangely positioned,
				// but it saves us doing two instantiations of AppliedStatusEffect per PassiveAction.
				cardEntityPassiveEffect.worksOutOfPlay = worksOutOfPlay;
				cardEntityPassiveEffect.worksInSetup = passiveAction.GetWorksInSetup();
				
				// By default, a CardEntity.PassiveEffect is unblocked unless something blocks it.
				cardEntityPassiveEffect.isBlocked = false;
				
				// Both block sources are re-evaluated on every update, so an entry becomes
				// unblocked as soon as the card stops blocking it.
				if (passiveAction.GetActionType() == ActionType.Ability && cardEntity.IsAbilityBlocked(passiveAction.GetName()))
				{
					cardEntityPassiveEffect.isBlocked = true;
				}
				
				// A blocked GUID blocks the entry whatever the action type, not only for
				// abilities.
				if (cardEntity.GetBlockedEffectIDs().Contains(passiveAction.GetActionGUID()))
				{
					cardEntityPassiveEffect.isBlocked = true;
				}
			}
			
			// Removes entries for actions the card no longer has. Example: retained ids {A, B} and
			// action GUIDs {B, C} leave B, plus C if it was added above, while A is removed.
			retainedList.RemoveAll(effects => actions.All(IPassiveAction => IPassiveAction.GetActionGUID() != effects.id));
			
			// The list is modified in place, so the returned reference is the caller's retained
			// list.
			return retainedList;
		}
		
		/// <summary>
		/// Keeps each entry that passes the setup, play-state and isBlocked gates and then the
		/// filter's own test, collecting its stored appliedPassiveEffect. As a side effect it
		/// writes the condition results back onto the entries.
		/// </summary>
		public List<AppliedStatusEffect> GetStatusEffectsBasedOnFilter(CardEntity cardEntity, List<CardEntity.PassiveEffect> passiveEffects, StateInformation stateInformation, DetermineStatusEffectsFilter filter, StatusEffectApplicationType statusEffectApplicationType = StatusEffectApplicationType.NONE, System.Type effectType = null)
		{
			var returnValue = new List<AppliedStatusEffect>();
			
			// Holds the IsOutOfPlay() result, so it is true when the card is out of play. The gate
			// below keeps entries when the card is in play or the entry works out of play.
			var entityInPlay = cardEntity.IsOutOfPlay();
			// Only difference between the filters is what we compare the StatusEffect's Conditional Variables to
			foreach (var passiveEffect in passiveEffects)
			{
				if (stateInformation.isGameActive || passiveEffect.worksInSetup)
				{
					if (!entityInPlay || passiveEffect.worksOutOfPlay)
					{
						// isBlocked reflects the last update call, so the retained list must be
						// refreshed before filtering, as every query method here does.
						if (!passiveEffect.isBlocked)
						{
							switch (filter)
							{
								// Entries of another application type are skipped before their
								// conditions are evaluated.
								case DetermineStatusEffectsFilter.ByApplicationType:
									if (passiveEffect.appliedPassiveEffect.statusEffect.statusEffectApplicationType ==
									    statusEffectApplicationType)
									{
										passiveEffect.affectConditionsValid =
											passiveEffect.appliedPassiveEffect.statusEffect.SatisfiesAffectConditions(cardEntity,
												stateInformation);
										if (!passiveEffect.affectConditionsValid)
										{
											// Inside the switch, continue moves to the next entry,
											// while break leaves only the switch and reaches the
											// Add below.
											continue;
										}
									}
									else
									{
										continue;
									}
									break;
								case DetermineStatusEffectsFilter.ByType:
									// Exact type equality, so a subclass of effectType is skipped.
									if (passiveEffect.appliedPassiveEffect.statusEffect.GetType() == effectType)
									{
										passiveEffect.affectConditionsValid =
											passiveEffect.appliedPassiveEffect.statusEffect.SatisfiesAffectConditions(cardEntity,
												stateInformation);
										if (!passiveEffect.affectConditionsValid)
										{
											continue;
										}
									}
									else
									{
										continue;
									}
									break;
								case DetermineStatusEffectsFilter.FromEntity:
								case DetermineStatusEffectsFilter.FromEntityWithVisualOverride:
									var useVisualOverride =
										filter == DetermineStatusEffectsFilter.FromEntityWithVisualOverride;
									passiveEffect.visualConditionsValid = true;
									passiveEffect.affectConditionsValid = true;
									// With the visual filter and an effect that overrides visuals,
									// the visual-condition result is stored in
									// affectConditionsValid and decides inclusion. Otherwise the
									// affect conditions decide.
									if (useVisualOverride && passiveEffect.appliedPassiveEffect.statusEffect.ShouldOverrideVisualConditions())
									{
										passiveEffect.affectConditionsValid =
											passiveEffect.appliedPassiveEffect.statusEffect.SatisfiesVisualConditions(cardEntity, stateInformation);
									}
									else
									{
										passiveEffect.affectConditionsValid =
											passiveEffect.appliedPassiveEffect.statusEffect.SatisfiesAffectConditions(cardEntity, stateInformation);
									}
									
									if (!passiveEffect.visualConditionsValid || !passiveEffect.affectConditionsValid)
									{
										continue;
									}

									break;
							}
							
							// A filter value with no case in the switch reaches this line with no
							// condition test.
							returnValue.Add(passiveEffect.appliedPassiveEffect);
						}
					}
				}
			}

			return returnValue;
		}
	}
}
