/*
 * Creates heal-modification builders bound to the captured parent action, source entity and state,
 * reading the current action and sub-action process IDs again at every Create call.
 */
namespace MatchLogic
{
    public class HealModificationBuilderFactory : IActionModificationBuilderFactory<IHealModificationBuilder, HealModification>
    {
        private readonly MatchAction _parentAction;
        private readonly MatchEntity _selfEntity;
        private readonly StateInformation _stateInformation;

        public HealModificationBuilderFactory(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            _stateInformation = stateInformation;
            _selfEntity = selfEntity;
            _parentAction = parentAction;
        }

        public IHealModificationBuilder Create()
        {
            // Each Create returns a new builder wrapping a new HealModification, so heals added
            // through separate builders are never merged.
            return new HealModificationBuilder(
                _parentAction, 
                _selfEntity, 
                _stateInformation.matchOperation.GetCurrentAction().actionProcessID, 
                _stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID(), 
                _stateInformation
                );
        }
    }
}
