using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace MatchLogic
{
    /// <summary>
    /// Status effect used to modify a special condition.
    /// </summary>
    [Serializable]
    public class ModifySpecialConditions : StatusEffect
    {
        /// <summary>
        /// Determines what exactly should be supported. Default value is EffectTag.MoveSpecialConditions. See enum for details.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.MoveSpecialConditions)]
        public EffectTag effectTag;

        /// <summary>
        /// Applies if the EffectTag is ModifyPoisonValue, ModifyBurnValue, ModifySleepValue or ModifyCOnfuseValue. Use it to modify the status value of the associated special condition.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal strengthenAmount = new NumberVariableTotal();

        /// <summary>
        /// Contains the cards from which special conditions should be moved or copied.
        /// </summary>
        [JsonProperty]
        public EntityGrouping fromEntities = new EntityGrouping();

        /// <summary>
        /// Contains the cards to which special conditions should be moved or copied.
        /// </summary>
        [JsonProperty]
        public EntityGrouping toEntities = new EntityGrouping();

        /// <summary>
        /// The special conditions the effect applies to.
        /// </summary>
        [JsonProperty]
        public List<SpecialConditionEffect.EffectTag> validSpecialConditions = new List<SpecialConditionEffect.EffectTag>();

        /// <summary>
        /// Enum specifying the rules for moving special conditions.See the enum for details.
        /// </summary>
        public enum EffectTag
        {
            /// <summary>
            /// Default value if nothing is specified.
            /// </summary>
            None = 0,
            /// <summary>
            /// When getting a poison special condition, the associated value is set to the one specified.
            /// </summary>
            SetPoisonValue = 1,
            /// <summary>
            /// When getting a burn special condition, the associated value is set to the one specified.
            /// </summary>
            SetBurnValue = 2,
            /// <summary>
            /// When getting a sleep special condition, the associated value is set to the one specified.
            /// </summary>
            SetSleepValue = 4,
            /// <summary>
            /// Allows the source entities' special conditions to be moved (transferred) to the target entities.
            /// </summary>
            MoveSpecialConditions = 3,
            /// <summary>
            /// When getting a poison special condition, the associated value is modified by the one specified.
            /// </summary>
            ModifyPoisonValue = 7,
            /// <summary>
            /// When getting a burn special condition, the associated value is modified by the one specified.
            /// </summary>
            ModifyBurnValue = 8,
            /// <summary>
            /// When getting a sleep special condition, the associated value is modified by the one specified.
            /// </summary>
            ModifySleepValue = 9,
            /// <summary>
            /// Blocks burn special condition from recovering by itself.
            /// </summary>
            BlockBurnRecoveryDuringCheckup = 5,
            /// <summary>
            /// When getting a confuse special condition, the associated value is modified by the one specified.
            /// </summary>
            ModifyConfuseValue = 11,
            /// <summary>
            /// When getting a confuse special condition, the associated value is set to the one specified.
            /// </summary>
            SetConfuseValue = 10,
        }

        [JsonConstructor]
        public ModifySpecialConditions()
        {
            // Several special condition effects may stack, such as a poison modifier alongside a
            // burn modifier.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            // The enum has explicit values that are not in declaration order
            // (MoveSpecialConditions is 3, SetSleepValue is 4), so the number comes from the
            // assigned value and must never be renumbered.
            return (int)effectTag;
        }
        /// <summary>
        /// True only when this effect's tag is the Set tag for the given condition, for example
        /// Poison with SetPoisonValue. Conditions outside the four listed, such as paralysis,
        /// always return false.
        /// </summary>
        public bool IsSetSpecialCondition(SpecialConditionEffect.EffectTag specialEffectTag)
        {
            bool executeEffect = false;
            switch (specialEffectTag)
            {
                case SpecialConditionEffect.EffectTag.Sleep:
                    executeEffect = this.effectTag == ModifySpecialConditions.EffectTag.SetSleepValue;
                    break;
                case SpecialConditionEffect.EffectTag.Poison:
                    executeEffect = this.effectTag == ModifySpecialConditions.EffectTag.SetPoisonValue;
                    break;
                case SpecialConditionEffect.EffectTag.Burn:
                    executeEffect = this.effectTag == ModifySpecialConditions.EffectTag.SetBurnValue;
                    break;
                case SpecialConditionEffect.EffectTag.Confuse:
                    executeEffect = this.effectTag == ModifySpecialConditions.EffectTag.SetConfuseValue;
                    break;
            }
            return executeEffect;
        }

        /// <summary>
        /// Same check for the Modify tags, for example Burn with ModifyBurnValue; a Set tag for the
        /// same condition returns false here.
        /// </summary>
        public bool IsModifySpecialCondition(SpecialConditionEffect.EffectTag specialEffectTag)
        {
            bool executeEffect = false;
            switch (specialEffectTag)
            {
                case SpecialConditionEffect.EffectTag.Sleep:
                    executeEffect = this.effectTag == ModifySpecialConditions.EffectTag.ModifySleepValue;
                    break;
                case SpecialConditionEffect.EffectTag.Poison:
                    executeEffect = this.effectTag == ModifySpecialConditions.EffectTag.ModifyPoisonValue;
                    break;
                case SpecialConditionEffect.EffectTag.Burn:
                    executeEffect = this.effectTag == ModifySpecialConditions.EffectTag.ModifyBurnValue;
                    break;
                case SpecialConditionEffect.EffectTag.Confuse:
                    executeEffect = this.effectTag == ModifySpecialConditions.EffectTag.ModifyConfuseValue;
                    break;
            }
            return executeEffect;
        }


        public override int GetIntValue(MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // Null gives 0, so a Modify tag without an amount leaves the condition's value
            // unchanged.
            var value = strengthenAmount?.GetValue(statusEffectOwner, state);
            return value ?? 0;
        }

        public override string PrintInheritor(bool verbose)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"EffectTag: {effectTag}");
            if (this.validSpecialConditions.Count > 0)
            {
                sb.AppendLine("ValidSpecialConditions:");
                foreach (var card in validSpecialConditions)
                {
                    sb.AppendLine("\t" + card.ToString());
                }
            }
            sb.AppendLine("FromEntities:");
            // Nested print output is trimmed and each new line is tabbed, so a multi-line grouping
            // stays indented under its heading.
            sb.AppendLine("\t" + fromEntities.Print(verbose).Trim().Replace("\n", "\n\t"));
            sb.AppendLine("ToEntities:");
            sb.AppendLine("\t" + toEntities.Print(verbose).Trim().Replace("\n", "\n\t"));
            return sb.ToString();
        }
        public override List<Tuple<string, string>> GetLocParams()
        {
            var listTuples = new List<Tuple<string, string>>();
            return listTuples;
        }
    }
}
