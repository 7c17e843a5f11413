/*
 * Describes a match event: its type, trigger and target entities, target position, trigger action
 * and causing modification. Entities are held as references for live use and as IDs for JSON.
 * Because the references are not serialized, they stay empty after deserialization until
 * ResetEntities looks them up by ID on a board.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class MatchEvent
    {
        [JsonProperty] [DefaultValue(MatchEventType.DuringEndTurn)] public MatchEventType matchEventType;
        [JsonProperty] public ActionModification causedByModification { get; private set; }

        [JsonProperty] public string triggerEntityID = "";
        [NonSerialized] public MatchEntity triggerEntity;

        [JsonProperty] public bool triggerPlayerIsP1;

        [JsonProperty] public string targetEntityID = "";
        [NonSerialized] public MatchEntity targetEntity;

        [JsonProperty] [DefaultValue(BoardPos.Board)]
        public BoardPos targetPos;

        [JsonProperty] public string triggerActionID = "";

        [JsonProperty] public string copiedActionID = "";
        [JsonProperty] public bool copiedActionMustMeetEnergyReqs;

        [JsonConstructor]
        public MatchEvent()
        {
        }

        public MatchEvent(MatchEventType matchEventType, MatchEntity triggerEntity, MatchEntity triggerPlayer = null,
            MatchEntity targetEntity = null, BoardPos targetPos = BoardPos.NONE, string triggerActionID = "",
            ActionModification causedByModification = null)
        {
            this.matchEventType = matchEventType;

            this.triggerEntity = triggerEntity;
            // With no trigger player given, the event is recorded as not triggered by player 1.
            triggerPlayerIsP1 = triggerPlayer != null && triggerPlayer.isPlayer1;

            this.targetEntity = targetEntity;
            this.targetPos = targetPos;

            this.triggerActionID = triggerActionID;

            // A null trigger or target leaves its ID null, and ResetEntities skips null IDs.
            triggerEntityID = triggerEntity?.entityID;
            targetEntityID = targetEntity?.entityID;

            this.causedByModification = causedByModification;
        }

        public void ResetEntities(MatchBoard workingBoard)
        {
            // An empty ID skips the lookup, so that reference keeps whatever value it already had.
            if (!string.IsNullOrEmpty(triggerEntityID))
            {
                triggerEntity = workingBoard.GetEntityByID(triggerEntityID);
            }

            if (!string.IsNullOrEmpty(targetEntityID))
            {
                targetEntity = workingBoard.GetEntityByID(targetEntityID);
            }
        }
    }
}
