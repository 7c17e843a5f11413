/*
 * Abstract base for modifications that report a player's selection, adding the selecting player to
 * the action identifiers held by ActionModification.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;
using System;

namespace MatchLogic
{
    [Serializable]
    public abstract class SelectionResultModification : ActionModification
    {
        /// <summary>
        /// Player1 is the value left in place when an instance is deserialized without this
        /// property.
        /// </summary>
        [JsonProperty] public PlayerNumber SelectingPlayer { get; protected set; } = PlayerNumber.Player1;

        [JsonConstructor]
        public SelectionResultModification()
        {
            
        }

        public SelectionResultModification(PlayerNumber selectingPlayer, string actionGuid, string actionOriginEntityId, string actionProcessId, string subActionProcessId)
            : base(actionGuid, actionOriginEntityId, actionProcessId, subActionProcessId)
        {
            SelectingPlayer = selectingPlayer;
        }
    }
}
