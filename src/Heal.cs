/*
 * Heals each unblocked target card that has damage counters. A value of -1 is a full heal that
 * clears every counter; any other value is a partial heal that ModifyHealing effects on the target
 * can multiply. Before a card's counters change, the healed amount and the healing action are
 * written to the card's metadata, and the card's id is added to its owner's record of cards healed
 * this turn. All healed cards go into one HealModification, which is added to the operation only
 * if a card was healed; the same flag is returned.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
	[Serializable]
	public class Heal: SubAction
	{
		[JsonProperty]
		public NumberVariableTotal healValue = new NumberVariableTotal();

		[JsonProperty]
		public EntityGrouping target = new EntityGrouping();

		public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
		{
			var targetEntities = target.GetEntities(selfEntity, stateInformation);

			// Target resolution and value evaluation are each followed by a status check; if the
			// operation is waiting for input, false is returned before any card changes.
			if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
			{
				return false;
			}
			
			// A null healValue gives 0, which still records a heal of 0 on every damaged target.
			var healTotal = healValue?.GetValue(selfEntity, stateInformation) ?? 0;

			if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
			{
				return false;
			}

			//Inherit process GUID
			string parentActionGuid = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
			string parentActionSubActionGuid = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
			var healModification = new HealModification(parentAction, selfEntity, parentActionGuid, parentActionSubActionGuid);

			// Blocked targets are removed from the list in place; if none remain, false is
			// returned and nothing is recorded.
			MatchUtils.RemoveBlockedSubActionEntities(targetEntities, SubActionType.Heal, selfEntity, parentAction, false, stateInformation);
			if (targetEntities.Count == 0)
			{
				return false;
			}

			var targetCardsFoundToHeal = false;
			// Every remaining target must be a CardEntity, because the foreach cast throws for any
			// other entity.
			foreach (CardEntity healedCard in targetEntities)
			{
				// Cards with no damage counters are skipped entirely, with no metadata and no
				// modification entry.
				if (healedCard.damageCounters != 0)
				{
					var modifiedHealTotal =
						IsFullHeal(healTotal)
							? healTotal
							: ModifyHealingAmount(healTotal, selfEntity, healedCard, stateInformation, healModification);
					var healedCardTotalDamage = healedCard.GetTotalDamage();
					// The amount is capped at the card's total damage. Example: 30 doubled to 60
					// on a card with 50 damage heals 50, and 30 with no multiplier heals 30.
					var totalAmountHealed = modifiedHealTotal <= healedCardTotalDamage
												? modifiedHealTotal
												: healedCardTotalDamage;

					//Save some info before we do the healing depending on the type of healing (partial vs) full
					healedCard.SetMetaData(MetaDataKey.CardHealThisTurn, totalAmountHealed, selfEntity.isPlayer1, stateInformation, PlayerDuration.UntilEndOfThisTurn);
					SavePlayerCardsHealedThisTurnMetaData(selfEntity, stateInformation, healedCard);
                    SaveCardHealedByActionsThisTurnMetaData(selfEntity, stateInformation, parentAction, healedCard);
                    //Actually heal the card
                    if (IsFullHeal(modifiedHealTotal))
					{
						targetCardsFoundToHeal = true;
						// Total damage is read before the counters are cleared, so it is recorded
						// as both the requested and the healed amount.
						var healedCardTotalDamageOnFullHeal = healedCard.GetTotalDamage();
						healedCard.SetDamageCounters(0);
						healModification.AddHealedCard(healedCard, stateInformation,
														  healedCardTotalDamageOnFullHeal, healedCardTotalDamageOnFullHeal,
														  0);
					}
					else
					{
						targetCardsFoundToHeal = true;
						// The healed damage is converted to counters before it is subtracted. The
						// heal records the requested amount, the capped amount and the counters
						// left.
						healedCard.ModifyDamageCounters(-1 * MatchUtils.ConvertDamageToDC(totalAmountHealed));
						healModification.AddHealedCard(healedCard, stateInformation, modifiedHealTotal, totalAmountHealed,
														  healedCard.damageCounters);
					}
				}
			}
			if (targetCardsFoundToHeal)
			{
				stateInformation.matchOperation.AddModification(healModification);
			}

			return targetCardsFoundToHeal;
		}

		private static bool IsFullHeal(int healAmount)
		{
			return healAmount == -1;
		}

		/// <summary>
		/// Multiplies the amount by each ModifyHealing effect active on the target that affects
		/// selfEntity. An effect counts only if selfEntity is a card, the effect's value is
		/// non-negative and its tag is MultiplyHealingReceived. Each applied effect is added as an
		/// influencing factor on the heal. Example: 20 with effects of 2 and 3 gives 120, and an
		/// effect of 0 gives 0.
		/// </summary>
		private static int ModifyHealingAmount(int healAmount, MatchEntity selfEntity, CardEntity targetEntity,
											   StateInformation stateInformation, HealModification appliedHeal)
		{
			foreach (AppliedStatusEffect statusEffect in stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyHealing), targetEntity, stateInformation))
			{
				if (statusEffect.statusEffect is ModifyHealing modifyHealing && 
					selfEntity is CardEntity selfCardEntity && 
					modifyHealing.IsTargetAffected(selfCardEntity, stateInformation)) 
				{
					var appliedByEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(statusEffect.appliedByEntityID);
					var modifyHealingValue = modifyHealing.GetIntValue(appliedByEntity, targetEntity, stateInformation);
					
					// The effect tag for all the healing options are the same at the moment so currently this is always true
					// However this provides us the opportunity for there to be a different effect on different types of healing in the future
					if(modifyHealingValue >= 0 && modifyHealing.effectTag == ModifyHealing.EffectTag.MultiplyHealingReceived) 
					{
						healAmount *= modifyHealingValue;
						CardAddress priorActiveTargetCardAddress = new CardAddress(targetEntity, stateInformation);
        				StatusEffectInfluencingFactor multiplyHealingReceivedRemovalInfluencingFactor = StatusEffectInfluencingFactor.GetInstance(statusEffect, priorActiveTargetCardAddress);
						appliedHeal.ActionResolutionInfluencingFactorCollection.AddActionResolutionInfluencingFactor(multiplyHealingReceivedRemovalInfluencingFactor);
					}
				}
			}
			return healAmount;
		}

        /// <summary>
        /// Picks player1 or player2 by the healed card's isPlayer1. The card's id is added to that
        /// player's entry unless the stored string already contains the id in brackets, so a card
        /// is added at most once while the entry lasts.
        /// </summary>
        private void SavePlayerCardsHealedThisTurnMetaData(MatchEntity selfEntity,
                                                           StateInformation stateInformation,
                                                           CardEntity healTarget)
        {
            PlayerEntity casterEntity = healTarget.isPlayer1
                                            ? stateInformation.matchOperation.workingBoard.player1
                                            : stateInformation.matchOperation.workingBoard.player2;
            string healEntityId = healTarget.entityID;

            //Check if we've already healed this card this turn
            string alreadyHealedTargetsThisTurn =
                casterEntity.GetMetaData<string>(MetaDataKey.PlayerCardsHealedThisTurn);
            if (!alreadyHealedTargetsThisTurn.Contains($"[{healEntityId}]"))
            {
                //We havent healed this entity yet so save that we just did
                casterEntity.UpdateLatestMetaDataEntry<string>(MetaDataKey.PlayerCardsHealedThisTurn, healEntityId,
                                                               selfEntity.isPlayer1, stateInformation,
                                                               PlayerDuration.UntilEndOfThisTurn);
            }
        }

        /// <summary>
        /// Records the healing action's guid on the healed card, with a duration until the end of
        /// this turn.
        /// </summary>
        private void SaveCardHealedByActionsThisTurnMetaData(MatchEntity selfEntity, StateInformation stateInformation, MatchAction parentAction, CardEntity healTarget)
        {
            healTarget.UpdateLatestMetaDataEntry(MetaDataKey.CardHealedByActionsThisTurn,
                                                 parentAction.actionGuid,
                                                 selfEntity.isPlayer1,
                                                 stateInformation,
                                                 PlayerDuration.UntilEndOfThisTurn);
        }

		internal override List<Tuple<string, string>> GetLocParams()
		{
			return new List<Tuple<string, string>>();
		}

		public override SubActionType GetSubActionType()
		{
			return SubActionType.Heal;
		}
	}
}
