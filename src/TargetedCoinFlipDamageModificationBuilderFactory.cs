/*
 * Makes a new builder on each Create call. Create reads the parent action's guid, the self
 * entity's id, and the current action's process and subaction process ids at the time of the call,
 * not at construction. FlipCoinsAndDealDamageRunner later matches that action process id to find
 * its earlier modification.
 */
namespace MatchLogic
{
    public class TargetedCoinFlipDamageModificationBuilderFactory : IActionModificationBuilderFactory<ITargetedCoinFlipDamageModificationBuilder, TargetedCoinFlipDamageModification>
    {
        private readonly MatchAction _parentAction;
        private readonly MatchEntity _selfEntity;
        private readonly MatchOperation _matchOperation;

        public TargetedCoinFlipDamageModificationBuilderFactory(MatchAction parentAction, MatchEntity selfEntity, MatchOperation matchOperation)
        {
            _matchOperation = matchOperation;
            _selfEntity = selfEntity;
            _parentAction = parentAction;
        }

        public ITargetedCoinFlipDamageModificationBuilder Create()
        {
            return new TargetedCoinFlipDamageModificationBuilder(_parentAction.GetActionGUID(), _selfEntity.entityID, _matchOperation.GetCurrentAction().actionProcessID, _matchOperation.GetCurrentAction().GetCurrentSubActionProcessID());
        }
    }
}
