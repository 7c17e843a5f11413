/*
 * Picks the player side from whose turn it is, re-reading the board's turn state each time the
 * flag is read.
 */
namespace MatchLogic
{
    public class CurrentPlayerLocationTranslator : PlayerLocationTranslator
    {
        private readonly MatchBoard _matchBoard;

        public CurrentPlayerLocationTranslator(MatchBoard matchBoard, EntityPosition position) : base(position)
        {
            _matchBoard = matchBoard;
        }

        protected override bool PlayerCorrespondsToPlayer1 => _matchBoard.IsPlayer1Turn();
    }
}
