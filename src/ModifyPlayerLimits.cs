using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Status effect that changes a player's limits, such as supporters per turn, bench size,
    /// energy attachments per turn, or granting another turn.
    /// </summary>
    public class ModifyPlayerLimits : StatusEffect
    {
        /// <summary>
        /// Can be set to EffectTag.ModifySupporterLimit (1), EffectTag.SetSupporterLimit (2), EffectTag.ModifyBenchLimit (3), EffectTag.SetBenchLimit (4) and the other values of the enum.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.ModifySupporterLimit)]
        public EffectTag effectTag;

        /// <summary>
        /// Which player's limits the effect applies to.
        /// </summary>
        [JsonProperty]
        public EntityCategoryPlayerSubset firstChoicePlayer;

        /// <summary>
        /// The value used to modify or set the limit.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal modifyLimitValue = new NumberVariableTotal();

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
            /// Temporary or persistent modification to the total limit of how many supporters can be played. Temporary if between turns (pokisonCheckup), persistent if present during attacks.
            /// </summary>
            ModifySupporterLimit,
            /// <summary>
            /// Sets the total limit of supporters that can be played per turn. Not yet supported, use IntCustomFunction.
            /// </summary>
            SetSupporterLimit,
            /// <summary>
            /// Temporary or persistent modification to the total limit of how many pokémon can be played in the ActiveZone's bench. Temporary if between turns (pokisonCheckup), persistent if present during attacks.
            /// </summary>
            ModifyBenchLimit,
            /// <summary>
            /// Sets the total limit of how many pokémon can be played in the ActiveZone's bench. Not yet supported, use IntCustomFunction.
            /// </summary>
            SetBenchLimit,
            /// <summary>
            /// Temporary or persistent modification to the total limit of how many energies can be played per turn. Temporary if between turns (pokisonCheckup), persistent if present during attacks.
            /// </summary>
            ModifyAttachEnergyLimit,
            /// <summary>
            /// Sets the total limit of energies that can be played per turn. Not yet supported, use IntCustomFunction.
            /// </summary>
            SetAttachEnergyLimit,
            /// <summary>
            /// Allows the entity having the status effect to take another turn.
            /// </summary>
            TakeAnotherTurn,

        }

        [JsonConstructor]
        public ModifyPlayerLimits()
        {
        }

        public override int GetEffectEnumValue()
        {
            // Values follow declaration order: ModifySupporterLimit is 1 and TakeAnotherTurn is 7,
            // so new tags must go at the end to keep stored numbers valid.
            return (int)effectTag;
        }

        public override int GetIntValue(MatchEntity origin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // Missing value falls back to 0, which leaves a Modify limit unchanged.
            var value = modifyLimitValue?.GetValue(statusEffectOwner, state);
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
