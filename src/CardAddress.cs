/*
 * Identifies a match entity by ID, board position, index and parent entity, and acts as a
 * JSON-serialized value with equality. IDs beginning with PRIVATE mark hidden cards. Two hidden
 * cards compare and hash by position, index and parent instead of by ID, so hidden cards in
 * different slots stay distinct.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class CardAddress : IEquatable<CardAddress>
    {
        [JsonProperty][DefaultValue(BoardPos.Player1Deck)] public BoardPos pos;
        [JsonProperty] public int index;
        [JsonProperty][DefaultValue("PRIVATE")] public string entityID = "";
        [JsonProperty] public string parentEntityID = "";

        [JsonConstructor]
        public CardAddress()
        {
        }

        /// <summary>
        /// Chains with null state information, which leaves a card's index at -1.
        /// </summary>
        public CardAddress(MatchEntity matchEntity) : this(matchEntity, (StateInformation) null)
        {
        }

        public CardAddress(MatchEntity matchEntity, StateInformation stateInfo) : this(matchEntity, stateInfo?.matchOperation)
        {
        }

        public CardAddress(MatchEntity matchEntity, MatchOperation matchOperation)
        {
            if (matchEntity is CardEntity cardEntity)
            {
                entityID = cardEntity.entityID;
                pos = cardEntity.currentGamePos;
                // The index needs an operation to look up, so without one it is -1. A non-card
                // entity always gets index 0 and keeps an empty parent ID.
                index = matchOperation != null ? MatchUtils.GetCardIndexAtPosition(cardEntity, matchOperation) : -1;
                parentEntityID = cardEntity.currentParentEntityID ?? "";
            }
            else
            {
                entityID = matchEntity.entityID;
                pos = matchEntity.currentPos;
                index = 0;
            }
        }

        public CardAddress(string entityID, BoardPos pos, int index = 0, string parentEntityID = "")
        {
            this.entityID = entityID;
            this.pos = pos;
            this.index = index;
            this.parentEntityID = parentEntityID;
        }

        public void OverwriteID(string replacementID)
        {
            entityID = replacementID;
        }

        /// <summary>
        /// Changes how this address compares and hashes, since both depend on whether the ID starts
        /// with PRIVATE.
        /// </summary>
        public void PrivatizeID()
        {
            entityID = "PRIVATE";
        }

        public bool Equals(CardAddress other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Hidden IDs cannot tell two cards apart, so all three slot fields must agree. For
            // example, PRIVATE at Player1Hand index 2 and PRIVATE at Player1Hand index 3 are not
            // equal.
            if (entityID.StartsWith("PRIVATE") && other.entityID.StartsWith("PRIVATE"))
            {
                return pos == other.pos && index == other.index && parentEntityID == other.parentEntityID;
            }

            return entityID == other.entityID;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((CardAddress) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Follows the same split as Equals. A public ID hashes by the ID alone, and a
                // hidden one combines position, index and parent, so addresses that Equals accepts
                // share a hash. Overflow wraps inside unchecked.
                if (entityID == null || !entityID.StartsWith("PRIVATE"))
                {
                    return entityID != null ? entityID.GetHashCode() : 0;
                }

                var hashCode = (int) pos;
                hashCode = (hashCode * 397) ^ index;
                hashCode = (hashCode * 397) ^ (parentEntityID != null ? parentEntityID.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
    
}
