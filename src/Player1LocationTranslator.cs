/*
 * Resolves the given position on player 1's side, whichever entity asks.
 */
namespace MatchLogic
{
    public class Player1LocationTranslator : PlayerLocationTranslator
    {
        public Player1LocationTranslator(EntityPosition position) : base(position)
        {
        }

        protected override bool PlayerCorrespondsToPlayer1
        {
            get { return true; }
        }
    }
}
