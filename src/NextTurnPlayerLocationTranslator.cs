/*
 * Picks player 1 only when the board reports 1 as the next player number; any other number gives
 * false.
 */
namespace MatchLogic
{
    public class NextTurnPlayerLocationTranslator : PlayerLocationTranslator
    {
        private readonly MatchBoard _matchBoard;

        public NextTurnPlayerLocationTranslator(MatchBoard matchBoard, EntityPosition position) : base(position)
        {
            this._matchBoard = matchBoard;
        }

        protected override bool PlayerCorrespondsToPlayer1 => _matchBoard.GetNextPlayerNumber() == 1;
    }
}
