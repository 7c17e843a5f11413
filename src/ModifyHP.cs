using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Status effect that changes an entity's HP, either by a relative amount or, per its tag, by
    /// setting the total.
    /// </summary>
    [Serializable]
    public class ModifyHP : StatusEffect
    {
        /// <summary>
        /// Can be set to EffectTag.ModifyHP (1) or EffectTag.SetHp (2).
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.ModifyHP)]
        public EffectTag effectTag;

        /// <summary>
        /// Sets the value of the HP setting, typically when EffectTag.ModifyHP is set.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal modifyHPValue = new NumberVariableTotal();

        [JsonConstructor]
        public ModifyHP() { }

        public enum EffectTag
        {
            /// <summary>
            /// Default value if no value is specified.
            /// </summary>
            None,
            /// <summary>
            /// Uses the value as a temporary or persistent modification to the HP. Temporary if between turns (daldedor checkup), persistent if present during attacks.
            /// </summary>
            ModifyHP,
            /// <summary>
            /// Uses the value to set the total HP value. Not yet supported, use IntCustomFunction.
            /// </summary>
            SetHp
        }

        public override int GetEffectEnumValue()
        {
            // The cast yields the declared position of the tag, so None is 0, ModifyHP is 1 and
            // SetHp is 2; reordering the enum changes the stored and compared numbers.
            return (int)effectTag;
        }

        public override int GetIntValue(MatchEntity origin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // A null modifyHPValue, or a null result from it, gives 0, so a missing value means no
            // HP change.
            var value = modifyHPValue?.GetValue(statusEffectOwner, state);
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
