/*
 * Fallback translator for categories without a mapping; always reports BoardPos.NONE.
 */
namespace MatchLogic
{
    public class NullLocationTranslator : IEntityLocationToBoardPositionTranslator
    {
        public BoardPos GetBoardPos()
        {
            return BoardPos.NONE;
        }
    }
}
