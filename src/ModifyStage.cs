using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Status effect used to modify an entity's stage.
    /// </summary>
    public class ModifyStage : StatusEffect, ITargetedEffect
    {
        /// <summary>
        /// Determines what exactly should be supported. Default value is EffectTag.SetCardStage. See enum for details.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.SetCardStage)]
        public EffectTag effectTag;

        /// <summary>
        /// The card stage to use for the modification.
        /// </summary>
        [JsonProperty]
        public CardStage newCardStage;

        /// <summary>
        /// Inside its subgroup TargetEntities the status effect will only be assigned to entities matching the given entityConditions.
        /// </summary>
        [JsonProperty]
        public List<ConditionalVariable> targetConditions = new List<ConditionalVariable>();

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
            /// Modify the current card's stage. Example use would be devolving something, or changing the evolution target of this pokémon (at least during an attack).
            /// </summary>
            SetCardStage,
        }

        /// <summary>
        /// Status effect that sets a new card stage, only on entities that pass targetConditions.
        /// </summary>
        [JsonConstructor]
        public ModifyStage()
        {
        }

        public override int GetEffectEnumValue()
        {
            // The tag has only None (0) and SetCardStage (1).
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
        public void GetTargetConditions(List<ConditionalVariable> listCopyConditions)
        {
            // The list is replaced, not appended to, so callers may reuse one buffer across
            // effects.
            listCopyConditions.Clear();
            listCopyConditions.AddRange(this.targetConditions);
        }
    }
}
