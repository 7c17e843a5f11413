/*
 * Takes the player side from the trigger entity captured at construction. A missing state, event
 * or entity gives false, meaning not player 1.
 */
namespace MatchLogic
{
    public class EventTriggerPlayerLocationTranslator : PlayerLocationTranslator
    {
        private readonly MatchEntity _triggerEntity;

        public EventTriggerPlayerLocationTranslator(StateInformation stateInformation, EntityPosition position) :
            base(position)
        {
            _triggerEntity = stateInformation?.triggerEvent?.triggerEntity;
        }

        protected override bool PlayerCorrespondsToPlayer1 => _triggerEntity?.isPlayer1 ?? false;
    }
}
