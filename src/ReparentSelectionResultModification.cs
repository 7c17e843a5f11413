/*
 * Carries the options chosen in a reparent selection on top of the selecting-player data from
 * SelectionResultModification.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    [Serializable]
    public class ReparentSelectionResultModification : SelectionResultModification
    {
        [JsonProperty] public List<ReparentOption> ReparentedOptions { get; private set; }

        [JsonConstructor]
        public ReparentSelectionResultModification()
        {
            
        } 

        public ReparentSelectionResultModification(
            List<ReparentOption> reparentOptions, 
            PlayerNumber selectingPlayer, 
            string actionGuid, 
            string actionOriginEntityId, 
            string actionProcessId,
            string subActionProcessId)
            : base(selectingPlayer, actionGuid, actionOriginEntityId, actionProcessId, subActionProcessId)
        {
            // The list reference is kept as passed, not copied.
            ReparentedOptions = reparentOptions;
        }
    }
}
