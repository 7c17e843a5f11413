/*
 * Reports the board position of the entity that triggered the current event, captured at
 * construction; NONE when it is absent.
 */
namespace MatchLogic
{
    public class EventTriggerLocationTranslator : EntityLocationTranslator
    {
        public EventTriggerLocationTranslator(StateInformation stateInformation) :
            base()
        {
            EntityToGetPositionOf = stateInformation?.triggerEvent?.triggerEntity;
        }

        protected override MatchEntity EntityToGetPositionOf { get; }
    }
}
