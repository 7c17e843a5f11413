/*
 * Deals damage to a targeted group, either at once or through damage counters that a player
 * distributes. RunSubAction resolves the targets and then stops while the operation waits for
 * input. With no selection settings it hands the work to ApplyDirectDamageRunner. With settings it
 * creates a DamageSelection, tries to resolve it automatically, and on a later run reads it back
 * by its selection ID. HandleDragDamageSelection turns the final selection into one
 * ApplyDamageModification, and it changes the cards' counters only when the results are final.
 * Each card's position decides whether weakness, resistance and opposing effects apply.
 * DetermineAndApplyDamageTerms attaches damage terms to a modification as influencing factors.
 */
using Newtonsoft.Json;
using System;
using MatchLogic;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    [System.Serializable]
    public class ApplyDamage : SubAction
    {
        /// <summary>
        /// Used only on the direct-damage path; the selection path takes its amounts from the
        /// player's counter choices.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal damageValue = new NumberVariableTotal();
        /// <summary>
        /// Passed unchanged to the direct-damage runner.
        /// </summary>
        [JsonProperty]
        public int maxDamage;
        /// <summary>
        /// Resolved again on every run, so targets follow the board's current state.
        /// </summary>
        [JsonProperty]
        public EntityGrouping target = new EntityGrouping();

        /// <summary>
        /// The initializer and the DefaultValue attribute agree, so weakness on an active spot
        /// stays on unless it is set to false.
        /// </summary>
        [JsonProperty, DefaultValue(true)]
        public bool applyWeaknessActive = true;

        /// <summary>
        /// Unlike the active-spot flag, weakness on the bench is off by default.
        /// </summary>
        [JsonProperty]
        public bool applyWeaknessBench;

        [JsonProperty, DefaultValue(true)]
        public bool applyResistanceActive = true;

        [JsonProperty]
        public bool applyResistanceBench;

        /// <summary>
        /// Null selects direct damage. A non-null value selects player-distributed damage and
        /// supplies the ID used to find that selection again.
        /// </summary>
        [JsonProperty]
        public DamageSelectionSettings damageSelectionSettings;
        [JsonProperty, DefaultValue(true)]
        public bool applyEffectsOpActive = true;

        [JsonProperty, DefaultValue(true)]
        public bool applyEffectsOpBench = true;

        /// <summary>
        /// Targets are resolved before the waiting check, so they are resolved even on runs that
        /// return false.
        /// </summary>
        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            List<MatchEntity> targetedEntities = target.GetEntities(selfEntity,stateInformation);
            // While player input is pending, nothing is applied and the sub-action reports
            // failure.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }
            if(damageSelectionSettings == null)
            {
                return this.ApplyDirectDamage(parentAction, selfEntity, stateInformation, targetedEntities);
            }
            else
            {
                return DragDamage(selfEntity, stateInformation, targetedEntities);
            }

        }

        /// <summary>
        /// Works in two phases. On the first run it creates the selection, and if auto-selection
        /// settles it, applies the result and marks the selection complete; if not, it returns
        /// false and waits. A later run finds the stored selection by ID and applies it.
        /// </summary>
        private bool DragDamage(MatchEntity selfEntity, StateInformation stateInformation, List<MatchEntity> targetedEntities)
        {
            // With no targets there is nothing to choose from, so no selection is created.
            if (!TrySetTargetEntityCategory(stateInformation, targetedEntities))
            {
                return false;
            }

            var ps = stateInformation.matchOperation.GetPlayerSelectionByID(damageSelectionSettings.selectionID);
            // A missing selection, or one of another type, is treated as not yet created.
            var existingSelection = ps?.variableSelection as DamageSelection;
            if (existingSelection != null)
            {
                var result = HandleDragDamageSelection(existingSelection, this, stateInformation.currentAction.parentAction, selfEntity, stateInformation);

                if(result.Count ==0)
                {
                    return false;
                }

                stateInformation.matchOperation.AddModification(result);
                 return true;
            }
            else
            {
                // The new selection starts with an empty list and has the resolved targets as its
                // candidates.
                DamageSelection damageSelection = new DamageSelection(selfEntity, stateInformation, this.damageSelectionSettings, new List<MatchEntity>(), targetedEntities);
                // The check happens before AddSelection, so a blocked player never gets a pending
                // selection.
                if (stateInformation.PlayerInputIsBlocked(damageSelection.forPlayer1))
                {
                    return false;
                }
                stateInformation.matchOperation.AddSelection(damageSelection);
                if (damageSelection.PerformAutoSelection(stateInformation))
                {
                    // After auto-selection the selection is read back by ID so that its final
                    // choices are used.
                    var existingPlayerSelection = stateInformation.matchOperation.GetPlayerSelectionByID(damageSelectionSettings.selectionID);
                    var existingDamageSelection = existingPlayerSelection.variableSelection as DamageSelection;
                    if (existingDamageSelection != null)
                    {
                        var result = HandleDragDamageSelection(existingDamageSelection, this, stateInformation.currentAction.parentAction, selfEntity, stateInformation);

                        if(result.Count == 0)
                        {
                            return false;
                        }

                        stateInformation.matchOperation.AddModification(result);

                        // Marked complete only after its modifications are added.
                        existingPlayerSelection.MarkComplete();
                        return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Publishes the targets' IDs as a category, then sets the targeted player and opponent
        /// from the first target's side only. For example, a first target on player 2's side makes
        /// player 2 the targeted player and player 1 the opponent. An empty list returns false and
        /// sets no category.
        /// </summary>
        public static bool TrySetTargetEntityCategory(StateInformation stateInformation, IReadOnlyList<MatchEntity> targetedEntities)
        {
            if (targetedEntities.Count > 0)
            {
                List<string> targetedEntityIds = new List<string>();
                foreach (MatchEntity targetedEntity in targetedEntities)
                {
                    targetedEntityIds.Add(targetedEntity.entityID);
                }
                stateInformation.SetEntityCategory(EntityCategory.TargetedEntity, targetedEntityIds);

                MatchBoard workingBoard = stateInformation.matchOperation.workingBoard;
                stateInformation.SetEntityCategory(EntityCategory.TargetedEntityPlayer, targetedEntities[0].isPlayer1 ? workingBoard.player1.entityID : workingBoard.player2.entityID);
                stateInformation.SetEntityCategory(EntityCategory.TargetedEntityOpponent, targetedEntities[0].isPlayer1 ? workingBoard.player2.entityID : workingBoard.player1.entityID);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The runner's modifications are added whether or not the run succeeded, and its success
        /// flag becomes the result.
        /// </summary>
        private bool ApplyDirectDamage(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation, List<MatchEntity> targetedEntities)
        {
            ApplyDirectDamageRunner damageRunner = new ApplyDirectDamageRunner(
                    targetedEntities,
                    damageValue,
                    maxDamage,
                    stateInformation,
                    selfEntity,
                    parentAction,
                    this.applyResistanceActive,
                    this.applyResistanceBench,
                    this.applyWeaknessActive,
                    this.applyWeaknessBench,
                    applyEffectsOpActive,
                    applyEffectsOpBench
                    );
            SubActionRunResult result = damageRunner.Run();
            stateInformation.matchOperation.AddModification(result.ActionModifications);
            return result.Successful;
        }


        /// <summary>
        /// Always returns a list holding one ApplyDamageModification that covers every card in the
        /// final selection. Results are final unless the trigger event is Attacking;
        /// isFinalOverride forces them final.
        /// </summary>
        public static List<ActionModification> HandleDragDamageSelection(DamageSelection damageSelection, ApplyDamage applyDamage, MatchAction parentAction, MatchEntity parentEntity, StateInformation stateInformation, bool isFinalOverride = false)
        {
            bool setResultsFinal = stateInformation.triggerEvent.matchEventType != MatchEventType.Attacking || isFinalOverride;
            string processID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();

            List<ActionModification> modificationList = new List<ActionModification>();
            ApplyDamageModification newModification = new ApplyDamageModification(setResultsFinal, parentAction, parentEntity, processID, subProcessID);
            modificationList.Add(newModification);
            foreach (DamageSelectionFinal finalSelection in damageSelection.finalDamageSelections)
            {
                CardEntity damagedCard = stateInformation.matchOperation.workingBoard.GetEntityByID(finalSelection.entityID) as CardEntity;
                // Cards already out of play are left out of the modification.
                if (!damagedCard.IsOutOfPlay())
                {
                    // The change is measured in counters. For example, 2 current and 5 new give a
                    // delta of 3, which is converted to damage when the card is recorded.
                    int deltaDamage = finalSelection.newDamageCounters - finalSelection.currentDamageCounters;

                    // These three flags depend on the card's position: a card on neither an active
                    // spot nor the bench gets false for all three.
                    bool isResistanceApplied = (damagedCard.currentPos == BoardPos.Player1Active && applyDamage.applyResistanceActive)
                        || (damagedCard.currentPos == BoardPos.Player2Active && applyDamage.applyResistanceActive)
                        || (damagedCard.currentPos == BoardPos.Player1Bench && applyDamage.applyResistanceBench)
                        || (damagedCard.currentPos == BoardPos.Player2Bench && applyDamage.applyResistanceBench);

                    bool isWeaknessApplied = (damagedCard.currentPos == BoardPos.Player1Active && applyDamage.applyWeaknessActive)
                        || (damagedCard.currentPos == BoardPos.Player2Active && applyDamage.applyWeaknessActive)
                        || (damagedCard.currentPos == BoardPos.Player1Bench && applyDamage.applyWeaknessBench)
                        || (damagedCard.currentPos == BoardPos.Player2Bench && applyDamage.applyWeaknessBench);

                    bool isEffectOpApplied = (damagedCard.currentPos == BoardPos.Player1Active && applyDamage.applyEffectsOpActive)
                        || (damagedCard.currentPos == BoardPos.Player2Active && applyDamage.applyEffectsOpActive)
                        || (damagedCard.currentPos == BoardPos.Player1Bench && applyDamage.applyEffectsOpBench)
                        || (damagedCard.currentPos == BoardPos.Player2Bench && applyDamage.applyEffectsOpBench);

                    bool displayAttackedMessage = false;

                    // Only final results change the card's counters and may show the attacked
                    // message. Non-final results record the delta and leave the card as it is.
                    if (setResultsFinal)
                    {
                        displayAttackedMessage = deltaDamage > 0 && damagedCard.GetRemainingHP(stateInformation) <= 0;
                        damagedCard.ModifyDamageCounters(deltaDamage);
                    }
                    // Total damage is read after any counter change above, so when results are
                    // final it includes this delta.
                    newModification.AddDamagedCard(damagedCard, stateInformation, 0, MatchUtils.ConvertDCToDamage(deltaDamage), damagedCard.GetTotalDamage(), isWeaknessApplied, isResistanceApplied, isEffectOpApplied, false, 0, false, 0, displayAttackedMessage);
                }
            }
            return modificationList;


        }

        /// <summary>
        /// Adds the target filter's parameters under the name "target"; a null target gives an
        /// empty list.
        /// </summary>
        internal override List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> paramList = new List<Tuple<string, string>>();
            if (target != null)
            {
                paramList.AddRange(target.GetFilterLocParams("target"));
            }
            return paramList;
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.Damage;
        }

        /// <summary>
        /// Does nothing when there is no value. Otherwise it gathers one set of terms from each
        /// true conditional value in the current sub-action and another set that the value itself
        /// builds, then wraps each term as an influencing factor tied to selfEntity's card address.
        /// </summary>
        public static void DetermineAndApplyDamageTerms(ApplyDamageModification appliedDamage, StateInformation stateInformation, MatchEntity selfEntity, NumberVariableValue numberVariableValue)
        {
            if (numberVariableValue == null)
            {
                return;
            }
            List<DamageTerm> damageTerms = new List<DamageTerm>();
            foreach (ConditionalVariableValue conditionalValue in stateInformation.matchOperation.ConditionalVariableDataDefinedInCurrentSubAction)
            {
                if (conditionalValue.isTrue)
                {
                    damageTerms.AddRange(conditionalValue.ConstructDamageTerm(numberVariableValue.value));
                }
            }
            DamageTerm baseTerm = new DamageTerm();
            // The list is seeded with a base term so that the value's term construction can fill
            // in that term or add more.
            List<DamageTerm> resolvedTerms = new List<DamageTerm>() { baseTerm };
            numberVariableValue.ConstructDamageTerm(resolvedTerms, baseTerm, numberVariableValue.value);

            damageTerms.AddRange(resolvedTerms);

            foreach (DamageTerm damageTerm in damageTerms)
            {
                appliedDamage.ActionResolutionInfluencingFactorCollection.AddActionResolutionInfluencingFactor(InternalDamageInfluencingFactor.GetInstance(damageTerm, new CardAddress(selfEntity, stateInformation)));
            }
        }
    }
}
