/*
 * Lifts a block on one named action of a card, then keeps the block lifted only if none of the
 * listed blockers still applies. TryReactivatingBlockedAbility first unblocks the action on the
 * card, then asks ValidateReactivation to test each blocker against the match operation's working
 * board. If a blocker still applies, that blocker blocks the action again. If none applies, the
 * card queues an AbilityReactivate event, gets fresh turn and order stamps on its passive effect,
 * has its cached effects dropped and is removed from every blocker's targets.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic
{
	public class BlockedAbilityReactivator
	{
		public bool TryReactivatingBlockedAbility(CardEntity cardEntity, IAction blockedActionOnCard, IReadOnlyCollection<Tuple<MatchEntity, AppliedStatusEffect, MatchBoard.AbilityBlocker>> abilityBlockerList, StateInformation stateInformation)
		{
			// A null action gives a null name and GUID; they are passed on as is.
			string blockedActionOnCardName = blockedActionOnCard?.GetName();
			string blockedActionOnCardGuid = blockedActionOnCard?.GetActionGUID();
			// Only a true result leads on to the checks below; on false the method returns false
			// at once.
			bool isUnblockable = cardEntity.UnblockAbility(blockedActionOnCardName);

			// If the action was unblocked, we need to invalidate the passive actions on the card
			// and on the board until we determine if the action is really unblocked
			if (isUnblockable)
			{
				InvalidateCachedEffectsOnCardIfActionIsPassive(cardEntity, blockedActionOnCard);
				// ValidateReactivation blocks the action again by itself when a blocker still
				// applies, so the true branch runs only when the unblock holds.
				if (ValidateReactivation(abilityBlockerList, blockedActionOnCardName, cardEntity, stateInformation))
				{
					stateInformation.matchOperation.QueueEvent(MatchEventType.AbilityReactivate, cardEntity,
						blockedActionOnCardGuid);

					// The stamps are updated before the board cache is cleared, so the cleared
					// cache is rebuilt from the new turn and order values.
					UpdatePassiveEffectTurnApplied(blockedActionOnCardName, cardEntity,
						stateInformation.matchOperation.workingBoard);
					stateInformation.matchOperation.workingBoard.AddToUpdatedAbilityStates(cardEntity.entityID);

					InvalidateCachedEffectsOnBoardIfActionIsPassive(stateInformation.matchOperation.workingBoard,
						blockedActionOnCard);

					foreach (Tuple<MatchEntity, AppliedStatusEffect, MatchBoard.AbilityBlocker> blocker in
					         abilityBlockerList)
					{
						// The card is removed from every blocker tuple, not only from the ones
						// that once blocked it.
						blocker.Item3.RemoveTargetEntity(cardEntity.entityID);
					}

					return true;
				}

				// Re-add passive effects from the card now that we know it cannot be unblocked
				InvalidateCachedEffectsOnCardIfActionIsPassive(cardEntity, blockedActionOnCard);
			}

			// False covers both an action that could not be unblocked and one that was blocked
			// again.
			return false;
		}

		private void InvalidateCachedEffectsOnCardIfActionIsPassive(CardEntity card, IAction blockedActionOnCard)
		{
			// Only passive actions feed cached effects, so other action kinds leave the cache
			// alone.
			if (blockedActionOnCard is PassiveAction)
			{
				card.InvalidateAllCachedEffects();
			}
		}

		private void InvalidateCachedEffectsOnBoardIfActionIsPassive(MatchBoard board, IAction blockedActionOnCard)
		{
			if (blockedActionOnCard is PassiveAction)
			{
				board.ClearCachedEffects();
			}
		}

		/// <summary>
		/// Some abilities/passives can be blocked by more than one effect. We need to ensure that if the action
		/// was just unblocked, it is blocked again if other applicable statuses are still present on the card
		/// </summary>
		private bool ValidateReactivation(
			IReadOnlyCollection<Tuple<MatchEntity, AppliedStatusEffect, MatchBoard.AbilityBlocker>> abilityBlockerList,
			string actionName, CardEntity cardEntity, StateInformation stateInformation)
		{
			// An empty blocker list keeps this true, so reactivation succeeds.
			bool areAllRemainingBlockersInvalid = true;
			foreach (Tuple<MatchEntity, AppliedStatusEffect, MatchBoard.AbilityBlocker> blockerInfo in abilityBlockerList)
			{
				if (stateInformation.matchOperation.workingBoard.IsAbilityBlocked(actionName, cardEntity,
					    stateInformation, blockerInfo.Item1, blockerInfo.Item2))
				{
					cardEntity.BlockAbility(actionName);
					stateInformation.matchOperation.workingBoard.AddToUpdatedAbilityStates(cardEntity.entityID);

					blockerInfo.Item3.AddToTargetEntities(cardEntity.entityID, actionName);
					areAllRemainingBlockersInvalid = false;
					// Only the first blocker that still applies records the card as a target;
					// later blockers are not checked.
					break;
				}
			}

			return areAllRemainingBlockersInvalid;
		}

		private void UpdatePassiveEffectTurnApplied(string unblockedAbilityName, CardEntity cardWithAbility,
			MatchBoard matchBoard)
		{
			List<PassiveAction> cardPassiveAbilities = cardWithAbility.GetPassiveActions(true);
			// Only passives of type Ability are kept, so a card with none leaves every stamp
			// untouched.
			cardPassiveAbilities.RemoveAll(action => action.actionType != ActionType.Ability);

			if (cardPassiveAbilities.Count > 0)
			{
				int currentTurn = matchBoard.GetTotalTurnCount();


				PassiveAction unblockedPassiveAbility =
					cardPassiveAbilities.Find(action => action.EffectName == unblockedAbilityName);

				// Passive effects are kept in one of two places, and the board flag chooses which
				// copy gets the new stamps.
				if (matchBoard.UsePassiveEffectsStoredOnCardEntity)
				{
					CardEntity.PassiveEffect effectToUpdate = cardWithAbility
						.cardEntityGetStatusEffects.GetRetainedListOfPassiveEffects().Find(
							passive => passive.appliedPassiveEffect.actionName == unblockedAbilityName);

					if (effectToUpdate != null)
					{
						effectToUpdate.appliedPassiveEffect.turnApplied = currentTurn;
						// The order value taken from the board is copied to the origin status
						// effect below, so both hold the same order.
						effectToUpdate.appliedPassiveEffect.orderEffectAppliedInGame =
							matchBoard.IterateAndReturnActionCount();

						if (unblockedPassiveAbility?.originAppliedStatusEffect != null)
						{
							unblockedPassiveAbility.originAppliedStatusEffect.turnApplied = currentTurn;
							unblockedPassiveAbility.originAppliedStatusEffect.orderEffectAppliedInGame =
								effectToUpdate.appliedPassiveEffect.orderEffectAppliedInGame;
						}
					}
				}
				else
				{
					// In this mode only the turn is refreshed; the order in game keeps its old
					// value.
					if (unblockedPassiveAbility?.originAppliedStatusEffect != null)
					{
						unblockedPassiveAbility.originAppliedStatusEffect.turnApplied = currentTurn;
					}
				}
			}
		}
	}
}
