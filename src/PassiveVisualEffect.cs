using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Status effect that serves a visual utility.
    /// </summary>
    [Serializable]
    public class PassiveVisualEffect : StatusEffect
    {
        /// <summary>
        /// Determines whether the effect is treated as triggered.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.TriggeredEffect)]
        public EffectTag effectTag;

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
            /// Marks the effect as triggered.
            /// </summary>
            TriggeredEffect   // 1
        }
        [JsonConstructor]
        public PassiveVisualEffect()
        {
            // Every instance starts with its visuals hidden from the client; this runs before
            // deserialization fills the fields.
            hideVisualsFromClient = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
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
