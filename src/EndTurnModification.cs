/*
 * Carries an EndTurnContext inside an action modification so the end-turn reason is stored and
 * serialised along with it.
 */
using System;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class EndTurnModification : ActionModification
    {
        [JsonProperty]
        public EndTurnContext EndTurnContext { get; private set; }

        [JsonConstructor]
        public EndTurnModification()
        {
        }

        public EndTurnModification(EndTurnContext endEndTurnContext)
        {
            EndTurnContext = endEndTurnContext;
        }
    }
}
