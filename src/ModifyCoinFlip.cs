/*
 * Status effect that changes coin flips, chosen by tag, and carries target conditions separate
 * from the base affectConditions. GetIntValue resolves numberOfAttempts for the owner.
 * IsPositiveEffect marks only a forced Tails outcome as harmful. The two ITargetedEffect-side
 * methods either copy targetConditions out or test them against an entity through MatchUtils.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class ModifyCoinFlip : StatusEffect, ITargetedEffect
    {
        public enum EffectTag
        {
            None,
            PlayerChoice,
            AllowReattempt,
            TreatFlipsAsOutcome
        }

        [JsonProperty]
        public List<ConditionalVariable> targetConditions = new List<ConditionalVariable>();
        
        /// <summary>
        /// With no initializer, a fresh instance starts at None, not the attributed PlayerChoice,
        /// until JSON sets it.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.PlayerChoice)]
        public EffectTag effectTag;

        [JsonProperty]
        public StringVariableTotal playersChoice = new StringVariableTotal();

        /// <summary>
        /// Read only with the TreatFlipsAsOutcome tag in IsPositiveEffect.
        /// </summary>
        [JsonProperty]
        [DefaultValue(CoinFlipOutcome.NONE)]
        public CoinFlipOutcome treatFlipAsOutcome;

        [JsonProperty]
        public StringVariableTotal treatFlipAsOutcomeLocString = new StringVariableTotal();

        [JsonProperty]
        public NumberVariableTotal treatFlipAsOutcomeMessageDuration = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal numberOfAttempts = new NumberVariableTotal();

        [JsonProperty]
        public bool removedAfterUse;

        [JsonConstructor]
        public ModifyCoinFlip() { }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }

        public override int GetIntValue( MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state )
        {
            // A null numberOfAttempts gives zero instead of an exception.
            if ( numberOfAttempts == null )
            {
                return 0;
            }

            return numberOfAttempts.GetValue( statusEffectOwner, state );
        }

        public override string PrintInheritor( bool verbose )
        {
            return $"EffectTag: {effectTag}";
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override bool IsPositiveEffect()
        {
            // Only TreatFlipsAsOutcome combined with Tails is negative. Every other tag, or that
            // tag with any other outcome, stays positive, so the inherited IsNegativeEffect is
            // true only in this one case.
            if ( effectTag == EffectTag.TreatFlipsAsOutcome && treatFlipAsOutcome == CoinFlipOutcome.Tails )
            {
                return false;
            }

            return true;
        }

        public void GetTargetConditions( List<ConditionalVariable> listCopyConditions )
        {
            // Clearing first lets the caller reuse one buffer. The list receives the same
            // ConditionalVariable references, not copies, so editing them changes this effect's
            // conditions.
            listCopyConditions.Clear();
            listCopyConditions.AddRange( targetConditions );
        }

        internal bool IsTargetAffected( MatchEntity selfEntity, StateInformation stateInformation )
        {
            // Tests targetConditions, not the base affectConditions that SatisfiesAffectConditions
            // uses.
            return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, targetConditions);
        }
    }
}
