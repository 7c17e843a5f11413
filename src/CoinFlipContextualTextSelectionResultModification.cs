using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// Holds the updated game state for the immediate textbox result from TextSelection.  
    /// Contains contextual data for the create text box options logic.
    /// </summary>
    [System.Serializable]
    public class CoinFlipContextualTextSelectionResultModification : TextSelectionResultModification
    {
        /// <summary>
        /// The status effect that offered the current reflip choice, carried so the follow-up text
        /// box options can be built from it.
        /// </summary>
        [JsonProperty] public AppliedStatusEffect CurrentReflipChoiceEffectSource { get; private set; }

        [JsonConstructor]
        public CoinFlipContextualTextSelectionResultModification() { }
        public CoinFlipContextualTextSelectionResultModification(AppliedStatusEffect currentReflipChoiceEffectSource, string selectedLocId, TextSelection.SelectionType selectionType, PlayerNumber selectingPlayer, string actionGuid, string actionOriginEntityId, string actionProcessId, string subActionProcessId)
            : base(selectedLocId, selectionType, selectingPlayer, actionGuid, actionOriginEntityId ,actionProcessId, subActionProcessId)
        {
            CurrentReflipChoiceEffectSource = currentReflipChoiceEffectSource;
        }
    }
}
