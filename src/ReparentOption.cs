/*
 * Records one card's pending move between parents: the card's ID, current parent and previous
 * board position are captured from the card, and the destination is filled in later.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace MatchLogic
{
    [System.Serializable]
    public class ReparentOption
    {
        [JsonProperty]
        public string entityID { get; private set; }
        [JsonProperty]
        public string parentEntityID { get; private set; }
        [JsonProperty]
        public string newParentEntityID { get; private set; } = string.Empty;
        [DefaultValue(BoardPos.Player1Active)]
        [JsonProperty]
        public BoardPos prevPos { get; private set; }
        [JsonProperty]
        public bool wasReparented { get; private set; }

        [JsonConstructor]
        public ReparentOption()
        {

        }

        /// <summary>
        /// Any ID, even an empty one, marks the option as reparented. ReparentSelection treats an
        /// empty newParentEntityID as leaving the card where it is.
        /// </summary>
        public void SetNewParentEntityID(string newID)
        {
            newParentEntityID = newID;
            wasReparented = true;
        }

        public ReparentOption(CardEntity cardEntity)
        {
            entityID = cardEntity.entityID;
            parentEntityID = cardEntity.currentParentEntityID;
            prevPos = cardEntity.previousPos;
        }
    }
}
