/*
 * Applies direct damage to a list of targeted entities and records the outcome in a single
 * ApplyDamageModification. Run tags the target category and computes base damage once. For each
 * in-play card it then evaluates the damage value, resolves damage terms (which may stop to wait
 * for input) and caps the points. It decides from the card's board slot whether resistance,
 * weakness and effects on the opponent apply. Outside an attack it also writes damage counters
 * onto the card. The returned result says whether the step finished, whether it is waiting for
 * input, and which modification it produced.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class ApplyDirectDamageRunner : ISubActionRunner
    {
        private readonly IReadOnlyList<MatchEntity> _targetedEntities;
        private readonly NumberVariableTotal _damageValue;
        /// <summary>
        /// A value of 0 means no cap; any other value clamps the final points, e.g. 120 computed
        /// with a cap of 100 is recorded as 100.
        /// </summary>
        private readonly int _maxDamage;
        /// <summary>
        /// Each Active/Bench flag pair is selected by whether the damaged card sits in an active or
        /// a bench slot of either player; a card in any other position gets false for that factor.
        /// </summary>
        private readonly bool _applyResistanceActive;
        private readonly bool _applyResistanceBench;
        private readonly bool _applyWeaknessActive;
        private readonly bool _applyWeaknessBench;
        private readonly bool _applyEffectsOpActive;
        private readonly bool _applyEffectsOpBench;
        private readonly StateInformation _stateInformation;
        private readonly MatchEntity _selfEntity;
        private readonly MatchAction _parentAction;

        public ApplyDirectDamageRunner(IReadOnlyList<MatchEntity> targetedEntities, NumberVariableTotal damageValue, int maxDamage,
            StateInformation stateInformation, MatchEntity selfEntity, MatchAction parentAction,
            bool applyResistanceActive, bool applyResistanceBench, bool applyWeaknessActive, bool applyWeaknessBench,
            bool applyEffectsOpActive, bool applyEffectsOpBench)
        {
            _parentAction = parentAction;
            _applyResistanceActive = applyResistanceActive;
            _applyResistanceBench = applyResistanceBench;
            _applyWeaknessActive = applyWeaknessActive;
            _applyWeaknessBench = applyWeaknessBench;
            _applyEffectsOpActive = applyEffectsOpActive;
            _applyEffectsOpBench = applyEffectsOpBench;
            _selfEntity = selfEntity;
            _stateInformation = stateInformation;
            _maxDamage = maxDamage;
            _damageValue = damageValue;
            _targetedEntities = targetedEntities;
        }

        public SubActionRunResult Run()
        {
            // If the target category cannot be set, nothing is damaged and the result is neither
            // finished nor waiting, with no modifications.
            if (!ApplyDamage.TrySetTargetEntityCategory(_stateInformation, _targetedEntities))
                return new SubActionRunResult(false, false, System.Array.Empty<ActionModification>());

            bool isAppliedDamageCounters = _stateInformation.triggerEvent.matchEventType != MatchEventType.Attacking; //damage counters are applied directly only outside of an attack

            string actionProcessId = _stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subActionProcessId = _stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            // One modification is shared by every target, so each card handled before an early
            // return stays recorded in it.
            ApplyDamageModification damageModification = new(isAppliedDamageCounters, _parentAction, _selfEntity, actionProcessId, subActionProcessId);

            // Base damage is computed once, before the loop, and the same number is stored with
            // every damaged card next to its own final damage.
            int baseDamagePoints = _damageValue.GetBaseDamage(_selfEntity, _stateInformation);

            foreach (MatchEntity targetedEntity in _targetedEntities)
            {
                // Non-card entities and cards already out of play get no entry and take no damage.
                if (targetedEntity is not CardEntity damagedCard || damagedCard.IsOutOfPlay())
                    continue;

                // The damage value is evaluated again for each target; if the evaluation yields no
                // value, the damage falls back to 0 points.
                NumberVariableValue finalDamageValue = _damageValue?.GetVariableValue(_selfEntity, _stateInformation);
                int finalDamagePoints = finalDamageValue?.value ?? 0;

                ApplyDamage.DetermineAndApplyDamageTerms(damageModification, _stateInformation, _selfEntity, finalDamageValue);
                // When resolving damage terms needs player input, the run stops with waiting set.
                // Counters already placed on earlier targets remain, and the partial modification
                // is returned.
                if (_stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                {
                    return new SubActionRunResult(false, true, new[] { damageModification });
                }

                if (_maxDamage != 0 && finalDamagePoints > _maxDamage)
                    finalDamagePoints = _maxDamage;

                // Example: a card on Player2Bench gets resistance only if _applyResistanceBench is
                // set, whatever the active flag says.
                bool isResistanceActive = damagedCard.currentPos == BoardPos.Player1Active && _applyResistanceActive ||
                                     damagedCard.currentPos == BoardPos.Player2Active && _applyResistanceActive ||
                                     damagedCard.currentPos == BoardPos.Player1Bench && _applyResistanceBench ||
                                     damagedCard.currentPos == BoardPos.Player2Bench && _applyResistanceBench;
                bool isWeaknessActive = damagedCard.currentPos == BoardPos.Player1Active && _applyWeaknessActive ||
                                     damagedCard.currentPos == BoardPos.Player2Active && _applyWeaknessActive ||
                                     damagedCard.currentPos == BoardPos.Player1Bench && _applyWeaknessBench ||
                                     damagedCard.currentPos == BoardPos.Player2Bench && _applyWeaknessBench;
                bool isEffectsOpActive = damagedCard.currentPos == BoardPos.Player1Active && _applyEffectsOpActive ||
                                     damagedCard.currentPos == BoardPos.Player2Active && _applyEffectsOpActive ||
                                     damagedCard.currentPos == BoardPos.Player1Bench && _applyEffectsOpBench ||
                                     damagedCard.currentPos == BoardPos.Player2Bench && _applyEffectsOpBench;

                // A ModifyDamage effect tagged IgnoreEffectsOnTarget that affects the attacking
                // card turns off effects on the opponent for this target and is logged as an
                // influencing factor. The list is fetched once per target, so a factor can be
                // logged for each target.
                List<AppliedStatusEffect> retrievedStatusEffects = _stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(typeof(ModifyDamage), _selfEntity, _stateInformation);
                foreach (AppliedStatusEffect appliedStatusEffect in retrievedStatusEffects)
                {
                    if (appliedStatusEffect.statusEffect is ModifyDamage modifyDamageStatusEffect)
                    {
                        if (_selfEntity is CardEntity attacker && modifyDamageStatusEffect.effectTag == ModifyDamage.EffectTag.IgnoreEffectsOnTarget && modifyDamageStatusEffect.IsTargetAffected(attacker, _stateInformation))
                        {
                            isEffectsOpActive = false;
                            damageModification.ActionResolutionInfluencingFactorCollection.AddActionResolutionInfluencingFactor(StatusEffectInfluencingFactor.GetInstance(appliedStatusEffect, new CardAddress(_selfEntity, _stateInformation)));
                        }
                    }
                }

                bool isActionTargetKO = false;
                if (isAppliedDamageCounters)
                {
                    // The flag is true only when positive damage is dealt and the card's remaining
                    // HP, read before the new counters are added, is not above zero.
                    isActionTargetKO = finalDamagePoints > 0 && !(damagedCard.GetRemainingHP(_stateInformation) > 0);
                    // During an attack no counters are placed here; the damage is only recorded in
                    // the modification.
                    damagedCard.ModifyDamageCounters(MatchUtils.ConvertDamageToDC(finalDamagePoints));
                }
                // Total damage is read after any counters from this step were added.
                damageModification.AddDamagedCard(damagedCard, _stateInformation, baseDamagePoints, finalDamagePoints, damagedCard.GetTotalDamage(), isWeaknessActive, isResistanceActive, isEffectsOpActive, false, 0, false, 0, isActionTargetKO);
            }

            return new SubActionRunResult(true, false, new[] { damageModification });
        }
    }
}
