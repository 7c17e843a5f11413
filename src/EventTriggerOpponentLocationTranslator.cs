/*
 * Resolves the side opposite the trigger entity's; with no trigger entity the base gives false, so
 * this gives true.
 */
namespace MatchLogic
{
    public class EventTriggerOpponentLocationTranslator : EventTriggerPlayerLocationTranslator
    {
        public EventTriggerOpponentLocationTranslator(StateInformation stateInformation, EntityPosition position) : base(
            stateInformation, position)
        {
        }

        protected override bool PlayerCorrespondsToPlayer1 => !base.PlayerCorrespondsToPlayer1;
    }
}
