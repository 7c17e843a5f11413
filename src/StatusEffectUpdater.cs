/*
 * Keeps status effects in step with match events and decides which effects from a source entity
 * reach a target. The enabled-state pass walks every entity on the working board. On each, it
 * removes effects whose removal events fire and records a RemoveStatusEffectModification on the
 * match operation. It also enables disabled effects whose activate events fire. The three Update
 * methods filter a source's effects into a caller-owned activeStatusEffects list. That same list
 * feeds the duplicate check, so anything added earlier, in this call or a prior one, can block a
 * later duplicate.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace MatchLogic
{
	public class StatusEffectUpdater
	{
		/// <summary>
		/// Entities are visited in the order AllEntityList returns them, each handled on its own.
		/// </summary>
		public void UpdateStatusEffectsEnabledStateForAllEntities(StateInformation triggeringState)
		{
			var matchOperation = triggeringState.matchOperation;
			var allEntities = matchOperation.workingBoard.AllEntityList();
			foreach (var entity in allEntities)
			{
				UpdateStatusEffectsEnabledStateForEntity(triggeringState, entity);
			}
		}

		public void UpdateStatusEffectsEnabledStateForEntity(StateInformation triggeringState, MatchEntity entity)
		{
			var appliedApplicableEffects = entity.GetStatusEffectsOriginatingFromEntity(triggeringState, false, true, true);
			// Walks the effects from last to first. An effect is removed, by its effect ID, when
			// any one of its removal events fires for this entity.
			for (var i = appliedApplicableEffects.Count - 1; i >= 0; i--)
			{
				var appliedEffect = appliedApplicableEffects[i];
				if (appliedEffect.statusEffect.removalEvents.Any(removalEvent => removalEvent.IsTriggered(entity, triggeringState)))
				{
					var thisEffectEntity = entity;
					entity.RemoveStatusEffectByEffectID(appliedApplicableEffects[i].effectID);

					// With no current action, the modification gets a null parent action and empty
					// process IDs instead of failing.
					var currentActionProcess = triggeringState.matchOperation.GetCurrentAction();
					var removeModification =
						new RemoveStatusEffectModification(
							currentActionProcess?.parentAction,
							thisEffectEntity,
							currentActionProcess?.actionProcessID ?? string.Empty,
							currentActionProcess?.GetCurrentSubActionProcessID() ?? string.Empty
							);
					removeModification.AddRemoveStatusEffect(
						entity,
						appliedEffect.statusEffect.statusEffectType,
						appliedEffect.statusEffect.GetEffectEnumValue(),
						appliedEffect.statusEffect.statusEffectApplicationType,
						triggeringState
						);
					triggeringState.matchOperation.AddModification(removeModification);
				}
				// Enabling is one-way here: a disabled effect is switched on when any activate
				// event fires, and nothing in this method switches one off.
				if (!appliedEffect.effectEnabled)
				{
					if (appliedEffect.statusEffect.activateEvents.Any(activateEvent => activateEvent.IsTriggered(entity, triggeringState)))
					{
						appliedEffect.effectEnabled = true;
					}
				}
			}
		}

		public void UpdateByType(
			Type effectClass,
			MatchEntity effectSourceEntity,
			MatchEntity effectTargetEntity,
			StateInformation stateInformation,
			MatchBoard matchBoard,
			List<AppliedStatusEffect> activeStatusEffects)
		{
			// Each effect of the given class is accepted only if StatusEffectCanBeApplied passes.
			// Accepted effects join activeStatusEffects at once, so a later duplicate in the same
			// loop is rejected unless the effect allows multiples.
			var checkingEffects = effectSourceEntity.GetStatusEffectsOriginatingFromEntityByType(effectClass, stateInformation, false, false);
			foreach (var appliedStatusEffect in checkingEffects)
			{
				// The applying entity's ID is held as the EffectOrigin category only while the
				// check runs, then cleared, so it does not carry into later evaluations.
				stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, appliedStatusEffect.appliedByEntityID);
				var effectCanBeApplied = StatusEffectCanBeApplied(appliedStatusEffect, effectSourceEntity, effectTargetEntity, stateInformation, matchBoard, activeStatusEffects);
				stateInformation.ClearEntityCategory(EntityCategory.EffectOrigin);
				if (effectCanBeApplied)
				{
					activeStatusEffects.Add(appliedStatusEffect);
				}
			}
		}

		public void UpdateByApplicationType(
			StatusEffectApplicationType statusEffectType,
			MatchEntity effectSourceEntity,
			MatchEntity effectTargetEntity,
			StateInformation stateInformation,
			MatchBoard matchBoard,
			List<AppliedStatusEffect> activeStatusEffects)
		{
			// Same filtering as UpdateByType, but effects are selected by application type instead
			// of by class.
			var checkingEffects = effectSourceEntity.GetStatusEffectsOriginatingFromEntityByApplicationType(statusEffectType, stateInformation, false);

			foreach (var appliedStatusEffect in checkingEffects)
			{
				stateInformation.SetEntityCategory(EntityCategory.EffectOrigin, appliedStatusEffect.appliedByEntityID);
				if (StatusEffectCanBeApplied(appliedStatusEffect, effectSourceEntity, effectTargetEntity, stateInformation, matchBoard, activeStatusEffects))
				{
					activeStatusEffects.Add(appliedStatusEffect);
				}
			}
		}

		public void UpdateForAppliedOrVisual(
			MatchEntity effectSourceEntity,
			MatchEntity effectTargetEntity,
			StateInformation stateInformation, 
			List<AppliedStatusEffect> activeStatusEffects)
		{
			// Cards from an earlier evolution stage supply no effects. Such a card has a Daldedor
			// format and a parent that is itself a card.
			if (EffectSourceIsPriorEvolution(effectSourceEntity, stateInformation, stateInformation.matchOperation.workingBoard))
			{
				return;
			}
			// A player target gets its own path for effects whose affected targets include a hand
			// location.
			var effectTargetPlayer = effectTargetEntity as PlayerEntity;
			var isEffectTargetPlayer = effectTargetPlayer != null;
			var checkingEffects = effectSourceEntity.GetStatusEffectsOriginatingFromEntity(stateInformation, true, true, false);
			foreach (var appliedStatusEffect in checkingEffects)
			{
				// When visual targets override, visualTargets replaces affectedTargets as the
				// target test, and a match still goes through the duplicate check below.
				if (appliedStatusEffect.statusEffect.ShouldOverrideVisualTargets())
				{
					if (!appliedStatusEffect.statusEffect.visualTargets.Includes(effectTargetEntity, effectSourceEntity, stateInformation))
					{
						continue;
					}
				}
				else if (isEffectTargetPlayer && appliedStatusEffect.statusEffect.affectedTargets.EntityLocationsHasPosition(EntityPosition.Hand))
				{
					// Scans the hand locations in order. A location matches when it points at the
					// target's side, which is tried for both players.
					foreach (var entityLocation in appliedStatusEffect.statusEffect.affectedTargets.entityLocations)
					{
						if (entityLocation.entityPositions.Contains(EntityPosition.Hand))
						{
							if (EffectTargetsPlayerLocation(PlayerNumber.Player1, effectSourceEntity, effectTargetEntity, entityLocation) ||
							    EffectTargetsPlayerLocation(PlayerNumber.Player2, effectSourceEntity, effectTargetEntity, entityLocation))
							{
								// The effect is added at most once, on the first matching hand
								// location, and only if the duplicate check allows it.
								if (DuplicateEffectAllowed(appliedStatusEffect, activeStatusEffects))
								{
									activeStatusEffects.Add(appliedStatusEffect);
								}
								break;
							}
						}
					}
					// Skips the general target and duplicate checks below, whether or not a hand
					// location matched.
					continue;
				}
				else if (!AffectsTargetEntity(appliedStatusEffect, effectSourceEntity, effectTargetEntity, stateInformation))
				{
					continue;
				}

				if (DuplicateEffectAllowed(appliedStatusEffect, activeStatusEffects))
				{
					activeStatusEffects.Add(appliedStatusEffect);
				}
			}
		}

		/// <summary>
		/// True when the target sits on the given player's side and the location category points
		/// there from the source: SelfOpponent when the source is the other player, SelfPlayer when
		/// it is the same player. Example: source player 1, target player 2, SelfOpponent. With
		/// Player2, targetIsPlayer is true and the sides differ, so the result is true. With
		/// Player1, targetIsPlayer is false.
		/// </summary>
		private bool EffectTargetsPlayerLocation(PlayerNumber player, MatchEntity effectSourceEntity, MatchEntity effectTargetEntity, EntityLocation location)
		{
			var isPlayer1 = player == PlayerNumber.Player1;
			var targetIsPlayer = effectTargetEntity.isPlayer1 == isPlayer1;
			var isEffectTargetedAtOpponent = effectSourceEntity.isPlayer1 != isPlayer1 && location.category == EntityCategory.SelfOpponent;
			var isEffectTargetedAtSelf = effectSourceEntity.isPlayer1 == isPlayer1 && location.category == EntityCategory.SelfPlayer;

			return (targetIsPlayer && (isEffectTargetedAtOpponent || isEffectTargetedAtSelf));
		}

		/// <summary>
		/// Checks run in the order target, duplicate, prior evolution, and false is returned at the
		/// first that fails.
		/// </summary>
		private static bool StatusEffectCanBeApplied(
			AppliedStatusEffect appliedStatusEffect,
			MatchEntity effectSourceEntity,
			MatchEntity effectTargetEntity,
			StateInformation stateInformation,
			MatchBoard matchBoard,
			List<AppliedStatusEffect> currentlyActiveStatusEffects)
		{
			if (!AffectsTargetEntity(appliedStatusEffect, effectSourceEntity, effectTargetEntity, stateInformation))
			{
				return false;
			}

			if (!DuplicateEffectAllowed(appliedStatusEffect, currentlyActiveStatusEffects))
			{
				return false;
			}

			if (EffectSourceIsPriorEvolution(effectSourceEntity, stateInformation, matchBoard))
			{
				return false;
			}

			return true;
		}

		private static bool AffectsTargetEntity(
			AppliedStatusEffect appliedStatusEffect, 
			MatchEntity effectSourceEntity,
			MatchEntity effectTargetEntity, 
			StateInformation stateInformation)
		{
			return appliedStatusEffect.statusEffect.affectedTargets.Includes(effectTargetEntity, effectSourceEntity, stateInformation);
		}

		private static bool DuplicateEffectAllowed(AppliedStatusEffect appliedStatusEffect, List<AppliedStatusEffect> currentlyActiveStatusEffects)
		{
			// allowMultipleOfEffect short-circuits, so the duplicate scan runs only for effects
			// that forbid multiples.
			return appliedStatusEffect.statusEffect.allowMultipleOfEffect || !appliedStatusEffect.CheckForDuplicateStatusEffect(currentlyActiveStatusEffects);
		}

		private static bool EffectSourceIsPriorEvolution(MatchEntity effectSourceEntity, StateInformation stateInformation, MatchBoard matchBoard)
		{
			// The conditions short-circuit left to right, so the format lookup and the parent
			// lookup run only for a card with a non-empty parent ID. Any parent lookup result that
			// is not a CardEntity gives false.
			if (effectSourceEntity is CardEntity effectSourceCardEntity &&
				CardEntityHasParent(effectSourceCardEntity) &&
				CardEntityIsDaldedor(effectSourceCardEntity, matchBoard) &&
				matchBoard.GetEntityByID(effectSourceCardEntity.currentParentEntityID) is CardEntity)
			{
				return true;
			}
			return false;
		}

		private static bool CardEntityIsDaldedor(CardEntity cardEntity, MatchBoard matchBoard)
		{
			return cardEntity.GetCardFormat(matchBoard) == CardFormat.Daldedor;
		}

		private static bool CardEntityHasParent(CardEntity cardEntity)
		{
			return !string.IsNullOrEmpty(cardEntity.currentParentEntityID);
		}
	}
}
