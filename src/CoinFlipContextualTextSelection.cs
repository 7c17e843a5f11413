using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    
    /// <summary>
    /// Text selection that also carries the coin-flip state and the copied action id, so processing
    /// can resume the flip after the selection is pushed onto the match operation.
    /// </summary>
    [System.Serializable]
    public class CoinFlipContextualTextSelection : TextSelection
    {                
        /// <summary>
        /// The current state of the contextual coin flip. This is stored on the selection
        /// as the selection will often be pushed onto the match operation and result in a new
        /// match state for processing. This is a good point to pick up where we left off in our coin flip 
        /// state machine.
        /// <see cref="MatchLogicFlowDocumentation.md#selection-contextual-processing">Selection Contextual Processing</see>
        /// </summary>        
        [JsonProperty]
        public CoinFlipState FlipState;
        [JsonProperty]
        public string CopiedActionGuid;

        /// <inheritdoc />
        [JsonConstructor]
        public CoinFlipContextualTextSelection() { }

        public CoinFlipContextualTextSelection(
            CoinFlipState flipState,
            List<string> options,
            VariableSelectionSettings selectionSettings,
            MatchEntity parentEntity,
            StateInformation stateInformation) : base(options, selectionSettings, parentEntity, stateInformation)
        {
            FlipState = flipState;
            // Empty string when the trigger event has no copied action id or there is no trigger
            // event, so the serialized value is never null.
            CopiedActionGuid = stateInformation.currentAction.triggerEvent?.copiedActionID ?? string.Empty;
        }
        
        /// <summary>
        /// Same as the base result modification, but it also passes the flip state's current reflip
        /// effect source along with the selected text.
        /// </summary>
        public override SelectionResultModification GetSelectionResultModification(string actionGuid, string actionOriginEntityId, string actionProcessId, string subActionProcessId)
        {
            return new CoinFlipContextualTextSelectionResultModification(
                FlipState.CurrentReflipChoiceEffectSource,
                GetStrValue(),
                selectionType,
                SelectingPlayer,
                actionGuid,
                actionOriginEntityId,
                actionProcessId,
                subActionProcessId);
        }
    }
}
