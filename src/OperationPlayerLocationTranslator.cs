/*
 * Resolves a position on the operation player's side, read at construction. A null operation or
 * operation player counts as player 2's side.
 */
namespace MatchLogic
{
    public class OperationPlayerLocationTranslator : PlayerLocationTranslator
    {
        private readonly MatchEntity _operationPlayer;

        public OperationPlayerLocationTranslator(MatchOperation matchOperation, EntityPosition position) :
            base(position)
        {
            _operationPlayer = matchOperation?.operationPlayer;
        }

        protected override bool PlayerCorrespondsToPlayer1
        {
            get { return _operationPlayer != null && _operationPlayer.isPlayer1; }
        }
    }
}
