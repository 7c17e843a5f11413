using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Status effect used to modify an entity's retreat.
    /// </summary>
    [Serializable]
    public class ModifyRetreat : StatusEffect
    {

        /// <summary>
        /// Determines what exactly should be supported. See the enum for details.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.ModifyRetreatCost)]
        public EffectTag effectTag;

        /// <summary>
        /// The value used to modify the retreat cost.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal modifyRetreatBy = new NumberVariableTotal();

        /// <summary>
        /// Enum specifying the status effect type. See the enum for details.
        /// </summary>
        public enum EffectTag
        {
            /// <summary>
            /// Default if no value is specified.
            /// </summary>
            None,
            /// <summary>
            /// Modifies the total cost to retreat by the provided value, either temporarily or persistently.
            /// </summary>
            ModifyRetreatCost,
            /// <summary>
            /// Sets the total cost to retreat.
            /// </summary>
            SetRetreat,
            /// <summary>
            /// Blocks retreating entirely.
            /// </summary>
            BlockRetreat,
            /// <summary>
            /// Allow the entity having the status effect to retreat without paying the retreat cost. After a retreat, the status effect needs to be removed.
            /// </summary>
            FreeRetreat,
            /// <summary>
            /// Allow the entity having the status effect to retreat while they have a sleep special condition.
            /// </summary>
            AllowRetreatWhileAsleep,
            /// <summary>
            /// Allow the entity having the status effect to retreat while they have a paralyze special condition.
            /// </summary>
            AllowRetreatWhileParalyze,
            /// <summary>
            /// Allow the entity having the status effect to inherit its current retreat cost value from the provided CustomIntStaticFunction.
            /// </summary>
            InheritRetreatCost,
        }
        [JsonConstructor]
        public ModifyRetreat()
        {

            // Several retreat effects may stack, for example a cost change together with
            // AllowRetreatWhileAsleep.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            // Declaration order sets the numbers: ModifyRetreatCost is 1 and InheritRetreatCost is
            // 7.
            return (int)effectTag;
        }

        public override int GetIntValue(MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // Null gives 0, so a missing amount changes the cost by nothing; tags such as
            // BlockRetreat do not use this value.
            var value = modifyRetreatBy?.GetValue(statusEffectOwner, state);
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
    }
}
