/*
 * Resolves an attack's pending damage into one final ApplyDamageModification. Unresolved
 * ApplyDamageModification deltas are merged into one Damage record per card, and those records
 * then go through a fixed pipeline in GetAttackModifiers: the attacker's damage-given effects,
 * then weakness, then resistance, then the defender's damage-taken effects, then blocks, with
 * metadata written between stages. If any stage leaves the match operation waiting for input, the
 * consumed modifications are marked unresolved again and null is returned, so the same resolution
 * can run again later. Otherwise each card's damage counters and tracking metadata are written,
 * and the cards go into the result with active cards before benched ones.
 */
namespace MatchLogic
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Sub-action reported as SubActionType.ResolveDamage; it holds no per-run state, so each call
    /// works only from its arguments and the match operation.
    /// </summary>
    [Serializable]
    public class ResolveAttack : SubAction
    {
        /// <summary>
        /// Per-target damage record that every pipeline stage mutates in place through the shared
        /// dictionary, so later stages and the final result see each earlier stage's changes.
        /// </summary>
        [Serializable]
        public class Damage
        {
            /// <summary>
            /// The amount of damage that will be dealt to the targeted entity after factoring in all weaknesses, resistances, and damage increases/decreases
            /// </summary>
            [JsonProperty]
            public int value;
            /// <summary>
            /// The amount of base damage that attacks to the entity
            /// </summary>
            [JsonProperty]
            public int baseDamage;

            /// <summary>
            /// Copied from the first delta met for this card; when false,
            /// ApplyWeaknessAndResistance skips the multiplication, though ignore-weakness and
            /// type-modifier factors are still recorded.
            /// </summary>
            [JsonProperty]
            public bool applyWeakness;
            /// <summary>
            /// Difference between the value after and before the weakness multiplier; stays 0 when
            /// the multiplier is not positive. Example: 40 with multiplier 2 gives 80, so 40 is
            /// stored.
            /// </summary>
            [JsonProperty]
            public int amountDamageIncreasedDueToWeakness;
            /// <summary>
            /// Copied from the first delta met for this card; when false, the resistance
            /// subtraction is skipped.
            /// </summary>
            [JsonProperty]
            public bool applyResistance;
            /// <summary>
            /// Set to Math.Min(value, resistance). Example: value 20 against resistance 30 stores
            /// 20 and leaves value at 0.
            /// </summary>
            [JsonProperty]
            public int amountDamageDecreasedDueToResistance;
            /// <summary>
            /// When false, both ModifyDamageTaken and ModifyDamageFromBlocks skip this card, so the
            /// defender's effects and blocks do not touch it.
            /// </summary>
            [JsonProperty]
            public bool applyEffectsOP;
            /// <summary>
            /// Set whenever a remaining weakness type matches the attacker's type, even if the
            /// multiplier turned out not positive and the value was unchanged.
            /// </summary>
            [JsonProperty]
            public bool hitWeakness;
            /// <summary>
            /// Set whenever a remaining resistance type matches, even if the amount removed is 0.
            /// </summary>
            [JsonProperty]
            public bool hitResistance;
            /// <summary>
            /// Set in ResolveActiveAttack before the damage counters are changed, so it reflects
            /// GetRemainingHP at that point and only when the value is positive.
            /// </summary>
            [JsonProperty]
            public bool overkill;

            /// <summary>
            /// Written only by the block stage, which chooses the Tera block visual or the basic
            /// one.
            /// </summary>
            [JsonProperty]
            public ActionVFX specialVisualEffect;
        }

        /// <summary>
        /// Records knockout metadata for one card from the final Damage value.
        /// SetupCardEntity_Damage_StateInformation must be called before
        /// _SetKnockoutAtFullHealthByDamageMetaData, because the fields are read there without
        /// checks.
        /// </summary>
        public class SetKnockoutAtFullHealthByDamageMetaData
        {
            private CardEntity cardEntity;
            private Damage damage;
            private StateInformation stateInformation;

            /// <summary>
            /// Stores the card, its final Damage and the state so the next call can read them; the
            /// instance is created fresh for each card.
            /// </summary>
            public void SetupCardEntity_Damage_StateInformation(CardEntity _cardEntity, Damage _damage, StateInformation _stateInformation)
            {
                cardEntity = _cardEntity;
                damage = _damage;
                stateInformation = _stateInformation;
            }

            /// <summary>
            /// Runs before damage counters are applied, so GetTotalDamage and GetRemainingHP still
            /// describe the card as it was before this attack.
            /// </summary>
            public void _SetKnockoutAtFullHealthByDamageMetaData()
            {
                // A card counts as at full health only when it carries no damage at all.
                var isCardAtFullHealth = cardEntity.GetTotalDamage() == 0;
                // Knockout means the final value reaches or exceeds the remaining HP. Example: 60
                // damage against 60 remaining HP counts as a knockout.
                var isKnockoutByAttacker = damage.value >= cardEntity.GetRemainingHP(stateInformation);
                // Reads the current player number from board metadata with -1 as the default; any
                // value other than 1, including that default, selects player2 as current below.
                var playerNum = stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer, -1, true);
                var currentPlayer = playerNum == 1 ? stateInformation.matchOperation.workingBoard.player1 : stateInformation.matchOperation.workingBoard.player2;
                var nextPlayer = playerNum == 1 ? stateInformation.matchOperation.workingBoard.player2 : stateInformation.matchOperation.workingBoard.player1;

                if (isKnockoutByAttacker)
                {
                    // True when the card belongs to the side other than the current player's.
                    var isOpponent = currentPlayer.isPlayer1 != cardEntity.isPlayer1;
                    // The metadata value is the enum name as a string, seen from the current
                    // player: SelfOpponent for an opponent's card, SelfPlayer for their own.
                    var playerCardKnockedOutByDamage = isOpponent ? EntityCategoryPlayerSubset.SelfOpponent.ToString() : EntityCategoryPlayerSubset.SelfPlayer.ToString();
                    cardEntity.SetMetaData(MetaDataKey.PlayerCardKnockedOutByDamage, playerCardKnockedOutByDamage, currentPlayer.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyNextTurn);

                    // Picks the player on the knocked-out card's side: the next player when the
                    // card is the opponent's, otherwise the current player.
                    var remainingPlayer = isOpponent ? nextPlayer : currentPlayer;
                    if (isCardAtFullHealth)
                    {
                        // The card stores the damage value that knocked it out, while its side's
                        // player gets the SelfPlayer or SelfOpponent string.
                        cardEntity.SetMetaData(MetaDataKey.CardKnockedOutWithFullHealth, damage.value, currentPlayer.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyNextTurn);
                        remainingPlayer.SetMetaData(MetaDataKey.CardKnockedOutWithFullHealth, playerCardKnockedOutByDamage, currentPlayer.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyNextTurn);
                    }
                    else
                    {
                        // A knockout from damaged health clears the full-health marker but keeps
                        // PlayerCardKnockedOutByDamage set above.
                        cardEntity.ClearMetaData(MetaDataKey.CardKnockedOutWithFullHealth);
                    }
                } else
                {
                    // No knockout clears both markers, so earlier values do not linger on a
                    // surviving card.
                    cardEntity.ClearMetaData(MetaDataKey.CardKnockedOutWithFullHealth);
                    cardEntity.ClearMetaData(MetaDataKey.PlayerCardKnockedOutByDamage);
                }
            }
        }

        /// <summary>
        /// Returns false while the operation waits for input, which signals that the sub-action has
        /// not finished; returns true once the damage has been resolved.
        /// </summary>
        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            ResolveActiveAttack(parentAction as CardAction, selfEntity as CardEntity, stateInformation);
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Feeds all ApplyDamageModification entries currently on the match operation into the
        /// resolver and registers a non-null result as a new modification; null means resolution
        /// was suspended for input.
        /// </summary>
        public ApplyDamageModification ResolveActiveAttack(CardAction attackAction, CardEntity parentEntity, StateInformation stateInformation)
        {
            // OfType filters the operation's modifications lazily, so the resolver sees them as
            // they stand when it iterates.
            var result = ResolveActiveAttack(attackAction, parentEntity, stateInformation, stateInformation.matchOperation.actionModifications.OfType<ApplyDamageModification>());
            if (result != null)
            {
                stateInformation.matchOperation.AddModification(result);
            }
            return result;
        }

        /// <summary>
        /// Resolve the damage that will occur for the given attackAction
        /// </summary>
        public ApplyDamageModification ResolveActiveAttack(CardAction attackAction, CardEntity parentEntity, StateInformation stateInformation, IEnumerable<ApplyDamageModification> applyDamageModificationsToResolve)
        {
            // Keyed by CardEntity; each damaged card gets exactly one Damage record, however many
            // deltas name it.
            var finalDamagedEntities = new Dictionary<CardEntity, Damage>();

            // Collects factors carried over from consumed modifications; they are appended after
            // the pipeline's own factors at the end.
            var influencingFactors = new List<ActionResolutionInfluencingFactorBase>();
            // Remembers what this run marked resolved, so it can be rolled back if input is
            // needed.
            var resolvedThisRun = new List<ApplyDamageModification>();
            foreach (var activeMod in applyDamageModificationsToResolve)
            {
                // This means it was resolved
                if (!activeMod.isFinal && !activeMod.wasResolved)
                {
                    // Only InternalDamageInfluencingFactor entries are carried over from each
                    // consumed modification; other factor kinds are dropped here.
                    foreach (var factor in activeMod.ActionResolutionInfluencingFactorCollection.ActionResolutionInfluencingFactors)
                    {
                        if (factor is InternalDamageInfluencingFactor)
                        {
                            influencingFactors.Add(factor);
                        }
                    }

                    // Marking the modification before the pipeline runs keeps it from being merged
                    // twice; the rollback below undoes this if resolution is suspended.
                    activeMod.wasResolved = true;
                    resolvedThisRun.Add(activeMod);
                    // Deltas are read from last to first, so for a card hit several times,
                    // baseDamage and the apply flags come from the last delta of the first
                    // modification naming it. Later deltas only add to value. Example: deltas of
                    // 20 then 10 give a value of 30, with flags taken from the 10 delta.
                    for (int i = activeMod.appliedDamageDeltas.Count - 1; i >= 0; i--)
                    {
                        var appliedDelta = activeMod.appliedDamageDeltas[i];
                        var damagedEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(appliedDelta.cardAddress.entityID) as CardEntity;
                        if (finalDamagedEntities.ContainsKey(damagedEntity))
                        {
                            finalDamagedEntities[damagedEntity].value += appliedDelta.damageAmount;
                        }
                        else
                        {
                            // value starts at the delta's damageAmount; the pipeline stages then
                            // rewrite it in place.
                            var damage = new Damage() { baseDamage = appliedDelta.baseDamageAmount, applyWeakness = appliedDelta.applyWeakness, applyResistance = appliedDelta.applyResistance, applyEffectsOP = appliedDelta.applyEffects, value = appliedDelta.damageAmount};
                            finalDamagedEntities.Add(damagedEntity, damage);
                        }
                    }
                }
            }

            // Runs every damage stage over finalDamagedEntities, changing the Damage values in
            // place, and returns the influencing factors each stage produced.
            var modList = GetAttackModifiers(attackAction,
                parentEntity, stateInformation, finalDamagedEntities);

            // A stage may have paused for a choice. Returning null keeps the caller from
            // registering a partial result, and RunSubAction then reports not finished.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                foreach (var modification in resolvedThisRun)
                {
                    // Only modifications that are not final are reset, so the next run merges the
                    // same deltas again from scratch.
                    if (!modification.isFinal && modification.wasResolved)
                    {
                        modification.wasResolved = false;
                    }
                }
                return null;
            }

            string actionProcessId = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subActionProcessId = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            // Process IDs come from the action currently running on the operation, so the new
            // modification is tied to this action and sub-action.
            var result = new ApplyDamageModification(true, attackAction, parentEntity, actionProcessId, subActionProcessId);
            var totalDamage = 0;
            var activeCards = new List<CardEntity>();
            var benchedCards = new List<CardEntity>();

            // Second pass over the finished values: metadata is written, counters are applied and
            // totals are summed, then cards are sorted into active and benched lists.
            foreach (var entity in finalDamagedEntities.Keys)
            {
                var damage = finalDamagedEntities[entity];
                // Must come before ModifyDamageCounters; afterwards, full health and remaining HP
                // would already include this attack.
                CheckToSetKnockoutAtFullHealthByDamageMetaData(entity, damage, stateInformation);

                // A zero-value hit is never overkill.
                damage.overkill = damage.value > 0 && entity.GetRemainingHP(stateInformation) <= 0;

                // Damage values become damage counters only here, after every modifier and block
                // has been applied.
                entity.ModifyDamageCounters(MatchUtils.ConvertDamageToDC(damage.value));

                // for tracking purpose
                entity.SetMetaData(MetaDataKey.CardPreviousDamageRecvThisTurn, damage.value, parentEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
                entity.SetMetaData(MetaDataKey.CardPreviousDamageRecv, damage.value, parentEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyNextTurn);
                // Stores the card's location name as it stood when hit, for use later by effects
                // that check where the card was attacked.
                entity.SetMetaData(MetaDataKey.CardPositionWhenAttacked, EntityLocation.GetLocationFromBoardPos(entity.currentGamePos).ToString(), parentEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyNextTurn);

                totalDamage += damage.value;

                // Only the two active board positions count as active; every other position lands
                // in the bench list.
                if (entity.currentPos == BoardPos.Player1Active || entity.currentPos == BoardPos.Player2Active)
                {
                    activeCards.Add(entity);
                }
                else
                {
                    benchedCards.Add(entity);
                }
            }

            // add active entity first
            foreach (var entity in activeCards)
            {
                var damage = finalDamagedEntities[entity];
                result.AddDamagedCard(entity, stateInformation, damage);
            }

            // then add bench entity
            foreach (var entity in benchedCards)
            {
                var damage = finalDamagedEntities[entity];
                result.AddDamagedCard(entity, stateInformation, damage);
            }

            // The attacking side's player and the attacking card both record the combined damage
            // dealt to all targets, including zero when everything was blocked.
            if (parentEntity.isPlayer1)
            {
                stateInformation.matchOperation.workingBoard.player1.SetMetaData(MetaDataKey.CardPreviousDamageApplied, totalDamage, parentEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfOpponentNextTurn);
            }
            else
            {
                stateInformation.matchOperation.workingBoard.player2.SetMetaData(MetaDataKey.CardPreviousDamageApplied, totalDamage, parentEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfOpponentNextTurn);
            }
            parentEntity.SetMetaData(MetaDataKey.CardPreviousDamageApplied, totalDamage, parentEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfOpponentNextTurn);

            // Pipeline factors come first and the carried-over internal factors follow, and that
            // order is what the result receives.
            modList.AddRange(influencingFactors);
            result.ActionResolutionInfluencingFactorCollection.AddInfluencingStatusEffects(modList);
            return result;
        }

        /// <summary>
        /// Stage order decides the numbers. Example: 30 base, +10 given gives 40; weakness x2 gives
        /// 80; resistance 30 gives 50; -20 taken gives 30; a block then gives 0.
        /// </summary>
        internal List<ActionResolutionInfluencingFactorBase> GetAttackModifiers(CardAction attackAction, 
            CardEntity parentEntity, StateInformation stateInformation, Dictionary<CardEntity, Damage> finalDamagedEntities)
        {
            var damageModList = new List<ActionResolutionInfluencingFactorBase>();
            damageModList.AddRange(ModifyDamageGiven(finalDamagedEntities, attackAction, parentEntity, stateInformation));
            damageModList.AddRange(ApplyWeaknessAndResistance(finalDamagedEntities, parentEntity, stateInformation));
            // Captures each card's value after weakness and resistance but before the defender's
            // damage-taken effects.
            SetMetaDataForDamagePriorToDamageTakenModifications(finalDamagedEntities, parentEntity, stateInformation);
            damageModList.AddRange(ModifyDamageTaken(finalDamagedEntities, attackAction, stateInformation));
            // Written before blocks, so a card whose hit is blocked still carries its pre-block
            // pending value in metadata.
            SetMetaDataForPendingDamage(finalDamagedEntities, parentEntity, stateInformation);
            // Blocks run last, so a block zeroes damage no matter what boosts were applied before
            // it.
            damageModList.AddRange(ModifyDamageFromBlocks(finalDamagedEntities, attackAction, parentEntity, stateInformation));

            return damageModList;
        }

        /// <summary>
        /// Wraps the metadata helper in a fresh instance per card, keeping the required
        /// setup-then-run order in one place.
        /// </summary>
        private void CheckToSetKnockoutAtFullHealthByDamageMetaData(CardEntity cardEntity, Damage damage, StateInformation stateInformation)
        {
            var setKnockoutAtFullHealthByDamageMetaData = new SetKnockoutAtFullHealthByDamageMetaData();
            setKnockoutAtFullHealthByDamageMetaData.SetupCardEntity_Damage_StateInformation(cardEntity, damage, stateInformation);
            setKnockoutAtFullHealthByDamageMetaData._SetKnockoutAtFullHealthByDamageMetaData();
        }

        /// <summary>
        /// Applies the attacker's ModifyDamage effects to each target. A set effect replaces the
        /// starting amount, while boosts and reductions add up separately; the sum is floored at
        /// zero.
        /// </summary>
        private List<ActionResolutionInfluencingFactorBase> ModifyDamageGiven(Dictionary<CardEntity, Damage> finalDamagedEntities, CardAction attackAction, CardEntity parentEntity, StateInformation stateInformation)
        {
            var influencingFactors = new List<ActionResolutionInfluencingFactorBase>();
            foreach (CardEntity cardEntity in finalDamagedEntities.Keys)
            {
                Damage damage = finalDamagedEntities[cardEntity];
                // Zero-damage entries are left untouched, so effects cannot raise a fully blocked
                // or empty hit above zero.
                if (damage.value == 0)
                {
                    continue;
                }

                var damageAmount = damage.value;
                var damageModifier = 0;

                // Marks this card as the targeted entity before the effects are evaluated, so
                // value calculations and target checks see the card now being hit.
                stateInformation.UpdateParentEntityCategory(EntityCategory.TargetedEntity, false, cardEntity.isPlayer1, cardEntity.entityID);
                var activeMods = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyDamage), parentEntity, stateInformation);
                // Effects are applied in ModifyDamageComparer order; when several SetDamageGiven
                // effects exist, the last one in that order wins.
                activeMods.Sort(new ModifyDamageComparer());

                foreach (var currentEffect in activeMods)
                {
                    var currentMod = currentEffect.statusEffect as ModifyDamage;
                    if (currentMod is null)
                    {
                        continue;
                    }

                    // An effect with a non-empty strVal applies only to the attack whose
                    // actionName matches it exactly.
                    if (!string.IsNullOrEmpty(currentEffect.strVal) && !currentEffect.strVal.Equals(attackAction.actionName))
                    {
                        continue;
                    }

                    // The target check here is made against the attacker, because these are
                    // outgoing effects on the attacking card.
                    if (!currentMod.IsTargetAffected(parentEntity, stateInformation))
                    {
                        continue;
                    }

                    var appliedByEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(currentEffect.appliedByEntityID);
                    // cardFormat is null when the effect's source is not a card, and the
                    // DamageTerm then receives the type's default.
                    var cardFormat = (appliedByEntity as CardEntity)?.GetCardFormat(stateInformation.matchOperation.workingBoard);
                    switch (currentMod.effectTag)
                    {
                        case ModifyDamage.EffectTag.SetDamageGiven:
                            // Replaces only the starting amount; modifiers collected before or
                            // after still apply. Example: 30 with +20 and a set of 10 ends at 10 +
                            // 20 = 30.
                            damageAmount = currentEffect.CalculateAndCacheStatusEffectIntValue(appliedByEntity, cardEntity, stateInformation);
                            influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(currentEffect, new CardAddress(parentEntity, stateInformation)));
                            // Damage will be factored in when all other modifiers are added in. This is just to start of the process
                            continue;
                        case ModifyDamage.EffectTag.ReduceDamageGiven:
                            var deduction = currentEffect.CalculateAndCacheStatusEffectIntValue(appliedByEntity, cardEntity, stateInformation);
                            // The DamageTerm below records the deduction as a negative delta tied
                            // to this card's ID.
                            damageModifier -= deduction;
                            DamageTerm modifier = new DamageTerm(currentEffect.appliedByEntityID, currentEffect.actionSourceID, currentEffect.actionType, cardFormat.GetValueOrDefault(), -deduction, 0, GetType(), appliedDamageDeltaEntityIds: new List<string>() { cardEntity.entityID });
                            influencingFactors.Add(StatusEffectDamageInfluencingFactor.GetInstance(currentEffect, new CardAddress(parentEntity, stateInformation), modifier));
                            continue;
                        case ModifyDamage.EffectTag.BoostDamageGiven:
                            var boost = currentEffect.CalculateAndCacheStatusEffectIntValue(appliedByEntity, cardEntity, stateInformation);
                            damageModifier += boost;
                            DamageTerm m = new DamageTerm(currentEffect.appliedByEntityID, currentEffect.actionSourceID, currentEffect.actionType, cardFormat.GetValueOrDefault(), boost, 0, GetType(), appliedDamageDeltaEntityIds: new List<string>() { cardEntity.entityID });
                            influencingFactors.Add(StatusEffectDamageInfluencingFactor.GetInstance(currentEffect, new CardAddress(parentEntity, stateInformation), m));
                            continue;
                        default:
                            continue;
                    }
                }

                // Floors at zero. Example: 30 with a reduction of 50 gives Math.Max(-20, 0) = 0.
                damage.value = Math.Max(damageAmount + damageModifier, 0);
            }
            return influencingFactors;
        }

        /// <summary>
        /// Weakness is applied to every target first, then resistance, so resistance always
        /// subtracts from the already multiplied value.
        /// </summary>
        private List<ActionResolutionInfluencingFactorBase> ApplyWeaknessAndResistance(Dictionary<CardEntity, Damage> finalDamagedEntities, CardEntity parentEntity, StateInformation stateInformation)
        {
            var influencingFactors = new List<ActionResolutionInfluencingFactorBase>();

            // Check if parentEntity has any effects which ignores target's weakness
            var attackingCardType = parentEntity.GetCardType(stateInformation);
            // Gathers the attacker's own ModifyWeaknessResistance effects; only those flagged for
            // outgoing actions are grouped by energy type below.
            var activeMods = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyWeaknessResistance), parentEntity, stateInformation);

            // key: EnergyType, value: effects and their appliedBy matchEntity
            var outgoingIgnoreWeaknessEffectsAndTargets = new Dictionary<EnergyType, List<(AppliedStatusEffect, MatchEntity)>>();
            var outgoingIgnoreResistanceEffectsAndTargets = new Dictionary<EnergyType, List<(AppliedStatusEffect, MatchEntity)>>();

            foreach (var effect in activeMods)
            {
                if (!(effect.statusEffect is ModifyWeaknessResistance modifyWeaknessResistance))
                {
                    continue;
                }

                if (!modifyWeaknessResistance.activeForOutgoingActions)
                {
                    continue;
                }

                foreach (var energyType in modifyWeaknessResistance.energyTypes)
                {
                    // One effect can list several energy types and is filed under each of them.
                    if (modifyWeaknessResistance.effectTag == ModifyWeaknessResistance.EffectTag.IgnoreWeaknessType)
                    {
                        if (!outgoingIgnoreWeaknessEffectsAndTargets.ContainsKey(energyType))
                        {
                            outgoingIgnoreWeaknessEffectsAndTargets[energyType] = new List<(AppliedStatusEffect, MatchEntity)>();
                        }

                        // (AppliedStatusEffect, MatchEntity) param for GetInstance function
                        outgoingIgnoreWeaknessEffectsAndTargets[energyType].Add((effect, parentEntity));
                    }

                    if (modifyWeaknessResistance.effectTag == ModifyWeaknessResistance.EffectTag.IgnoreResistanceType)
                    {
                        if (!outgoingIgnoreResistanceEffectsAndTargets.ContainsKey(energyType))
                        {
                            outgoingIgnoreResistanceEffectsAndTargets[energyType] = new List<(AppliedStatusEffect, MatchEntity)>();
                        }

                        // (AppliedStatusEffect, MatchEntity) param for GetInstance function
                        outgoingIgnoreResistanceEffectsAndTargets[energyType].Add((effect, parentEntity));
                    }
                }
            }

            // The same key collection drives both the weakness pass and the resistance pass.
            var entities = finalDamagedEntities.Keys;
            // Check for status effects given by the entities we are hitting being hit
            foreach (var entity in entities)
            {
                // Each target gets its own copy of the lists, so one target's incoming ignore
                // effects never carry over to another target.
                var ignoreWeaknessEffectsAndTargets = outgoingIgnoreWeaknessEffectsAndTargets.ToDictionary(p => p.Key, p => new List<(AppliedStatusEffect, MatchEntity)>(p.Value));
                // Check if entity has any effects which ignores its targets' resistance
                var responseAffectedEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyWeaknessResistance), entity, stateInformation);
                
                foreach (var effect in responseAffectedEffects)
                {
                    if (!(effect.statusEffect is ModifyWeaknessResistance modifyWeaknessResistance))
                    {
                        continue;
                    }

                    // Only the target's incoming ignore-weakness effects count here; its
                    // resistance ones are gathered in the second pass.
                    if (!modifyWeaknessResistance.activeForIncomingActions)
                    {
                        continue;
                    }

                    if (modifyWeaknessResistance.effectTag != ModifyWeaknessResistance.EffectTag.IgnoreWeaknessType)
                    {
                        continue;
                    }

                    foreach (var energyType in modifyWeaknessResistance.energyTypes)
                    {
                        if (!ignoreWeaknessEffectsAndTargets.ContainsKey(energyType))
                        {
                            ignoreWeaknessEffectsAndTargets[energyType] = new List<(AppliedStatusEffect, MatchEntity)>();
                        }

                        ignoreWeaknessEffectsAndTargets[energyType].Add((effect, entity));
                    }
                }

                // finalTypes is changed below by RemoveWhere, and typeModifiers lists which
                // effects added or removed types.
                var weaknessTypes = entity.CalculateCardWeakness(stateInformation);
                var weaknessType = weaknessTypes.finalTypes;

                // Check if parentEntity's type(s) is in ignore weakness list
                foreach (var type in attackingCardType)
                {
                    // We don't need to check for caster's status effects to remove weakness as its weakness has already been removed when CardWeakness is calculated
                    // However, since the target's status effects could remove extra weakness, we need to keep track this for the influencing factor
                    if (ignoreWeaknessEffectsAndTargets.ContainsKey(type))
                    {
                        // Use the first status effect
                        var pair = ignoreWeaknessEffectsAndTargets[type].First();
                        // The factor names whichever card holds the chosen effect, which is either
                        // the attacker or the target.
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(pair.Item1, new CardAddress(pair.Item2, stateInformation)));
                    }
                }

                // Remove from weakness list
                weaknessType.RemoveWhere(x => ignoreWeaknessEffectsAndTargets.Keys.Contains(x));

                // For reverse weakness/removal
                foreach (var modifier in weaknessTypes.typeModifiers)
                {
                    // A modifier that both added and removed one of the attacker's types yields
                    // two factors.
                    if (modifier.addedTypes.Any((type) => attackingCardType.Contains(type)))
                    {
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(modifier.modifierEffect, new CardAddress(entity, stateInformation)));
                    }
                    if (modifier.removedTypes.Any((type) => attackingCardType.Contains(type)))
                    {
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(modifier.modifierEffect, new CardAddress(entity, stateInformation)));
                    }
                }

                // Factor recording above happens even when weakness is not applied; only the
                // multiplication is skipped.
                if (!finalDamagedEntities[entity].applyWeakness)
                {
                    continue;
                }

                // Weakness hits when any remaining weakness type matches any of the attacker's
                // types.
                if (weaknessType.Any(x => attackingCardType.Contains(x)))
                {
                    var weaknessStatusEffectInstances = new List<AppliedStatusEffect>();
                    // GetWeaknessValue also fills the list with effects behind the value; only the
                    // first becomes a factor.
                    var damageMultiplier = entity.GetWeaknessValue(stateInformation, weaknessStatusEffectInstances);

                    var damageIncreased = 0;
                    // A multiplier of zero or less leaves the value unchanged and the recorded
                    // increase at 0.
                    if (damageMultiplier > 0)
                    {
                        var previousDamage = finalDamagedEntities[entity].value;

                        finalDamagedEntities[entity].value *= damageMultiplier;

                        damageIncreased = finalDamagedEntities[entity].value - previousDamage;
                    }

                    if (weaknessStatusEffectInstances.Any()){
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(weaknessStatusEffectInstances.First(), new CardAddress(entity, stateInformation)));
                    }

                    finalDamagedEntities[entity].hitWeakness = true;
                    finalDamagedEntities[entity].amountDamageIncreasedDueToWeakness = damageIncreased;
                }
            }

            // Repeat code for resistance
            foreach (var entity in entities)
            {
                // Same steps as the weakness pass, using ignore-resistance effects and resistance
                // types.
                var ignoreResistanceEffectsAndTargets = outgoingIgnoreResistanceEffectsAndTargets.ToDictionary(p => p.Key, p => new List<(AppliedStatusEffect, MatchEntity)>(p.Value));
                var responseAffectedEffects = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyWeaknessResistance), entity, stateInformation);

                foreach (var effect in responseAffectedEffects)
                {
                    if (!(effect.statusEffect is ModifyWeaknessResistance modifyWeaknessResistance))
                    {
                        continue;
                    }

                    if (!modifyWeaknessResistance.activeForIncomingActions)
                    {
                        continue;
                    }

                    if (modifyWeaknessResistance.effectTag != ModifyWeaknessResistance.EffectTag.IgnoreResistanceType)
                    {
                        continue;
                    }

                    foreach (var energyType in modifyWeaknessResistance.energyTypes)
                    {
                        if (!ignoreResistanceEffectsAndTargets.ContainsKey(energyType))
                        {
                            ignoreResistanceEffectsAndTargets[energyType] = new List<(AppliedStatusEffect, MatchEntity)>();
                        }

                        ignoreResistanceEffectsAndTargets[energyType].Add((effect, entity));
                    }
                }

                var resistanceTypes = entity.CalculateCardResistance(stateInformation);
                var resistanceType = resistanceTypes.finalTypes;

                // Every attacker type found in the ignore map adds a factor from the first effect
                // listed for it.
                foreach (var type in attackingCardType)
                {
                    if (ignoreResistanceEffectsAndTargets.ContainsKey(type))
                    {
                        var pair = ignoreResistanceEffectsAndTargets[type].First();
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(pair.Item1, new CardAddress(pair.Item2, stateInformation)));
                    }
                }

                // Ignored types are removed before the match test, so an ignored resistance never
                // reduces damage.
                resistanceType.RemoveWhere(x => ignoreResistanceEffectsAndTargets.Keys.Contains(x));

                foreach (var modifier in resistanceTypes.typeModifiers)
                {
                    if (modifier.addedTypes.Any((type) => attackingCardType.Contains(type)))
                    {
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(modifier.modifierEffect, new CardAddress(entity, stateInformation)));
                    }
                    if (modifier.removedTypes.Any((type) => attackingCardType.Contains(type)))
                    {
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(modifier.modifierEffect, new CardAddress(entity, stateInformation)));
                    }
                }

                // As with weakness, the factors above are kept even when resistance is not
                // applied.
                if (!finalDamagedEntities[entity].applyResistance)
                {
                    continue;
                }

                if (resistanceType.Any(x => attackingCardType.Contains(x)))
                {
                    var resistanceStatusEffectInstances = new List<AppliedStatusEffect>();
                    var resistanceValue = entity.GetResistanceValue(stateInformation, resistanceStatusEffectInstances);
                    // Capping at the current value keeps resistance from taking the value below
                    // zero when resistance is not negative. Example: 20 against 30 removes 20.
                    var damageDecreased = Math.Min(finalDamagedEntities[entity].value, resistanceValue);

                    finalDamagedEntities[entity].value -= damageDecreased;
                    finalDamagedEntities[entity].hitResistance = true;
                    finalDamagedEntities[entity].amountDamageDecreasedDueToResistance = damageDecreased;

                    if (resistanceStatusEffectInstances.Any())
                    {
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(resistanceStatusEffectInstances.First(), new CardAddress(entity, stateInformation)));
                    }
                }
            }

            return influencingFactors;
        }

        /// <summary>
        /// Each target stores its own pending value, and the attacker stores the sum over all
        /// targets; both last until before the end of the attacker's turn.
        /// </summary>
        private void SetMetaDataForPendingDamage(Dictionary<CardEntity, Damage> finalDamagedEntities, CardEntity parentEntity, StateInformation stateInformation)
        {
            var totalPendingDamage = 0;
            foreach (CardEntity cardEntity in finalDamagedEntities.Keys)
            {
                Damage damage = finalDamagedEntities[cardEntity];

                cardEntity.SetMetaData(MetaDataKey.CardPendingDamageRecv, damage.value, parentEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
                totalPendingDamage += damage.value;
            }
            parentEntity.SetMetaData(MetaDataKey.CardPendingDamageApplied, totalPendingDamage, parentEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
        }

        /// <summary>
        /// Stores each target's value after weakness and resistance but before the damage-taken
        /// stage changes it.
        /// </summary>
        private void SetMetaDataForDamagePriorToDamageTakenModifications(Dictionary<CardEntity, Damage> finalDamagedEntities, CardEntity parentEntity, StateInformation stateInformation)
        {
            foreach (CardEntity cardEntity in finalDamagedEntities.Keys)
            {
                var damage = finalDamagedEntities[cardEntity];
                cardEntity.SetMetaData(MetaDataKey.CardPendingDamagePriorToDamageTakenModifications, damage.value, parentEntity.isPlayer1, stateInformation, PlayerDuration.UntilBeforeEndOfMyTurn);
            }
        }

        /// <summary>
        /// Applies the target's own ModifyDamage effects in comparer order. A set effect overrides
        /// everything before it, and later boosts or reductions still apply. This stage does not
        /// clamp, so a negative result is floored later in ModifyDamageFromBlocks.
        /// </summary>
        private List<ActionResolutionInfluencingFactorBase> ModifyDamageTaken(Dictionary<CardEntity, Damage> finalDamagedEntities, CardAction attackAction, StateInformation stateInformation)
        {
            var influencingFactors = new List<ActionResolutionInfluencingFactorBase>();
            foreach (CardEntity cardEntity in finalDamagedEntities.Keys)
            {
                Damage damage = finalDamagedEntities[cardEntity];
                if (damage.value == 0)
                {
                    continue;
                }

                // Cards whose delta disabled effects are not touched by incoming modifiers.
                if (!damage.applyEffectsOP)
                {
                    continue;
                }

                stateInformation.UpdateParentEntityCategory(EntityCategory.TargetedEntity, false, cardEntity.isPlayer1, cardEntity.entityID);

                // Unlike ModifyDamageGiven, the effects are looked up on the damaged card and
                // target-checked against it.
                var activeMods = stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyDamage), cardEntity, stateInformation);
                activeMods.Sort(new ModifyDamageComparer());

                foreach (var currentEffect in activeMods)
                {
                    var currentMod = currentEffect.statusEffect as ModifyDamage;
                    if (currentMod is null)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(currentEffect.strVal) && !currentEffect.strVal.Equals(attackAction.actionName))
                    {
                        continue;
                    }

                    if (!currentMod.IsTargetAffected(cardEntity, stateInformation))
                    {
                        continue;
                    }

                    var appliedByEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(currentEffect.appliedByEntityID);
                    var cardFormat = (appliedByEntity as CardEntity)?.GetCardFormat(stateInformation.matchOperation.workingBoard);
                    // One effect carries one tag, so at most one of these three branches acts per
                    // effect.
                    if (currentMod.effectTag == ModifyDamage.EffectTag.BoostDamageTaken)
                    {
                        var boost = currentEffect.CalculateAndCacheStatusEffectIntValue(appliedByEntity, cardEntity, stateInformation);

                        damage.value += boost;
                        DamageTerm appliedDamage = new DamageTerm(currentEffect.appliedByEntityID, currentEffect.actionSourceID, currentEffect.actionType, cardFormat.GetValueOrDefault(), boost, 0, GetType(), appliedDamageDeltaEntityIds: new List<string>() { cardEntity.entityID });
                        influencingFactors.Add(StatusEffectDamageInfluencingFactor.GetInstance(currentEffect, new CardAddress(cardEntity, stateInformation), appliedDamage));
                    }

                    if (currentMod.effectTag == ModifyDamage.EffectTag.ReduceDamageTaken)
                    {
                        var deduction = currentEffect.CalculateAndCacheStatusEffectIntValue(appliedByEntity, cardEntity, stateInformation);
                        damage.value -= deduction;
                        DamageTerm appliedDamage = new DamageTerm(currentEffect.appliedByEntityID, currentEffect.actionSourceID, currentEffect.actionType, cardFormat.GetValueOrDefault(), -deduction, 0, GetType(), appliedDamageDeltaEntityIds: new List<string>() { cardEntity.entityID });
                        influencingFactors.Add(StatusEffectDamageInfluencingFactor.GetInstance(currentEffect, new CardAddress(cardEntity, stateInformation), appliedDamage));
                    }

                    // Later effects in the sorted order still apply on top of this set value.
                    if (currentMod.effectTag == ModifyDamage.EffectTag.SetDamageTaken)
                    {
                        damage.value = currentEffect.CalculateAndCacheStatusEffectIntValue(stateInformation.matchOperation.workingBoard.GetEntityByID(currentEffect.appliedByEntityID), cardEntity, stateInformation);
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(currentEffect, new CardAddress(cardEntity, stateInformation)));
                    }
                }
            }
            return influencingFactors;
        }

        /// <summary>
        /// Checks each remaining target for a block of the Damage sub-action and zeroes blocked
        /// hits; also floors each value at zero.
        /// </summary>
        private List<ActionResolutionInfluencingFactorBase> ModifyDamageFromBlocks(Dictionary<CardEntity, Damage> finalDamagedEntities, CardAction attackAction, CardEntity parentEntity, StateInformation stateInformation)
        {
            var influencingFactors = new List<ActionResolutionInfluencingFactorBase>();
            // Created once and passed to every block check, so effects recorded for one target
            // stay in the list for the next.
            var usedStatusEffects = new List<AppliedStatusEffect>();
            foreach (CardEntity cardEntity in finalDamagedEntities.Keys)
            {
                Damage damage = finalDamagedEntities[cardEntity];
                if (damage.value == 0)
                {
                    continue;
                }

                if (!damage.applyEffectsOP)
                {
                    continue;
                }

                // The checks may start a prompt; the operation status is read right after them.
                var blockedResult = MatchUtils.IsSubActionBlocked(cardEntity, new SubActionDataObject() { SubActionType = SubActionType.Damage }, attackAction, true, stateInformation, usedStatusEffects);
                var blockedByTeraDaldedor = TeraUtils.IsUsingTeraBlock(cardEntity, usedStatusEffects, stateInformation);
                // Returns early without finishing the remaining targets; the caller sees the
                // waiting status, rolls back and returns null.
                if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                {
                    return influencingFactors;
                }

                if (blockedResult)
                {
                    damage.value = 0;
                    // The Tera check decides only which visual is shown; either kind of block
                    // zeroes the value.
                    damage.specialVisualEffect = blockedByTeraDaldedor ? ActionVFX.TeraBlock : ActionVFX.BasicBlock;

                    if (usedStatusEffects.Any())
                    {
                        influencingFactors.Add(StatusEffectInfluencingFactor.GetInstance(usedStatusEffects.First(), new CardAddress(cardEntity, stateInformation)));
                    }
                }

                // Raises any value left negative by ModifyDamageTaken back to zero.
                damage.value = Math.Max(damage.value, 0);
            }
            return influencingFactors;
        }

        /// <summary>
        /// This sub-action supplies no localisation parameters.
        /// </summary>
        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.ResolveDamage;
        }
    }
}
