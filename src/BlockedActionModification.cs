/*
 * Records which applied status effects blocked the current match action, and which entity each one
 * affected. Callers add one BlockedDelta per blocking effect through AddBlockedDelta.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// Holds the status effects that blocked a match action.
    /// </summary>
    [System.Serializable]
    public class BlockedActionModification : ActionModification
    {
        [JsonConstructor]
        public BlockedActionModification() { }
        /// <summary>
        /// Every identifying value is read from the current action through null-conditional access.
        /// If there is no current action, or a part of it is missing, the matching field becomes an
        /// empty string instead of throwing.
        /// </summary>
        public BlockedActionModification(MatchOperation matchOperation) : base(matchOperation.GetCurrentAction()?.matchAction?.actionGuid ?? string.Empty, matchOperation.GetCurrentAction()?.actionOriginParentEntity?.entityID ?? string.Empty, matchOperation.GetCurrentAction()?.actionProcessID ?? string.Empty, matchOperation.GetCurrentAction()?.GetCurrentSubActionProcessID() ?? string.Empty, BoardPos.NONE, null)
        {

        }

        /// <summary>
        /// Filled only through AddBlockedDelta, in call order.
        /// </summary>
        [JsonProperty]
        public List<BlockedDelta> appliedBlockedDeltas = new List<BlockedDelta>();


        [System.Serializable]
        public class BlockedDelta
        {
            [JsonProperty]
            public AppliedStatusEffect appliedStatusEffect; //Details the effect that blocked the match action
            [JsonProperty]
            public CardAddress affectedTarget; //Entity that is affected by the Blocked modification

            [JsonConstructor]
            public BlockedDelta() { }
            public BlockedDelta(AppliedStatusEffect newAppliedStatusEffect, CardAddress targetCardAddress)
            {
                appliedStatusEffect = newAppliedStatusEffect;
                affectedTarget = targetCardAddress;
            }
        }

        public void AddBlockedDelta(MatchEntity targetEntity, MatchOperation matchOperation, AppliedStatusEffect blockingEffect)
        {
            // The target address is built against the operation passed in.
            BlockedDelta blockedDelta = new BlockedDelta(blockingEffect, new CardAddress(targetEntity, matchOperation));
            appliedBlockedDeltas.Add(blockedDelta);
        }

        /// <summary>
        /// This modification only records blocking effects and their targets, so it reports that it
        /// cannot cause a knockout.
        /// </summary>
        public override bool PossibleToCauseKnockoutWithModification()
        {
            return false;
        }

    }
}
