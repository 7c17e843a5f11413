/*
 * Marks a queued action with the issuing side and a start-of-action flag. An instance deserialized
 * without startOfAction keeps the initializer value true, because the parameterless constructor
 * leaves field initializers in effect.
 */
using MatchLogic.Utils;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class QueuedActionModification : ActionModification
    {
        [JsonProperty] public bool isFromPlayer1;
        [JsonProperty] public bool startOfAction = true;

        [JsonConstructor] public QueuedActionModification()
        {

        }

        public QueuedActionModification(
            bool isFromPlayer1,
            bool isStartOfAction,
            MatchAction modificationAction, 
            MatchEntity modificationOrigin, 
            string actionProcessID, 
            string subActionProcessID)
            : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID)
        {
            this.isFromPlayer1 = isFromPlayer1;
            startOfAction = isStartOfAction;
        }
    }
}
