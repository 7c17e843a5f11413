/*
 * Collects the target entities and this sub-action's damage settings, then hands them to a
 * FlipCoinsAndDealDamageRunner. The runner also receives adapters over the match operation for
 * coin flips, modifications, status, damage, healing, entity lookup, attack resolution and process
 * IDs. Flipping, damage and modification building all happen inside the runner through those
 * adapters. The sub-action succeeds exactly when the runner's result reports Successful.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class FlipCoinsAndDealDamage : SubAction
    {
        [JsonProperty] public EntityGrouping targetEntities = new EntityGrouping();
        /// <summary>
        /// Total evaluated by the runner; the name ties it to heads results.
        /// </summary>
        [JsonProperty] public NumberVariableTotal damageAmountWhenHeads = new NumberVariableTotal();
        [JsonProperty] [DefaultValue(false)] public bool applyWeaknessBench = false;
        [JsonProperty] [DefaultValue(false)] public bool applyResistanceBench = false;
        [JsonProperty] [DefaultValue(true)] public bool applyWeaknessActive = true;
        [JsonProperty] [DefaultValue(true)] public bool applyResistanceActive = true;
        [JsonProperty] [DefaultValue(true)] public bool applyEffectsOpActive = true;
        [JsonProperty] [DefaultValue(true)] public bool applyEffectsOpBench = true;
        /// <summary>
        /// Passed unchanged to the runner.
        /// </summary>
        [JsonProperty] [DefaultValue(0)] public int maxDamage = 0;
        
        [JsonConstructor]
        public FlipCoinsAndDealDamage() {}

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // Only the EntitiesInGrouping part of the grouping result reaches the runner.
            var result = targetEntities.CalculateEntitiesInGrouping(selfEntity, stateInformation);
            // The same status retriever instance is given both to the runner and to the
            // ResolveAttackRunnerFactory.
            MatchOperationOperationStatusRetriever statusRetriever =
                new MatchOperationOperationStatusRetriever(stateInformation.matchOperation);
            // The switches are passed in the order resistance active, resistance bench, weakness
            // active, weakness bench, then effects on active and bench.
            var flipCoinsDamageRunner = new FlipCoinsAndDealDamageRunner(result.EntitiesInGrouping,
                damageAmountWhenHeads, applyResistanceActive, applyResistanceBench, applyWeaknessActive,
                applyWeaknessBench, applyEffectsOpActive, applyEffectsOpBench, maxDamage,
                new CoinFlipStateFromMatchOperation(stateInformation.matchOperation),
                new CoinFlipper(parentAction, selfEntity, stateInformation, stateInformation.matchOperation.GetCoinFlipRandomBoolGetter()),
                new MatchOperationActionModificationRetriever(
                    stateInformation.matchOperation),
                new MatchOperationActionModificationsManipulator(
                    stateInformation.matchOperation), statusRetriever,
                new MatchOperationOperationStatusManipulator(
                    stateInformation.matchOperation),
                new ApplyDirectDamageRunnerFactory(parentAction, selfEntity,
                    stateInformation),
                new TargetedCoinFlipDamageModificationBuilderFactory(parentAction, selfEntity, stateInformation.matchOperation),
                new CoinFlipModificationBuilderFactory(parentAction, selfEntity, stateInformation),
                new HealModificationBuilderFactory(parentAction,  selfEntity, stateInformation),
                new EntityByIdRetriever(stateInformation.matchOperation.workingBoard),
                new ResolveAttackRunnerFactory(parentAction as CardAction,selfEntity as CardEntity, stateInformation, statusRetriever),
                new MatchOperationCurrentActionActionProcessIdRetriever(stateInformation.matchOperation)
                    );
            // The runner's Successful flag becomes this sub-action's result.
            return flipCoinsDamageRunner.Run().Successful;
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.FlipCoinsAndDealDamage;
        }
    }
}
