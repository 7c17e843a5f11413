using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace MatchLogic
{
    /// <summary>
    /// Status effect used to modify an entity's resistance or weakness, including their values and types.
    /// </summary>
    [Serializable]
    public class ModifyWeaknessResistance : StatusEffect
    {
        /// <summary>
        /// Determines what exactly should be supported. Default value is EffectTag.ModifyWeaknessValue. See enum for details.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.ModifyWeaknessValue)]
        public EffectTag effectTag;

        /// <summary>
        /// A List of types that apply for relevant EffectTags (e.g. AddWeaknessType, RemoveWeaknessType, etc.)
        /// </summary>
        [JsonProperty]
        public List<EnergyType> energyTypes = new List<EnergyType>();

        /// <summary>
        /// Determines whether the effect should be active if the entity having this status effect is the target of an attack.
        /// </summary>
        [JsonProperty]
        public bool activeForIncomingActions;

        /// <summary>
        /// Determines whether the effect should be active if entity having this status effect is the source of an attack.
        /// </summary>
        [JsonProperty]
        public bool activeForOutgoingActions;

        /// <summary>
        /// Applies if the EffectTag is ModifyResistanceValue or ModifyWeaknessValue. Use it to change the weakness/resistance bonus.
        /// </summary>
        [JsonProperty]
        public NumberVariableTotal setValueTo = new NumberVariableTotal();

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
            /// Modify the resistance value by the provided value. Temporary (test-case use, typically once per attack) or persistent (while the effect is in place).
            /// </summary>
            ModifyResistanceValue,
            /// <summary>
            /// Modify the weakness value by the provided value. Temporary (test-case use, typically once per attack) or persistent (while the effect is in place).
            /// </summary>
            ModifyWeaknessValue,
            /// <summary>
            /// Adds an energy type to those able to attack this entity. Temporary (test-case use, typically once per attack) or persistent (while the effect is in place).
            /// </summary>
            AddWeaknessType,
            /// <summary>
            /// Adds an energy's resistance value to those able to be used to restrict attacks. Temporary (test-case use, typically once per attack) or persistent (while the effect is in place).
            /// </summary>
            AddResistanceType,
            /// <summary>
            /// Sets an energy to be the sole energy type able to attack this entity. Temporary (test-case use, typically once per attack) or persistent (while the effect is in place).
            /// </summary>
            SetWeaknessType,
            /// <summary>
            /// Sets an energy to be the sole value able to restrict attacks. Temporary (test-case use, typically once per attack) or persistent (while the effect is in place).
            /// </summary>
            SetResistanceType,
            /// <summary>
            /// Deletes an energy type from those able to attack this entity. Temporary (test-case use, typically once per attack) or persistent (while the effect is in place).
            /// </summary>
            RemoveWeaknessType,
            /// <summary>
            /// Deletes an energy from being counted for resistance calculations against this entity.  Temporary (test-case use, typically once per attack) or persistent (while the effect is in place).
            /// </summary>
            RemoveResistanceType,
            /// <summary>
            /// Prevents an entity from being able to be attacked by a specific energy type. Temporary (test-case use, typically once per attack) or persistent (while the effect is in place).
            /// </summary>
            IgnoreWeaknessType,
            /// <summary>
            /// Prevents a specific type of energy from being counted as part of this entity's resistance.  Temporary (test-case use, typically once per attack) or persistent (while the effect is in place).
            /// </summary>
            IgnoreResistanceType,
            /// <summary>
            /// Allow the entity having the status effect to inherit its current weakness value from the provided CustomIntStaticFunction.
            /// </summary>
            InheritWeaknessValue,
            /// <summary>
            /// Allow the entity having the status effect to inherit its current resistance value from the provided CustomIntStaticFunction.
            /// </summary>
            InheritResistanceValue,
            /// <summary>
            /// Allow the entity having the status effect to inherit both its current resistance and weakness values from the provided CustomIntStaticFunction.
            /// </summary>
            InheritWeaknessResistanceValues,
        }
        [JsonConstructor]
        public ModifyWeaknessResistance()
        {
            // Several weakness and resistance effects may stack on one entity.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            // Declaration order sets the numbers: ModifyResistanceValue is 1 and
            // InheritWeaknessResistanceValues is 13.
            return (int)effectTag;
        }

        public override int GetIntValue(MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // Null gives 0; only the value-changing tags read this number.
            var value = setValueTo?.GetValue(statusEffectOwner, state);
            return value ?? 0;
        }

        public override string PrintInheritor(bool verbose)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"EffectTag: {effectTag}");
            if (this.energyTypes.Count > 0)
            {
                sb.AppendLine("EnergyTypes:");
                foreach (var card in energyTypes)
                {
                    sb.AppendLine("\t" + card.ToString());
                }
            }
            return sb.ToString();
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            var listTuples = new List<Tuple<string, string>>();

            // Same grouping as in ModifyType: types are bracketed, duplicates dropped, and the
            // result lowercased for the effectenergy token.
            var cardsGrouped = "";

            foreach (var card in energyTypes)
            {
                var mainCard = "[" + card.ToString() + "]";
                if (!cardsGrouped.Contains(mainCard))
                {
                    cardsGrouped += mainCard;
                }
            }

            listTuples.Add(new Tuple<string, string>("effectenergy", cardsGrouped.ToLower()));
            return listTuples;
        }
    }
}
