/*
 * Resolves an attack's damage on one action outcome in a fixed order: marks the step successful,
 * records the unmodified base once, applies the attacker's damage-given modifiers, then weakness
 * and resistance, snapshots pending damage, applies the target's damage-taken modifiers, records
 * pending damage again, and finally checks for blocks under both coin states. Every step mutates
 * the same finalDamage object in place. When exactly one coin state blocks, a copy of the outcome,
 * taken before the block zeroes damage, is returned as an extra branch, and every outcome, branch
 * or current, continues at the next sub-action index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public class ResolveAttackOutcomeEvaluator : ISubActionOutcomeEvaluator
    {
        public SubActionOutcome CalculateOutcomesForSubAction(ActionOutcome currOutcome, int currSubActionIndex)
        {
            // Flagged successful up front, so the step counts as succeeded even when later steps
            // reduce damage to 0.
            currOutcome.queuedAction.SetCurrentProcessIndexSuccess(true);

            // -1 acts as unset here; the base is recorded only once, so an earlier value is kept.
            // E.g. value 60 with base -1 stores 60 before any modifier runs.
            if (currOutcome.finalDamage.unmodifiedBaseDamage == -1)
            {
                currOutcome.finalDamage.unmodifiedBaseDamage = currOutcome.finalDamage.value;
            }

            ModifyDamageGiven(currOutcome); // mutates damage before weakness, resistance, or modifywhendamagetaken
            ApplyWeaknessAndResistance(currOutcome);

            // Writes damage after weakness and resistance but before damage-taken modifiers to the
            // target's pending-received key; SetMetaDataForPendingDamage later overwrites the same
            // key with the final value, so in between the key holds this intermediate amount.
            SetMetaDataForDamagePriorToDamageTakenModifications(currOutcome);

            ModifyDamageTaken(currOutcome);

            SetMetaDataForPendingDamage(currOutcome);

            // Runs last so block checks see fully modified damage; it returns only branch
            // outcomes, zero or one, never the current outcome.
            List<ActionOutcome> blockOutcome = ModifyDamageFromBlocks(currOutcome);

            // Branches get the same next index as the current outcome, with no offset adjustment.
            List<ActionOutcomeIndexMapping> outcomeNextIndexMapping = blockOutcome
                .Select(outcome => new ActionOutcomeIndexMapping(outcome, currSubActionIndex + 1, false)).ToList();
            
            // The current outcome is appended after any branch.
            outcomeNextIndexMapping.Add(new ActionOutcomeIndexMapping(currOutcome, currSubActionIndex + 1, false));
            return new SubActionOutcome(blockOutcome, outcomeNextIndexMapping);
        }

        /// <summary>
        /// Applies the attacking card's ModifyDamage effects sorted by ModifyDamageComparer. A set
        /// replaces the running base, while reduces and boosts accumulate in a separate delta added
        /// at the end, so with one set and one reduce their order does not matter: damage 50, set
        /// 30 and reduce 10 gives max(30 - 10, 0) = 20. A set of 0 zeroes damage, marks a block and
        /// returns at once, skipping later effects and the final clamp.
        /// </summary>
        static void ModifyDamageGiven(ActionOutcome curOutcome)
        {
            ActionOutcome.Damage finalDamage = curOutcome.finalDamage;

            // Zero damage skips everything here, including setting the targeted-entity categories.
            if (finalDamage.value == 0)
                return;

            PlayerEntity player1 = curOutcome.stateInformation.matchOperation.workingBoard.player1;
            PlayerEntity player2 = curOutcome.stateInformation.matchOperation.workingBoard.player2;
            // Publishes the target and its owner and opponent as entity categories before any
            // effect is queried or evaluated.
            SetTargetedEntityCategories(curOutcome, player1.entityID, player2.entityID);

            int damageReduced = 0;
            int damage = finalDamage.value;

            // Effects are gathered for the attacking card, while their values are computed against
            // the target card.
            List<AppliedStatusEffect> affectingStatusEffects = curOutcome.stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyDamage),curOutcome.selfCard,curOutcome.stateInformation);
            affectingStatusEffects.Sort(new ModifyDamageComparer());

            foreach (AppliedStatusEffect appliedStatusEffect in affectingStatusEffects)
            {
                if (appliedStatusEffect.statusEffect is ModifyDamage modifyDamage && modifyDamage.IsTargetAffected(curOutcome.selfCard, curOutcome.stateInformation))
                {
                    // An effect with a strVal applies only to the action whose actionName matches
                    // it exactly; an empty or null strVal applies to any action.
                    if (string.IsNullOrEmpty(appliedStatusEffect.strVal) || appliedStatusEffect.strVal.Equals(curOutcome.matchAction.actionName))
                    {
                        if (modifyDamage.effectTag == ModifyDamage.EffectTag.SetDamageGiven)
                        {
                            int setValue = modifyDamage.GetIntValue(curOutcome.stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID),
                                curOutcome.targetCard,curOutcome.stateInformation);

                            if (setValue == 0)
                            {
                                finalDamage.value = 0;
                                finalDamage.hasBlock = true;
                                finalDamage.hasReduction = true;
                                return;
                            }
                            // These comparisons use finalDamage.value, which the loop does not
                            // update, so a second set is measured against the original damage, not
                            // against the first set's value.
                            if (setValue < finalDamage.value)
                            {
                                finalDamage.reducedAmount = finalDamage.value - setValue;
                                finalDamage.hasReduction = true;
                            }

                            if (setValue > finalDamage.value)
                            {
                                finalDamage.boostedAmount = setValue - finalDamage.value;
                                finalDamage.hasBonus = true;
                            }

                            damage = setValue;
                        }

                        if (modifyDamage.effectTag == ModifyDamage.EffectTag.ReduceDamageGiven)
                        {
                            finalDamage.hasReduction = true;
                            int val = modifyDamage.GetIntValue(curOutcome.stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID),
                                curOutcome.targetCard, curOutcome.stateInformation);

                            // Reductions go into a negative running delta instead of into damage,
                            // so a later set does not cancel them.
                            damageReduced -= val;
                            finalDamage.reducedAmount += val;
                        }

                        if (modifyDamage.effectTag == ModifyDamage.EffectTag.BoostDamageGiven)
                        {
                            finalDamage.hasBonus = true;
                            int val = modifyDamage.GetIntValue(curOutcome.stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID),
                                curOutcome.targetCard, curOutcome.stateInformation);

                            damageReduced += val;
                            finalDamage.boostedAmount += val;
                        }
                    }
                }
            }

            // Clamped to 0 so reductions cannot make damage negative; e.g. 20 damage with a 30
            // reduction ends at 0.
            finalDamage.value = Math.Max(damage + damageReduced, 0);
        }

        /// <summary>
        /// Owner and opponent follow the target's isPlayer1 flag: a player-1 target makes player1
        /// the TargetedEntityPlayer and player2 the TargetedEntityOpponent.
        /// </summary>
        private static void SetTargetedEntityCategories(ActionOutcome curOutcome, string player1Id, string player2Id)
        {
            CardEntity targetedCard = curOutcome.targetCard;

            string ownerId = targetedCard.isPlayer1 ? player1Id : player2Id;
            string opponentId = targetedCard.isPlayer1 ? player2Id : player1Id;

            curOutcome.stateInformation.SetEntityCategory(EntityCategory.TargetedEntity, targetedCard.entityID);
            curOutcome.stateInformation.SetEntityCategory(EntityCategory.TargetedEntityPlayer, ownerId);
            curOutcome.stateInformation.SetEntityCategory(EntityCategory.TargetedEntityOpponent, opponentId);
        }

        /// <summary>
        /// Gathers energy types to ignore from the attacker's outgoing effects and the target's
        /// incoming effects, removes them from the target's weakness and resistance sets, then
        /// applies weakness as a multiplier and resistance as a subtraction when any remaining type
        /// matches one of the attacker's types. Weakness comes first, so 30 damage with weakness x2
        /// and resistance 20 gives 30 * 2 = 60, then 60 - 20 = 40.
        /// </summary>
        static void ApplyWeaknessAndResistance(ActionOutcome curOutcome)
        {
            HashSet<EnergyType> cardType = curOutcome.selfCard.GetCardType(curOutcome.stateInformation);
            List<AppliedStatusEffect> outgoingEffecting = curOutcome.stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyWeaknessResistance), curOutcome.selfCard, curOutcome.stateInformation);

            List<EnergyType> ignoreWeakness = new List<EnergyType>();
            List<EnergyType> ignoreResistance = new List<EnergyType>();

            // FIRST RETRIEVE THE EFFECTS OF SELF
            foreach (AppliedStatusEffect appliedStatusEffect in outgoingEffecting)
            {
                if (appliedStatusEffect.statusEffect is ModifyWeaknessResistance effect && effect.activeForOutgoingActions)
                {
                    if (effect.effectTag == ModifyWeaknessResistance.EffectTag.IgnoreWeaknessType)
                    {
                        ignoreWeakness.AddRange(effect.energyTypes);
                    }

                    if (effect.effectTag == ModifyWeaknessResistance.EffectTag.IgnoreResistanceType)
                    {
                        ignoreResistance.AddRange(effect.energyTypes);
                    }
                }
            }

            List<AppliedStatusEffect> incomingEffecting = curOutcome.stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyWeaknessResistance), curOutcome.targetCard, curOutcome.stateInformation);
            foreach (AppliedStatusEffect appliedStatusEffect in incomingEffecting)
            {
                if (appliedStatusEffect.statusEffect is ModifyWeaknessResistance effect && effect.activeForIncomingActions)
                {
                    if (effect.effectTag == ModifyWeaknessResistance.EffectTag.IgnoreWeaknessType)
                    {
                        ignoreWeakness.AddRange(effect.energyTypes);
                    }
                }
            }

            // remove duplicate values
            ignoreWeakness = ignoreWeakness.Distinct().ToList();

            HashSet<EnergyType> weakness = curOutcome.targetCard.GetCardWeakness(curOutcome.stateInformation);
            weakness.RemoveWhere(x => ignoreWeakness.Contains(x));

            // applyWeakness false turns weakness off whatever the types are.
            if (curOutcome.finalDamage.applyWeakness && weakness.Any(x => cardType.Contains(x)))
            {
                // A weakness value of 0 or less leaves damage unchanged, yet hitWeakness is still
                // set and weaknessAmount records that value.
                int weaknessValue = curOutcome.targetCard.GetWeaknessValue(curOutcome.stateInformation, null);
                if (weaknessValue > 0)
                {
                    curOutcome.finalDamage.value = curOutcome.finalDamage.value * weaknessValue;
                }

                curOutcome.finalDamage.hitWeakness = true;

                curOutcome.finalDamage.weaknessAmount = weaknessValue;
            }

            foreach (AppliedStatusEffect appliedStatusEffect in incomingEffecting)
            {
                if (appliedStatusEffect.statusEffect is ModifyWeaknessResistance {activeForIncomingActions: true} effect && effect.effectTag == ModifyWeaknessResistance.EffectTag.IgnoreResistanceType)
                {
                    ignoreResistance.AddRange(effect.energyTypes);
                }
            }

            // remove duplicate values
            ignoreResistance = ignoreResistance.Distinct().ToList();

            HashSet<EnergyType> resistance = curOutcome.targetCard.GetCardResistance(curOutcome.stateInformation);
            // Resistance ignores from both the attacker and the target are in place before this
            // removal, so either side can cancel a resistance type.
            resistance.RemoveWhere(x => ignoreResistance.Contains(x));

            if (curOutcome.finalDamage.applyResistance && resistance.Any(x => cardType.Contains(x)))
            {
                int resistanceValue = curOutcome.targetCard.GetResistanceValue(curOutcome.stateInformation, null);

                // Min caps the subtraction at the current damage, so resistance never pushes it
                // below 0; e.g. 10 damage against 20 resistance ends at 0.
                curOutcome.finalDamage.value -= Math.Min(curOutcome.finalDamage.value, resistanceValue);

                curOutcome.finalDamage.hitResistance = true;

                curOutcome.finalDamage.resistanceAmount = resistanceValue;
            }
        }

        /// <summary>
        /// Applies the target's ModifyDamage effects in comparer order, each one directly on
        /// finalDamage.value, so order matters here: a set replaces everything before it while
        /// later boosts and reductions still apply. E.g. 40 damage with reduce 10 then set 50 ends
        /// at 50, but set 50 then reduce 10 ends at 40. Zero damage or applyEffectsOP false skips
        /// the whole step.
        /// </summary>
        static void ModifyDamageTaken(ActionOutcome curOutcome)
        {
            ActionOutcome.Damage finalDamage = curOutcome.finalDamage;

            if (finalDamage.value == 0)
                return;

            // When applyEffectsOP is false, the block checks in ModifyDamageFromBlocks are skipped
            // as well.
            if (!finalDamage.applyEffectsOP)
                return;

            bool isPlayer1 = curOutcome.targetCard.isPlayer1;
            string player1Id = curOutcome.stateInformation.matchOperation.workingBoard.player1.entityID;
            string player2Id = curOutcome.stateInformation.matchOperation.workingBoard.player2.entityID;

            curOutcome.stateInformation.SetEntityCategory(EntityCategory.TargetedEntity, curOutcome.targetCard.entityID);
            curOutcome.stateInformation.SetEntityCategory(EntityCategory.TargetedEntityPlayer, isPlayer1 ? player1Id : player2Id);
            curOutcome.stateInformation.SetEntityCategory(EntityCategory.TargetedEntityOpponent, isPlayer1 ? player2Id : player1Id);

            List<AppliedStatusEffect> affectingStatusEffects = curOutcome.stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyDamage), curOutcome.targetCard, curOutcome.stateInformation);
            affectingStatusEffects.Sort(new ModifyDamageComparer());

            foreach (AppliedStatusEffect appliedStatusEffect in affectingStatusEffects)
            {
                if (appliedStatusEffect.statusEffect is ModifyDamage modifyDamage && modifyDamage.IsTargetAffected(curOutcome.targetCard, curOutcome.stateInformation))
                {
                    if (modifyDamage.effectTag == ModifyDamage.EffectTag.BoostDamageTaken)
                    {
                        int val = modifyDamage.GetIntValue(curOutcome.stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID),
                            curOutcome.targetCard, curOutcome.stateInformation);

                        finalDamage.hasBonus = true;
                        finalDamage.boostedAmount += val;
                        finalDamage.value += val;
                    }

                    if (modifyDamage.effectTag == ModifyDamage.EffectTag.ReduceDamageTaken)
                    {
                        int val = modifyDamage.GetIntValue(curOutcome.stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID),
                            curOutcome.targetCard, curOutcome.stateInformation);

                        finalDamage.hasReduction = true;
                        finalDamage.reducedAmount += val;
                        finalDamage.value -= val;
                    }

                    if (modifyDamage.effectTag == ModifyDamage.EffectTag.SetDamageTaken)
                    {
                        int setValue = modifyDamage.GetIntValue(curOutcome.stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedByEntityID),
                            curOutcome.targetCard, curOutcome.stateInformation);
                        if (setValue == 0)
                        {
                            finalDamage.hasReduction = true;
                            finalDamage.hasBlock = true;
                            finalDamage.value = 0;
                            return;
                        }
                        // Unlike damage-given sets, these flags compare against the running value,
                        // so each set is measured against damage as it stands at that point.
                        if (setValue < finalDamage.value)
                        {
                            finalDamage.hasReduction = true;
                        }

                        if (setValue > finalDamage.value)
                        {
                            finalDamage.hasBonus = true;
                        }

                        finalDamage.value = setValue;
                    }
                }
            }

            // The clamp runs only after the loop, so damage may go negative mid-loop and a later
            // boost starts from there; e.g. 20, reduce 30, then boost 20 ends at 10, not 20.
            finalDamage.value = Math.Max(finalDamage.value, 0);
        }

        /// <summary>
        /// Asks whether a damage sub-action on the target is blocked with the board's coin state
        /// forced to heads, then to tails, then resets it to NONE. Exactly one blocking side yields
        /// one copied branch, made before damage is zeroed; both or neither yield none. Any block
        /// then zeroes the current outcome's damage and sets hasBlock and hasReduction.
        /// </summary>
        List<ActionOutcome> ModifyDamageFromBlocks(ActionOutcome curOutcome)
            // if 1 outcome, no modifications required, if 2 outcomes, copy outcome duplicates
        {
            ActionOutcome.Damage finalDamage = curOutcome.finalDamage;

            curOutcome.matchOperation.workingBoard.SetCoinState(CoinFlipOutcome.Heads);

            bool isHeadsSubActionBlocked = false;
            // One list is shared by both block checks.
            List<AppliedStatusEffect> queryAppliedStatusEffects = new List<AppliedStatusEffect>();

            if (curOutcome.finalDamage.applyEffectsOP)
            {
                isHeadsSubActionBlocked = MatchUtils.IsSubActionBlocked(curOutcome.targetCard,
                    new SubAction.SubActionDataObject()
                    {
                        SubActionType = SubAction.SubActionType.Damage,
                    }, curOutcome.matchAction, true, curOutcome.stateInformation, queryAppliedStatusEffects);
            }

            curOutcome.matchOperation.workingBoard.SetCoinState(CoinFlipOutcome.Tails);

            bool isTailSubActionBlocked = curOutcome.finalDamage.applyEffectsOP
                                          && MatchUtils.IsSubActionBlocked(curOutcome.targetCard,
                                              new SubAction.SubActionDataObject()
                                              {
                                                  SubActionType = SubAction.SubActionType.Damage,
                                              }, curOutcome.matchAction, true,
                                              curOutcome.stateInformation, queryAppliedStatusEffects);

            // Reset after both queries so neither forced coin state stays on the board.
            curOutcome.matchOperation.workingBoard.SetCoinState(CoinFlipOutcome.NONE);

            bool hasBlock = isHeadsSubActionBlocked || isTailSubActionBlocked;

            // Also true when neither side blocks, so it only matters together with hasBlock, which
            // makes the pair mean exactly one side blocked.
            bool hasBlockIsDifferent = !(isHeadsSubActionBlocked && isTailSubActionBlocked);

            List<ActionOutcome> newOutcomes = new List<ActionOutcome>();

            if (hasBlock && hasBlockIsDifferent)
            {
                ActionOutcome newOutcome = ActionOutcome.CopyOutcome(curOutcome);

                newOutcomes.Add(newOutcome);
            }

            if (hasBlock)
            {
                finalDamage.hasReduction = true;
                finalDamage.hasBlock = true;
                finalDamage.value = 0;
            }

            return newOutcomes;
        }

        /// <summary>
        /// Writes the final value as damage pending on the target and as damage pending from the
        /// attacker, both passing the attacker's isPlayer1 flag and the UntilBeforeEndOfMyTurn
        /// duration.
        /// </summary>
        private static void SetMetaDataForPendingDamage(ActionOutcome curOutcome)
        {
            int pendingDamage = 0;
            ActionOutcome.Damage finalDamage = curOutcome.finalDamage;

            curOutcome.targetCard.SetMetaData(MetaDataKey.CardPendingDamageRecv, finalDamage.value,
                curOutcome.selfCard.isPlayer1, curOutcome.stateInformation,
                PlayerDuration.UntilBeforeEndOfMyTurn);

            // pendingDamage starts at 0, so the applied value equals finalDamage.value.
            pendingDamage += finalDamage.value;

            curOutcome.selfCard.SetMetaData(MetaDataKey.CardPendingDamageApplied, pendingDamage,
                curOutcome.selfCard.isPlayer1, curOutcome.stateInformation,
                PlayerDuration.UntilBeforeEndOfMyTurn);
        }

        private static void SetMetaDataForDamagePriorToDamageTakenModifications(ActionOutcome curOutcome)
        {
            ActionOutcome.Damage finalDamage = curOutcome.finalDamage;

            curOutcome.targetCard.SetMetaData(MetaDataKey.CardPendingDamageRecv, finalDamage.value,
                curOutcome.selfCard.isPlayer1, curOutcome.stateInformation,
                PlayerDuration.UntilBeforeEndOfMyTurn);
        }
    }
}
