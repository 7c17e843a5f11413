using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Status effect used to modify a card's prize value (1 for normal cards, 2 for "Ex" cards)
    /// </summary>
    [Serializable]
    public class ModifyPrize : StatusEffect, ITargetedEffect
    {

        /// <summary>
        /// Determines what exactly should be supported. Use ModifyPrizeValue (1) to change the prize value or ModifyPlayerPrizesToTake (3) to affect how many prizes a player has to take whenever they take a prize.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.ModifyPrizeValue)]
        public EffectTag effectTag;

        /// <summary>
        /// Only entities matching these conditions are affected.
        /// </summary>
        [JsonProperty]
        public List<ConditionalVariable> targetConditions = new List<ConditionalVariable>();

        /// <summary>
        /// Sets the value of a card's prize value, when the effectTag is ModifPrizeValue and the player's prize value.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal modifyPrizeValue = new NumberVariableTotal();

        /// <summary>
        /// Enum specifying the status effect type. See the enum for details.
        /// </summary>
        public enum EffectTag
        {
            /// <summary>
            /// Default if no value is specified.
            /// </summary>
            None, // 0
            /// <summary>
            /// Use the value to modify a card's prize count. Standard cards are 1, EX cards are 2.
            /// </summary>
            ModifyPrizeValue, // 1

            /// <summary>
            /// Use the value to set a card's prize count.
            /// </summary>
            SetPrizeValue, // 2
            /// <summary>
            /// Use the value to modify how many prizes the player takes whenever they take a prize (temporarily or persistently).
            /// </summary>
            ModifyPlayerPrizesToTake, // 3

        }

        /// <summary>
        /// No allowMultipleOfEffect here, so this keeps the base class setting, unlike the movement
        /// and retreat effects.
        /// </summary>
        [JsonConstructor]
        public ModifyPrize()
        {
        }

        public override int GetEffectEnumValue()
        {
            // The trailing comments on the enum record these numbers; the enum has no explicit
            // values, so they hold only while the order is kept.
            return (int)effectTag;
        }

        public override int GetIntValue(MatchEntity origin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // A null value source gives 0, which also selects the decrease text in
            // GetStatusEffectLocId.
            var value = modifyPrizeValue?.GetValue(statusEffectOwner, state);
            return value ?? 0;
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
            listCopyConditions.Clear();
            listCopyConditions.AddRange(this.targetConditions);
        }
        protected override string GetStatusEffectLocId(int appliedStatusIntValue = 0, string appliedStatusStringValue = "")
        {
            // Only the relative tags get direction-specific text; SetPrizeValue and None use the
            // base id.
            if (this.effectTag == EffectTag.ModifyPrizeValue || this.effectTag == EffectTag.ModifyPlayerPrizesToTake)
            {
                // The sign picks the suffix: +1 gives an id ending in _increase, while -1 and 0
                // both end in _decrease.
                if (appliedStatusIntValue > 0)
                {
                    // The id is lowercased, so the localisation keys must be stored in lowercase.
                    return (this.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(this) + "_increase").ToLower();
                }
                else
                {
                    return (this.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(this) + "_decrease").ToLower();
                }
            }
            return base.GetStatusEffectLocId(appliedStatusIntValue, appliedStatusStringValue);
        }

        /// <summary>
        /// Simple shortcut for this common piece of work.
        /// </summary>
        internal bool IsTargetAffected(MatchEntity selfEntity, StateInformation stateInformation)
        {
            return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, targetConditions);
        }
    }
}
