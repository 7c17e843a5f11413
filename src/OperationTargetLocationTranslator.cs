/*
 * Resolves the board position of the operation's target entity; a null operation leaves that
 * entity null.
 */
namespace MatchLogic
{
    public class OperationTargetLocationTranslator : EntityLocationTranslator
    {
        public OperationTargetLocationTranslator(MatchOperation matchOperation)
        {
            EntityToGetPositionOf = matchOperation?.operationTarget;
        }

        protected override MatchEntity EntityToGetPositionOf { get; }
    }
}
