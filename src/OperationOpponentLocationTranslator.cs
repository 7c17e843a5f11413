/*
 * Resolves the board position on the side opposite the operation player. When the operation or its
 * player is null, this resolves to player 1's side.
 */
namespace MatchLogic
{
    public class OperationOpponentLocationTranslator : OperationPlayerLocationTranslator
    {
        public OperationOpponentLocationTranslator(MatchOperation matchOperation, EntityPosition position) :
            base(matchOperation, position)
        {
        }

        protected override bool PlayerCorrespondsToPlayer1
        {
            get { return !base.PlayerCorrespondsToPlayer1; }
        }
    }
}
