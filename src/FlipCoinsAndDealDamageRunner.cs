/*
 * Resolves a coin-flip damage effect that flips one coin per target entity. A target whose final
 * outcome is heads takes the configured damage, and a tails target goes through the same damage
 * path with a zero amount. Run compares the prior flip state with a new flip and undoes the damage
 * recorded by this action process's previous TargetedCoinFlipDamageModification. It then builds a
 * new one target by target. For each target, DealDamageToTargetForFlip makes a single-coin
 * CoinFlipModification, runs an apply-damage runner and then a resolve-attack runner, and records
 * the result in a shared builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic.Utils;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class FlipCoinsAndDealDamageRunner : ISubActionRunner
    {
        /// <summary>
        /// Targets in flip order: index i pairs with the i-th coin outcome, so the order of this
        /// list decides which coin applies to which entity.
        /// </summary>
        private readonly List<MatchEntity> _targetEntities;
        private readonly NumberVariableTotal _damageAmountWhenHeads;
        /// <summary>
        /// The six flags and _maxDamage are not read in this class; they are passed unchanged to
        /// every apply-damage runner created in DealDamageToTargetForFlip.
        /// </summary>
        private readonly bool _applyResistanceActive;
        private readonly bool _applyResistanceBench;
        private readonly bool _applyWeaknessActive;
        private readonly bool _applyWeaknessBench;
        private readonly bool _applyEffectsOpActive;
        private readonly bool _applyEffectsOpBench;
        private readonly int _maxDamage;
        /// <summary>
        /// Used as the damage amount for a tails outcome, so tails targets still go through damage
        /// and attack resolution with 0.
        /// </summary>
        private readonly NumberVariableTotal _noDamageNumberVariable;
        /// <summary>
        /// State from before this run; its TotalAttempts and AwaitingPlayerReflipChoice are
        /// compared with the new flip state to tell a resumed wait from a run that added flips.
        /// </summary>
        private readonly IReadOnlyCoinFlipState _priorFlipState;
        private readonly ICoinFlipper _coinFlipper;
        private readonly IActionModificationRetriever _actionModificationRetriever;
        private readonly IActionModificationsManipulator _actionModificationsManipulator;
        private readonly IOperationStatusRetriever _operationStatusRetriever;
        private readonly IOperationStatusManipulator _operationStatusManipulator;
        private readonly IApplyDirectDamageRunnerFactory _applyDamageRunnerFactory;
        private readonly IActionModificationBuilderFactory<ITargetedCoinFlipDamageModificationBuilder, TargetedCoinFlipDamageModification> _targetedCoinFlipDamageModificationBuilderFactory;
        private readonly IActionModificationBuilderFactory<ICoinFlipModificationBuilder, CoinFlipModification> _coinFlipModificationBuilderFactory;
        private readonly IActionModificationBuilderFactory<IHealModificationBuilder, HealModification> _healModificationBuilderFactory;
        private readonly IEntityByIdRetriever _entityRetriever;
        private readonly IResolveAttackRunnerFactory _resolveAttackRunnerFactory;
        /// <summary>
        /// Supplies the action process id that ties a stored TargetedCoinFlipDamageModification to
        /// this action process, so only this process's earlier damage is undone.
        /// </summary>
        private readonly IActionProcessIdRetriever _actionProcessIdRetriever;

        /// <summary>
        /// Every reference argument throws ArgumentNullException when null; the bool flags and
        /// maxDamage are stored as given, with no range check.
        /// </summary>
        public FlipCoinsAndDealDamageRunner(
            List<MatchEntity> targetEntities,
            NumberVariableTotal damageAmount,
            bool applyResistanceActive,
            bool applyResistanceBench,
            bool applyWeaknessActive,
            bool applyWeaknessBench,
            bool applyEffectsOpActive,
            bool applyEffectsOpBench,
            int maxDamage,
            IReadOnlyCoinFlipState priorFlipState,
            ICoinFlipper coinFlipper,
            IActionModificationRetriever actionModificationRetriever,
            IActionModificationsManipulator actionModificationsManipulator,
            IOperationStatusRetriever operationStatusRetriever,
            IOperationStatusManipulator operationStatusManipulator,
            IApplyDirectDamageRunnerFactory applyDamageRunnerFactory,
            IActionModificationBuilderFactory<ITargetedCoinFlipDamageModificationBuilder,
                TargetedCoinFlipDamageModification> targetedCoinFlipDamageModificationBuilderFactory,
            IActionModificationBuilderFactory<ICoinFlipModificationBuilder,
                CoinFlipModification> coinFlipModificationBuilderFactory,
            IActionModificationBuilderFactory<IHealModificationBuilder, HealModification> healModificationBuilderFactory,
            IEntityByIdRetriever entityRetriever,
            IResolveAttackRunnerFactory resolveAttackRunnerFactory,
            IActionProcessIdRetriever actionProcessIdRetriever
        )
        {
            _actionProcessIdRetriever = actionProcessIdRetriever ?? throw new ArgumentNullException(nameof(actionProcessIdRetriever));
            _resolveAttackRunnerFactory = resolveAttackRunnerFactory ?? throw new ArgumentNullException(nameof(resolveAttackRunnerFactory));
            _entityRetriever = entityRetriever ?? throw new ArgumentNullException(nameof(entityRetriever));
            _healModificationBuilderFactory = healModificationBuilderFactory ?? throw new ArgumentNullException(nameof(healModificationBuilderFactory));
            _coinFlipModificationBuilderFactory = coinFlipModificationBuilderFactory ?? throw new ArgumentNullException(nameof(coinFlipModificationBuilderFactory));
            _targetedCoinFlipDamageModificationBuilderFactory = targetedCoinFlipDamageModificationBuilderFactory ?? throw new ArgumentNullException(nameof(targetedCoinFlipDamageModificationBuilderFactory));
            _damageAmountWhenHeads = damageAmount ?? throw new ArgumentNullException(nameof(damageAmount));
            _applyResistanceActive = applyResistanceActive;
            _applyResistanceBench = applyResistanceBench;
            _applyWeaknessActive = applyWeaknessActive;
            _applyWeaknessBench = applyWeaknessBench;
            _applyEffectsOpActive = applyEffectsOpActive;
            _applyEffectsOpBench = applyEffectsOpBench;
            _maxDamage = maxDamage;
            _applyDamageRunnerFactory = applyDamageRunnerFactory ?? throw new ArgumentNullException(nameof(applyDamageRunnerFactory));
            _operationStatusManipulator = operationStatusManipulator ?? throw new ArgumentNullException(nameof(operationStatusManipulator));
            _operationStatusRetriever = operationStatusRetriever ?? throw new ArgumentNullException(nameof(operationStatusRetriever));
            _actionModificationsManipulator = actionModificationsManipulator ?? throw new ArgumentNullException(nameof(actionModificationsManipulator));
            _actionModificationRetriever = actionModificationRetriever ?? throw new ArgumentNullException(nameof(actionModificationRetriever));
            _coinFlipper = coinFlipper ?? throw new ArgumentNullException(nameof(coinFlipper));
            _priorFlipState = priorFlipState ?? throw new ArgumentNullException(nameof(priorFlipState));
            _targetEntities = targetEntities ?? throw new ArgumentNullException(nameof(targetEntities));
            _noDamageNumberVariable = new SingleVariableTotal()
                                          { value1 = new ExplicitNumberVariable() { explicitValue = 0 } };
        }

        /// <summary>
        /// The early exits return an empty modification list; otherwise the returned list is the
        /// one added to the stored modifications, in the order undo heal, targeted damage, then the
        /// UI flip modification.
        /// </summary>
        public SubActionRunResult Run()
        {
            if (!_targetEntities.Any())
            {
                return new SubActionRunResult(true, false, Array.Empty<ActionModification>());
            }

            // Both prior values are captured before FlipCoins runs, so the comparison below uses
            // the state from before this run.
            var priorCumulativeTotalAttempts = _priorFlipState.TotalAttempts;
            var wasAwaitingPlayerReflipChoiceLastTime = _priorFlipState.AwaitingPlayerReflipChoice;
            var flipState = _coinFlipper.FlipCoins(_targetEntities.Count);
            var cumulativeTotalAttempts = flipState.TotalAttempts;

            // For example, a prior TotalAttempts of 2 and a new one of 4 make this true; equal
            // totals make it false.
            var allFlipsAreTails = priorCumulativeTotalAttempts < cumulativeTotalAttempts; // New cumulative attempts more than old attempts, indicating new flips were added at the low end
            if (wasAwaitingPlayerReflipChoiceLastTime && !allFlipsAreTails)
            {
                // If we were awaiting a player re-flip choice from the last run through of this subaction and we didn't
                // add new flips on this run, then just exit without removing, or adding any modifications
                return new SubActionRunResult(true, false, Array.Empty<ActionModification>());
            }

            // If the flipper itself is waiting for input and not for a reflip choice, the method
            // stops here, before the last run's damage is undone.
            if (!flipState.AwaitingPlayerReflipChoice && _operationStatusRetriever.GetStatus() == OperationStatus.WaitingForInput)
            {
                // Same pair of flags as the waiting return at the end, but nothing is removed,
                // undone or added.
                return new SubActionRunResult(false, true, Array.Empty<ActionModification>());
            }

            var actionModifications = new List<ActionModification>();

            // Of the stored entries with this action process id, the last one is taken; entries
            // from other action processes are ignored.
            var priorTargetedCoinFlipDamageModification = _actionModificationRetriever.GetActionModificationsOfType<TargetedCoinFlipDamageModification>().LastOrDefault(modification => modification.actionProcessID == _actionProcessIdRetriever.ActionProcessId);
            if (priorTargetedCoinFlipDamageModification != null)
            {
                // Find and undo any damage we did last time we ran through this subaction so we can deal damage correctly this time
                var undoModifications = UndoDamageFromPreviousFlip(priorTargetedCoinFlipDamageModification);
                // AddRange enumerates the iterator, and that is when the damage counters are
                // actually lowered; the heal goes first so it comes before the new damage in the
                // stored list.
                actionModifications.AddRange(undoModifications);
            }

            _operationStatusManipulator.SetStatus(OperationStatus.InProgress); // set this to break out of whatever wait for input the flip's did (since our whole final modification will be shown by this operation)
            var coinFlipModification = flipState.CoinFlipActionModification;
            // The flipper's own coin and UI modifications come out of the stored list; coin
            // results are rebuilt per target inside the targeted modification, and the UI
            // modification is put back after it.
            _actionModificationsManipulator.RemoveModification(coinFlipModification);
            _actionModificationsManipulator.RemoveModification(flipState.FlipTreatedAsUiModification);
            // A null coin modification gives empty lists, so no damage is dealt and an empty
            // targeted modification is still stored.
            List<CoinFlipOutcome> coinFlipOutcomes = coinFlipModification?.GetFlipOutcomes().ToList() ?? new List<CoinFlipOutcome>();
            List<CoinFlipOutcome> finalCoinFlipOutcomes = coinFlipModification?.GetFinalFlipOutcomes().ToList() ?? new List<CoinFlipOutcome>();

            var targetedCoinFlipDamageModificationBuilder = _targetedCoinFlipDamageModificationBuilderFactory.Create();
            // Index i is used in coinFlipOutcomes, finalCoinFlipOutcomes and _targetEntities, so
            // the last two must hold at least as many items as coinFlipOutcomes.
            for (int i = 0; i < coinFlipOutcomes.Count; i++)
            {
                DealDamageToTargetForFlip(i, coinFlipOutcomes, finalCoinFlipOutcomes, coinFlipModification, targetedCoinFlipDamageModificationBuilder);
            }

            var targetedCoinFlipDamageModification = targetedCoinFlipDamageModificationBuilder.Build();
            actionModifications.Add(targetedCoinFlipDamageModification);
            if (flipState.FlipTreatedAsUiModification != null)
            {
                actionModifications.Add(flipState.FlipTreatedAsUiModification);
            }

            // Everything is stored before the status check, so a waiting return still leaves this
            // run's heal and damage in place; the next run finds the targeted modification through
            // the lookup above and reverses it.
            _actionModificationsManipulator.AddModifications(actionModifications);

            // The status was set to InProgress above, so WaitingForInput here means a later step
            // set it again; a pending reflip choice also makes the run report waiting.
            if (flipState.AwaitingPlayerReflipChoice || _operationStatusRetriever.GetStatus() == OperationStatus.WaitingForInput)
            {
                _operationStatusManipulator.SetStatus(OperationStatus.WaitingForInput);
                return new SubActionRunResult(false, true, actionModifications);
            }

            return new SubActionRunResult(true, false, actionModifications);
        }

        /// <summary>
        /// Iterator method that does nothing until enumerated. For each nonzero applied damage
        /// amount, it looks up the card by the id in the delta's card address and lowers its
        /// counters by that damage converted to counters. It then records the heal together with
        /// the counters that remain. Entities that are not a CardEntity are skipped. It yields one
        /// HealModification, or none if no card was healed.
        /// </summary>
        private IEnumerable<ActionModification> UndoDamageFromPreviousFlip(TargetedCoinFlipDamageModification previouslyResolved)
        {
            var healModification = _healModificationBuilderFactory.Create();
            var healedAtLeastOneCard = false;
            foreach (TargetedCoinFlipDamageModification.TargetedCoinFlipDamageDelta delta in
                     previouslyResolved.targetedCoinFlipDamageDeltas)
            {
                foreach (var appliedDamageDelta in delta.damageModification.appliedDamageDeltas)
                {
                    var damageToUndo = appliedDamageDelta.damageAmount;
                    if (damageToUndo != 0)
                    {
                        var targetCard = _entityRetriever.GetEntityById(appliedDamageDelta.cardAddress.entityID) as CardEntity;
                        if (targetCard != null)
                        {
                            healedAtLeastOneCard = true;
                            // Still fundamentally healing the card due to how we've setup damage.
                            // Technically we're adding a counter back to the card in healing, as if damage wouldn't
                            // have been done to it at all, as opposed to adding health back to it directly
                            targetCard.ModifyDamageCounters(-1 * MatchUtils.ConvertDamageToDC(damageToUndo));
                            healModification.WithHealedCard(targetCard, damageToUndo, 0, targetCard.damageCounters);
                        }
                    }
                }
            }

            if (healedAtLeastOneCard)
            {
                yield return healModification.Build();
            }
        }

        /// <summary>
        /// Handles the target at coinFlipIndex. The target is added to the builder only if
        /// apply-damage yields modifications and attack resolution succeeds. Otherwise it is left
        /// out of the targeted modification entirely, including its coin result.
        /// </summary>
        private void DealDamageToTargetForFlip(int coinFlipIndex, List<CoinFlipOutcome> coinFlipOutcomes, List<CoinFlipOutcome> finalCoinFlipOutcomes, CoinFlipModification originalCoinFlipModification, ITargetedCoinFlipDamageModificationBuilder targetedCoinFlipDamageModificationBuilder)
        {
            var priorFlipOutcome = coinFlipOutcomes[coinFlipIndex];
            var finalFlipOutcome = finalCoinFlipOutcomes[coinFlipIndex];
            var targetEntity = _targetEntities[coinFlipIndex];

            // The UI outcome sets what is shown first, and the final outcome sets the damage.
            // Example: a coin first tails and finally heads gives heads count 0, flip results "0",
            // final flip results "1", and the heads damage is dealt.
            var isUiFlippedHeads = priorFlipOutcome == CoinFlipOutcome.Heads;
            var isFinalWhitedOut = finalFlipOutcome == CoinFlipOutcome.Heads;
            // Setup coin toss action modification for every target
            var coinFlipModification = _coinFlipModificationBuilderFactory
                                       .Create()
                                       .WithHeadsCount(isUiFlippedHeads ? 1 : 0) 
                                       // Heads count is set based on first flip result so that we have an indication of how many heads need to be shown
                                       .WithFlipResults((isUiFlippedHeads ? '1' : '0').ToString()) 
                                       // Flip result and final flip result are set separately so that we can transition from an initial flip (which 
                                       // was tails) to a final flip (which is heads)
                                       .WithFinalFlipResults((isFinalWhitedOut ? '1' : '0').ToString())
                                       .WithStayOpen(false)
                                       .WithFlipUntil(false)
                                       .WithUseP1Coin(originalCoinFlipModification.useP1Coin)
                                       .WithUiMessageOverride(originalCoinFlipModification.uiMessageOverride)
                                       .Build();

            // A new runner for each target with a one-entity list, so each target's damage is
            // computed and resolved separately.
            SubActionRunResult applyDamageResult =
                _applyDamageRunnerFactory.Create(
                                             new List<MatchEntity>() { targetEntity },
                                             finalFlipOutcome == CoinFlipOutcome.Heads ? _damageAmountWhenHeads : _noDamageNumberVariable,
                                             _applyResistanceActive,
                                             _applyResistanceBench,
                                             _applyWeaknessActive,
                                             _applyWeaknessBench,
                                             _applyEffectsOpActive,
                                             _applyEffectsOpBench,
                                             _maxDamage)
                                         .Run();
            if (!applyDamageResult.ActionModifications.Any())
            {
                return;
            }

            SubActionRunResult resolveAttackResult =
                _resolveAttackRunnerFactory.Create(
                                               applyDamageResult.ActionModifications.OfType<ApplyDamageModification>())
                                           .Run();
            // Only the first ApplyDamageModification from the resolve result is kept, and it is
            // null if there is none.
            if (resolveAttackResult.Successful)
            {
                targetedCoinFlipDamageModificationBuilder.WithTarget(
                    targetEntity,
                    coinFlipModification,
                    resolveAttackResult.ActionModifications.OfType<ApplyDamageModification>().FirstOrDefault());
            }
        }
    }
}
