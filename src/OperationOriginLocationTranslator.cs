/*
 * Resolves the board position of the operation's origin entity; a null operation leaves that
 * entity null.
 */
namespace MatchLogic
{
    public class OperationOriginLocationTranslator : EntityLocationTranslator
    {
        public OperationOriginLocationTranslator(MatchOperation matchOperation)
        {
            EntityToGetPositionOf = matchOperation?.operationOrigin;
        }

        protected override MatchEntity EntityToGetPositionOf { get; }
    }
}
