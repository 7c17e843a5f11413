/*
 * Records a coin-flip damage effect as one delta per target. Each delta holds the target's card
 * address, its single-coin CoinFlipModification and its ApplyDamageModification. The combined flip
 * results, the knockout check and the triggered events are all derived from the deltas, in the
 * order the targets were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatchLogic.Utils;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class TargetedCoinFlipDamageModification : ActionModification
    {
        [JsonProperty]
        public List<TargetedCoinFlipDamageDelta> targetedCoinFlipDamageDeltas = new();

        [JsonConstructor]
        public TargetedCoinFlipDamageModification()
        {
        }

        public TargetedCoinFlipDamageModification(string modificationActionGuid, string modificationEntityId, string actionProcessId, string subActionProcessId) : base(modificationActionGuid, modificationEntityId, actionProcessId, subActionProcessId, BoardPos.NONE, null)
        {
        }

        /// <summary>
        /// Joins every delta's flip results in target order; for example "1", "0" and "1" give
        /// "101".
        /// </summary>
        public string CombinedFlipResults => string.Join("", targetedCoinFlipDamageDeltas.Select(delta => delta.coinFlipModification.flipResults));

        /// <summary>
        /// Reads that string one character at a time: '1' is Heads and any other character is
        /// Tails.
        /// </summary>
        public IEnumerable<CoinFlipOutcome> CombinedFlipOutcomes => CombinedFlipResults.Select(resultChar => resultChar == '1' ? CoinFlipOutcome.Heads : CoinFlipOutcome.Tails);

        public void AddTarget(MatchEntity entity, CoinFlipModification coinMod, ApplyDamageModification damageMod)
        {
            targetedCoinFlipDamageDeltas.Add(new TargetedCoinFlipDamageDelta(new CardAddress(entity), coinMod, damageMod));
        }

        public override bool PossibleToCauseKnockoutWithModification()
        {
            // True when any delta's coin flip or damage modification could cause a knockout; false
            // when there are no deltas.
            return targetedCoinFlipDamageDeltas.Any(delta => delta.coinFlipModification.PossibleToCauseKnockoutWithModification() || delta.damageModification.PossibleToCauseKnockoutWithModification());
        }

        public override List<MatchEvent> GetEventsTriggeredByModification(MatchBoard board)
        {
            // Events come per target, with that target's coin flip events before its damage
            // events.
            return targetedCoinFlipDamageDeltas.SelectMany(delta => delta.coinFlipModification.GetEventsTriggeredByModification(board).Concat(delta.damageModification.GetEventsTriggeredByModification(board))).ToList();
        }

        [Serializable]
        public class TargetedCoinFlipDamageDelta
        {
            [JsonProperty]
            public CardAddress targetEntity;

            [JsonProperty]
            public CoinFlipModification coinFlipModification;

            [JsonProperty]
            public ApplyDamageModification damageModification;

            [JsonConstructor]
            private TargetedCoinFlipDamageDelta()
            {
            }

            public TargetedCoinFlipDamageDelta(CardAddress targetEntity, CoinFlipModification coinFlipModification, ApplyDamageModification damageModification)
            {
                this.targetEntity = targetEntity;
                this.coinFlipModification = coinFlipModification;
                this.damageModification = damageModification;
            }
        }
    }
}
