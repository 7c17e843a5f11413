/*
 * Records, for one action, the card entities whose special-condition effect tag is set to a new
 * integer value, and prints those records as indented text. MarkEntityToBeUpdated registers the
 * card with the base class's updated-entity tracking and appends a delta holding the card's
 * address, the tag and the value, so both are recorded together. The parameterless constructors
 * marked JsonConstructor let Newtonsoft.Json rebuild the modification and its deltas from
 * serialized form.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
namespace MatchLogic
{
    [System.Serializable]
    public class ModifySpecialConditionModification : ActionModification
    {
        [JsonProperty]
        public List<ModifySpecialConditionDelta> ModifySpecialConditionDeltas = new List<ModifySpecialConditionDelta>();

        [JsonConstructor]
        public ModifySpecialConditionModification()
        {
            
        }

        /// <summary>
        /// Each call appends a new delta, so marking the same card twice leaves two deltas in the
        /// list, in call order.
        /// </summary>
        internal void MarkEntityToBeUpdated(
            CardEntity cardEntity,
            CardAddress cardAddress,
            SpecialConditionEffect.EffectTag modifySpecialConditionEnumType, 
            int newSpecialConditionValue)
        {
            AddUpdatedEntity(cardEntity);
            ModifySpecialConditionDeltas.Add(new ModifySpecialConditionDelta(cardAddress, modifySpecialConditionEnumType, newSpecialConditionValue));
        }

        /// <summary>
        /// Returns an empty string when there are no deltas; otherwise it writes a header, then an
        /// index line and one block for each delta, trimming each block and putting a tab after
        /// every internal newline so the block sits indented under its index line.
        /// </summary>
        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            var sb = new System.Text.StringBuilder();
            if (ModifySpecialConditionDeltas.Count > 0)
            {
                sb.AppendLine("RemoveStatusEffectDeltas:");
                for (var index = 0; index < ModifySpecialConditionDeltas.Count; index++)
                {
                    sb.AppendLine("-RemoveStatusEffectDelta " + index + "-");
                    sb.AppendLine("\t" + ModifySpecialConditionDeltas[index].Print(board, verbose).Trim().Replace("\n", "\n\t"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Always returns false, whatever the deltas hold.
        /// </summary>
        public override bool PossibleToCauseKnockoutWithModification()
        {
            return false;
        }

        [System.Serializable]
        public class ModifySpecialConditionDelta
        {
            [JsonProperty]
            public CardAddress cardAddress;
            /// <summary>
            /// DefaultValue tells Newtonsoft.Json that None is this field's default, which matters
            /// only under DefaultValueHandling settings that skip or fill in defaults.
            /// </summary>
            [JsonProperty] 
            [DefaultValue(SpecialConditionEffect.EffectTag.None)] 
            public SpecialConditionEffect.EffectTag modifySpecialConditionEnumType;
            [JsonProperty]
            public int specialConditionValue;

            [JsonConstructor]
            public ModifySpecialConditionDelta()
            {
                
            }

            public ModifySpecialConditionDelta(CardAddress cardAddress, 
                SpecialConditionEffect.EffectTag modifySpecialConditionEnumType, int specialConditionValue)
            {
                this.cardAddress = cardAddress;
                this.modifySpecialConditionEnumType = modifySpecialConditionEnumType;
                this.specialConditionValue = specialConditionValue;
            }

            /// <summary>
            /// The name line appears only when the board lookup yields a CardEntity, and the ID
            /// line only when verbose; the final line has no trailing newline, so the caller's Trim
            /// and Replace leave no empty tabbed line.
            /// </summary>
            public string Print(MatchBoard board, bool verbose)
            {
                var entity = board.GetEntityByID(cardAddress.entityID);
                var cardName = "";
                if (entity is CardEntity castedEntity)
                {
                    cardName = "CardName: " + castedEntity.cardName + " (" + castedEntity.cardSourceID + ")\n";
                }
                return cardName +
                       (verbose ? "EntityID: " + cardAddress.entityID + "\n" : string.Empty) +
                       $"ModifySpecialConditionEnumType: {modifySpecialConditionEnumType}\n" +
                       $"SpecialConditionValue: {specialConditionValue}";
            }
        }
    }
}
