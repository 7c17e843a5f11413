/*
 * Resolves the side opposite the next-turn player; true whenever the board's next player number is
 * not 1.
 */
namespace MatchLogic
{
    public class NextTurnOpponentLocationTranslator : NextTurnPlayerLocationTranslator
    {
        public NextTurnOpponentLocationTranslator(MatchBoard matchBoard, EntityPosition position) : base(matchBoard,
            position)
        {
        }

        protected override bool PlayerCorrespondsToPlayer1 => !base.PlayerCorrespondsToPlayer1;
    }
}
