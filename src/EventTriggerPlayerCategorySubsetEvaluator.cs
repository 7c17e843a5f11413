/*
 * Picks the side of the entity that raised the current trigger event, read from the trigger event
 * in the state information.
 */
namespace MatchLogic
{
    public class EventTriggerPlayerCategorySubsetEvaluator : EntityCategoryPlayerSubsetEvaluatorBase
    {
        public override bool CorrespondsToPlayer1(MatchEntity parentEntity, StateInformation stateInformation)
        {
            // Each missing link in the chain (state, trigger event, trigger entity) is logged and
            // answered with false, so the lookup ends without throwing.
            if (stateInformation == null)
            {
                LogErrorString("StateInformation was null!", parentEntity, stateInformation);
                return false;
            }
            if (stateInformation.triggerEvent == null)
            {
                LogErrorString("TriggerEvent was null!", parentEntity, stateInformation);
                return false;
            }
            if (stateInformation.triggerEvent.triggerEntity == null)
            {
                LogErrorString("TriggerEntity was null!", parentEntity, stateInformation);
                return false;
            }
            return stateInformation.triggerEvent.triggerEntity.isPlayer1;
        }
    }
}
