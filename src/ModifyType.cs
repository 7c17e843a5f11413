using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace MatchLogic
{
    /// <summary>
    /// Status effect used to modify an entity's types.
    /// </summary>
    public class ModifyType : StatusEffect
    {
        /// <summary>
        /// Determines what exactly should be supported. Default value is EffectTag.ModifyType. See enum for details.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.ModifyType)]
        public EffectTag effectTag;

        /// <summary>
        /// A List of types that apply for relevant EffectTags (e.g. ModifyType, SetType, ...)
        /// </summary>
        [JsonProperty]
        public List<EnergyType> cardTyping = new List<EnergyType>();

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
            /// Adds the specified types. If already present, there is no effect.
            /// </summary>
            ModifyType,
            /// <summary>
            /// Sets the types to be the specified types.
            /// </summary>
            SetType,
            /// <summary>
            /// Removes the specified types. If missing, there is no effect.
            /// </summary>
            RemoveType,
        }
        [JsonConstructor]
        public ModifyType()
        {
            // Several type effects may stack, for example adding one type and removing another.
            allowMultipleOfEffect = true;
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }
        public override string PrintInheritor(bool verbose)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"EffectTag: {effectTag}");
            if (this.cardTyping.Count > 0)
            {
                sb.AppendLine("CardTyping:");
                foreach (var card in cardTyping)
                {
                    sb.AppendLine("\t" + card.ToString());
                }
            }
            return sb.ToString();
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            var listTuples = new List<Tuple<string, string>>();

            // Builds a bracketed list, each type only once, in first-seen order. For example Fire,
            // Water, Fire gives "[Fire][Water]", which is lowercased below to "[fire][water]".
            var cardsGrouped = "";

            foreach (var card in cardTyping)
            {
                var mainCard = "[" + card.ToString() + "]";
                // The substring check drops repeated types. An empty cardTyping gives an empty
                // string.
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
