/*
 * Resolves the given position on player 2's side, whichever entity asks.
 */
namespace MatchLogic
{
    public class Player2LocationTranslator : PlayerLocationTranslator
    {
        public Player2LocationTranslator(EntityPosition position) : base(position)
        {
        }

        protected override bool PlayerCorrespondsToPlayer1
        {
            get { return false; }
        }
    }
}
