using System;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// Contains the context around ending the turn.
    /// </summary>
    [Serializable]
    public class EndTurnContext
    {
        [JsonProperty]
        public EndTurnReason Reason { get; private set; }

        [JsonConstructor]
        public EndTurnContext()
        {
        }

        /// <summary>
        /// Used when the reason is known; the Json constructor leaves Reason at its default until
        /// deserialization sets it.
        /// </summary>
        public EndTurnContext(EndTurnReason reason)
        {
            Reason = reason;
        }
    }
}
