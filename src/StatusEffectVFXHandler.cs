using System;
using System.Collections.Generic;

namespace MatchLogic
{
	//Holds the logic to check for & create MatchEvents for VFX caused by Visual Status Effects, like Poison being prevented from damaging someone else.
	public class StatusEffectVFXHandler
	{
		StateInformation _stateInformation;

		public StatusEffectVFXHandler(StateInformation stateInformation)
		{
			_stateInformation = stateInformation;
		}
	
		//A list of visual-only status effects that can trigger vfx.
		public List<MatchEvent> CreateMatchEventsForVisualStatusEffectTypes(Type statusEffectType)
		{
			List<MatchEvent> matchEventsForStatusEffectType = new List<MatchEvent>();

			if (statusEffectType == typeof(SpecialConditionEffect))
			{
				UpdateMatchOperationWithModifyingSpecialConditionMods();
			}

			if (statusEffectType == typeof(ModifyRetreat))
			{
				matchEventsForStatusEffectType = CreateModifyRetreatMatchEvents();
			}
			
			return matchEventsForStatusEffectType;
		}

		
		/// <summary>
		/// Tracks special-condition values on both actives against the board and sends one combined
		/// modification only when at least one delta was recorded.
		/// </summary>
		public void UpdateMatchOperationWithModifyingSpecialConditionMods()
		{    //Sends the necessary mods to the client for "changing condition" type events. The conditions don't apply or remove - rather, we are observing a value that's already there and tracking any changes to it.

			ModifySpecialConditionModification modifySpecialConditionEffectValueMod = new ModifySpecialConditionModification();
	
			var board = _stateInformation.matchOperation.workingBoard;
			var p1Active = board.p1Active;
			var p2Active = board.p2Active;

			// Both actives share one modification so the client receives a single mod per update;
			// either active may be null here.
			board.TrackModifiedSpecialConditionValueOnEntity(_stateInformation, p1Active, modifySpecialConditionEffectValueMod);
			board.TrackModifiedSpecialConditionValueOnEntity(_stateInformation, p2Active, modifySpecialConditionEffectValueMod);
							
			// An empty modification is never added, so an update without changes sends nothing.
			if (modifySpecialConditionEffectValueMod.ModifySpecialConditionDeltas.Count > 0) 
			{
				_stateInformation.matchOperation.AddModification(modifySpecialConditionEffectValueMod);
			}
			
			List<MatchEntity> matchEntitiesToCheck = new List<MatchEntity>();
			if (p1Active != null)
			{
				matchEntitiesToCheck.Add(p1Active);
			}
			if (p2Active != null)
			{
				matchEntitiesToCheck.Add(p2Active);
			}
			// Runs after tracking so this update's deltas are computed before stale entries for
			// cards no longer active are dropped.
			board.RemoveSpecialConditionValueEntriesThatDoNotExistOnEntities(matchEntitiesToCheck); //remove value that aren't on the cards, for garbage collection
		}

		
		/// <summary>
		/// Emits one ApplyingModifyRetreatEffect event per affected entity for each ModifyRetreat
		/// effect that was not present in the previous state, so an ongoing effect fires its VFX
		/// once.
		/// </summary>
		private List<MatchEvent> CreateModifyRetreatMatchEvents()
		{
			List<MatchEvent> matchEventsForModifyRetreat = new List<MatchEvent>();

			foreach (MatchEntity entity in _stateInformation.matchOperation.workingBoard.InPlayEntityList())
			{
				//Get all the ModifyRetreat status effects
				var modifyRetreatEffects = entity.GetStatusEffectsOriginatingFromEntityByType<ModifyRetreat>(_stateInformation);

				//As with SpecialConditionEffects, the issue with preventing retreat is that there ISN'T a new PreventRetreat from status effect for the matchevent to be triggered off of - just the prexisting one. So we must create a fake one on the target, which afects the target's util icon state through its own components, unrelated to a MatchEvent system, but here for VFX.
				foreach (AppliedStatusEffect appliedStatusEffect in modifyRetreatEffects)
				{
					// Compares against the snapshot saved below; without it the event would repeat
					// on every update.
					if (!entity.WasThisEffectAppliedInTheLastState(appliedStatusEffect))
					{
						var affectedEntities = appliedStatusEffect.statusEffect.affectedTargets.GetEntities(entity, _stateInformation);
						foreach (MatchEntity affectedEntity in affectedEntities)
						{
							MatchEvent matchEvent = new MatchEvent
							{
								matchEventType = MatchEventType.ApplyingModifyRetreatEffect,
								triggerEntity = affectedEntity,
								triggerEntityID = affectedEntity.entityID
							};
							matchEventsForModifyRetreat.Add(matchEvent);
						}
					}
				}
		
				// Saved for every in-play entity, including one with no effects, so a removed
				// effect is seen as new if it is applied again later.
				entity.UpdateLastStateOfAppliedEffectsTypeWithIncomingList(typeof(ModifyRetreat), modifyRetreatEffects);  //update the last state of the effects for tracking with this current states effect for comparison later	
			}
			return matchEventsForModifyRetreat;
		}
	}
}
