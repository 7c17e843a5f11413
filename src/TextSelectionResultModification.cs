/*
 * Records the localisation ID a player picked in a text selection, and the selection type, on top
 * of the base selection result. The setters are private, so values come only from the constructor
 * or from deserialization.
 */
using Newtonsoft.Json;

namespace MatchLogic
{
    [System.Serializable]
    public class TextSelectionResultModification : SelectionResultModification
    {
        [JsonConstructor]
        public TextSelectionResultModification() {}

        public TextSelectionResultModification(string selectedLocId, TextSelection.SelectionType selectionType, PlayerNumber selectingPlayer, string actionGuid, string actionOriginEntityId, string actionProcessId, string subActionProcessId) : base(selectingPlayer, actionGuid, actionOriginEntityId, actionProcessId, subActionProcessId)
        {
            this.SelectionType = selectionType;
            this.SelectedLocId = selectedLocId;
        }

        [JsonProperty]
        public string SelectedLocId { get; private set; }

        [JsonProperty]
        public TextSelection.SelectionType SelectionType { get; private set; }
    }
}
