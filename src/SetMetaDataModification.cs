/*
 * Records metadata values set on entities: one delta per call, each holding the card address, key,
 * value, duration and whether the card was already revealed. Each delta also registers its entity
 * as updated. Privatize masks the IDs of deltas on hidden cards for a given viewer. Printing lists
 * the deltas in order. The modification never reports a possible knockout.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace MatchLogic
{
    [Serializable]
    public class SetMetaDataModification : ActionModification
    {
        [JsonProperty] public List<SetMetaDataDelta> setMetaDataDeltas = new List<SetMetaDataDelta>();

        [Serializable]
        public class SetMetaDataDelta
        {
            [JsonProperty] public CardAddress cardAddress;
            [JsonProperty, DefaultValue(MetaDataKey.GameCurrentPlayer)] public MetaDataKey metaDataKey;
            /// <summary>
            /// Typed as object, so the value's real type is whatever the caller passed.
            /// </summary>
            [JsonProperty] public object value;
            [JsonProperty, DefaultValue(PlayerDuration.UntilCanceled)] public PlayerDuration duration = PlayerDuration.UntilCanceled;
            [JsonProperty] public bool isRevealed;
            public string Print(bool verbose)
            {
                // Duration is printed only in verbose mode or when it differs from UntilCanceled.
                return $"{(verbose ? $"EntityID: {cardAddress.entityID}\n" : string.Empty)}" +
                       $"MetaDataKey: {metaDataKey}\n" +
                       $"Value: {value}" +
                       $"{(verbose || duration != PlayerDuration.UntilCanceled ? $"\nDuration: {duration}" : string.Empty )}";
            }
        }

        [JsonConstructor]
        public SetMetaDataModification()
        {
            
        } 

        public SetMetaDataModification(
            MatchAction modificationAction, 
            MatchEntity modificationOrigin, 
            string actionProcessID,
            string subActionProcessID)
            : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID)
        {
           
        }

        public void AddMetaDataDelta(
            MatchEntity entity, 
            MetaDataKey metaDataKey,
            object value, 
            PlayerDuration duration, 
            StateInformation stateInformation)
        {
            // The entity is registered as updated before its delta is added; Privatize may remove
            // it again.
            AddUpdatedEntity(entity);
            setMetaDataDeltas.Add(new SetMetaDataDelta()
            {
                cardAddress = new CardAddress(entity, stateInformation),
                metaDataKey = metaDataKey,
                value = value,
                duration = duration,
                isRevealed = entity.HasMetaData(MetaDataKey.CardIsRevealed)
            });
        }
    

        public override void Privatize(bool p1InSetup, bool p2InSetup, bool isPlayer1, List<MatchEntity> entitiesToUpdate, List<string> hiddenEffects)
        {
            // Deltas on the Player1, Player2 or Board positions, and any delta whose key is
            // CardIsRevealed, are never masked. Otherwise a delta is masked if its card is in a
            // prize or deck position and was not revealed, or if it belongs to the other player
            // and is either in hand or any player is in setup. For example, a Player 2 hand card
            // seen by Player 1 is masked, while a revealed card in Player 1's own prizes outside
            // setup is not.
            foreach (var delta in setMetaDataDeltas)
            {
                if (delta.cardAddress.pos != BoardPos.Player1 &&
                    delta.cardAddress.pos != BoardPos.Player2 &&
                    delta.cardAddress.pos != BoardPos.Board &&
                    delta.metaDataKey != MetaDataKey.CardIsRevealed)
                {
                    // card hidden from either player while we're still in setup
                    if ((MatchUtils.IsPrizeOrDeck(delta.cardAddress.pos) && !delta.isRevealed) ||
                        (MatchUtils.IsPlayer1Pos(delta.cardAddress.pos) != isPlayer1 && 
                        (MatchUtils.IsHand(delta.cardAddress.pos) || p1InSetup || p2InSetup)))
                    {
                        RemoveUpdatedEntity(delta.cardAddress.entityID);
                        delta.cardAddress.PrivatizeID();
                    }
                }
            }
        }

        public override string PrintInheritor(MatchBoard board, bool verbose)
        {
            StringBuilder sb = new StringBuilder();
            if (setMetaDataDeltas.Count > 0)
            {
                sb.AppendLine("SetMetaDataDeltas:");
                for (int i = 0; i < setMetaDataDeltas.Count; i++)
                {
                    sb.AppendLine($"-SetMetaDataDelta {i}-");
                    sb.AppendLine($"\t{setMetaDataDeltas[i].Print(verbose).Trim().Replace("\n", "\n\t")}");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Metadata changes are never treated as able to knock out an entity.
        /// </summary>
        public override bool PossibleToCauseKnockoutWithModification()
        {
            return false;
        }
    }
}
