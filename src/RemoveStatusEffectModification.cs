/*
 * Records status effects removed from entities: one delta per removal, each holding the card
 * address, effect class, enum subtype and application type. Each added removal also registers its
 * entity as updated. Printing lists the deltas in order. The knockout check treats a set made up
 * only of ModifyHP removals as able to cause a knockout.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MatchLogic
{
    [Serializable]
    public class RemoveStatusEffectModification : ActionModification
    {
        [JsonProperty] public List<RemoveStatusEffectDelta> RemoveStatusEffectDeltas = new List<RemoveStatusEffectDelta>();

        [JsonConstructor]
        public RemoveStatusEffectModification()
        {

        }

        /// <summary>
        /// The null-conditional access lets a null action or origin pass through as a null GUID or
        /// entity ID instead of throwing; the origin position is fixed to BoardPos.NONE.
        /// </summary>
        public RemoveStatusEffectModification(MatchAction modificationAction, MatchEntity modificationOrigin, string actionProcessID, string subActionProcessID)
            : base(modificationAction?.actionGuid, modificationOrigin?.entityID, actionProcessID, subActionProcessID, BoardPos.NONE)
        {
        }

        /// <summary>
        /// The entity is marked updated before the delta is appended, so every delta has a matching
        /// updated-entity entry.
        /// </summary>
        public void AddRemoveStatusEffect(MatchEntity entity,
                                StatusEffectKey statusEffectClass,
                                int statusEffectEnumType,
                                StatusEffectApplicationType originActionType,
                                StateInformation stateInformation)
        {
            AddUpdatedEntity(entity);
            RemoveStatusEffectDeltas.Add(new RemoveStatusEffectDelta(entity, statusEffectClass, statusEffectEnumType, originActionType, stateInformation));
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            var sb = new StringBuilder();
            // With no deltas the method returns an empty string rather than a bare header.
            if (RemoveStatusEffectDeltas.Count > 0)
            {
                sb.AppendLine("RemoveStatusEffectDeltas:");
                for (int i = 0; i < RemoveStatusEffectDeltas.Count; i++)
                {
                    sb.AppendLine($"-RemoveStatusEffectDelta {i}-");
                    sb.AppendLine($"\t{RemoveStatusEffectDeltas[i].Print(board, verbose).Trim().Replace("\n", "\n\t")}");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns true only when every delta removes ModifyHP. An empty list also returns true,
        /// because Any finds nothing. One ModifyDamage removal in a list of three makes the result
        /// false.
        /// </summary>
        public override bool PossibleToCauseKnockoutWithModification()
        {
            bool hasRemovedOtherThanModifyHP = RemoveStatusEffectDeltas.Any(delta => delta.statusEffectClass != StatusEffectKey.ModifyHP);
            if (hasRemovedOtherThanModifyHP)
                return false;
            return true;
        }

        [Serializable]
        public class RemoveStatusEffectDelta
        {
            [JsonProperty] public CardAddress cardAddress;
            /// <summary>
            /// DefaultValue documents the value Newtonsoft treats as the default for this field
            /// during serialization.
            /// </summary>
            [JsonProperty, DefaultValue(StatusEffectKey.ModifyDamage)] public StatusEffectKey statusEffectClass;
            [JsonProperty] public int statusEffectEnumType;
            [JsonProperty, DefaultValue(StatusEffectApplicationType.Ability)] public StatusEffectApplicationType originActionType;

            [JsonConstructor]
            public RemoveStatusEffectDelta()
            {

            }

            public RemoveStatusEffectDelta(MatchLogic.MatchEntity entity,
                                    StatusEffectKey statusEffectClass,
                                    int statusEffectEnumType,
                                    StatusEffectApplicationType originActionType,
                                    StateInformation stateInformation)
            {
                // The address is captured from the entity and state at removal time, so later
                // moves of the card do not change it.
                cardAddress = new CardAddress(entity, stateInformation);
                this.originActionType = originActionType;
                this.statusEffectClass = statusEffectClass;
                this.statusEffectEnumType = statusEffectEnumType;
            }

            public string Print(MatchBoard board, bool verbose)
            {
                string cardName = "";
                // The card name is added only when the ID resolves to a CardEntity on the given
                // board; otherwise the output starts at the status-effect lines.
                if (board.GetEntityByID(cardAddress.entityID) is CardEntity card)
                {
                    cardName = $"CardName: {card.cardName} ({card.cardSourceID})\n";
                }
                // Verbose output adds the entity ID and the numeric enum subtype; the class and
                // origin type are always printed.
                return $"{cardName}" +
                       $"{(verbose ? $"EntityID: {cardAddress.entityID}\n" : string.Empty)}" +
                       $"StatusEffectClass: {statusEffectClass}\n" +
                       $"{(verbose ? $"StatusEffectEnumType: {statusEffectEnumType}\n" : string.Empty)}" +
                       $"OriginActionType: {originActionType}";
            }
        }
    }
}
