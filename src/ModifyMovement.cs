using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Status effect used to modify an entity's movement.
    /// </summary>
    [Serializable]
    public class ModifyMovement : StatusEffect, ITargetedEffect
    {
        /// <summary>
        /// Determines what exactly should be supported. Default value is EffectTag.ReturnToHand. See enum for details.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.ReturnToHand)]
        public EffectTag effectTag;


        /// <summary>
        /// Inside its subgroup TargetEntities the status effect will only be assigned to entities matching the given entityConditions.
        /// </summary>
        [JsonProperty]
        public List<ConditionalVariable> targetConditions = new List<ConditionalVariable>();

        /// <summary>
        /// Coin-flip settings read together: coinsToFlip coins are flipped and amountRequired of
        /// them must show requiredCoinFlipOutcome.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal coinsToFlip = new NumberVariableTotal();
        [JsonProperty]
        public NumberVariableTotal amountRequired = new NumberVariableTotal();
        [JsonProperty]
        public CoinFlipOutcome requiredCoinFlipOutcome;
        /// <summary>
        /// Positions the movement may not go to, and the position to move to instead.
        /// </summary>
        [JsonProperty]
        public List<EntityPosition> blockedPositions = new List<EntityPosition>();
        [JsonProperty]
        public EntityPosition moveToPos;

        /// <summary>
        /// When true, the move is not counted as a prize card taken.
        /// </summary>
        [JsonProperty]
        public bool ignorePrizeCardsTakenTracking;

        /// <summary>
        /// Enum specifying the status effect type. See the enum for details.
        /// </summary>
        public enum EffectTag
        {
            /// <summary>
            /// Default value if no value is specified.
            /// </summary>
            None,
            /// <summary>
            /// Moves the targeted card to the hand.
            /// </summary>
            ReturnToHand,
            /// <summary>
            /// Sends the targeted card to the lost zone.
            /// </summary>
            SendToLostZone,
            /// <summary>
            /// Prevents an entity from moving.
            /// </summary>
            BlockMovement,
            /// <summary>
            /// Prize cards can be moved to specific locations.
            /// </summary>
            PrizeMoveToLocation,
            /// <summary>
            /// Redirects attachments to another location.
            /// </summary>
            AttachmentRedirect,
            /// <summary>
            /// Redirects the cards discarded when retreating.
            /// </summary>
            RetreatDiscardRedirect
        }
        [JsonConstructor]
        public ModifyMovement()
        {
            // Several movement effects may sit on one entity at once, for example one blocking
            // movement and one redirecting attachments.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override string GetStrValue(MatchEntity origin, MatchEntity receiveTarget, StateInformation state)
        {
            return effectTag.ToString();
        }

        public override string PrintInheritor(bool verbose)
        {
            return $"EffectTag: {effectTag}";
        }
        public override List<Tuple<string, string>> GetLocParams()
        {
            var listTuples = new List<Tuple<string, string>>();
            return listTuples;
        }
        public void GetTargetConditions(List<ConditionalVariable> listCopyConditions)
        {
            // The caller's list is cleared first, so it ends holding exactly this effect's
            // conditions and nothing left over from an earlier call.
            listCopyConditions.Clear();
            listCopyConditions.AddRange(this.targetConditions);
        }

        /// <summary>
        /// Simple shortcut for this common piece of work.
        /// </summary>
        internal bool IsTargetAffected(MatchEntity selfEntity, StateInformation stateInformation)
        {
            // With an empty targetConditions list the result depends on how
            // AllConditionalVariablesPassed treats no conditions.
            return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, targetConditions);
        }
    }
}
