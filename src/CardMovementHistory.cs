/*
 * Records one card move for JSON: its position before and after, the turn number and the active
 * player's ID.
 */
using Newtonsoft.Json;

namespace MatchLogic
{
    public class CardMovementHistory
    {
        [JsonProperty] public EntityPosition newPosition;
        [JsonProperty] public EntityPosition previousPosition;
        [JsonProperty] public int turnMoved;
        [JsonProperty] public string turnActivePlayerId;

        [JsonConstructor]
        public CardMovementHistory()
        {
        }
    }
}
