/*
 * Resolves positions for the player whose turn it is not, by inverting the current-player side
 * flag.
 */
namespace MatchLogic
{
    public class CurrentOpponentLocationTranslator : CurrentPlayerLocationTranslator
    {
        public CurrentOpponentLocationTranslator(MatchBoard matchBoard, EntityPosition position) : base(matchBoard,
            position)
        {
        }

        protected override bool PlayerCorrespondsToPlayer1 => !base.PlayerCorrespondsToPlayer1;
    }
}
