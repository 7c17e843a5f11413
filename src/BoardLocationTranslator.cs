/*
 * Translator that always reports BoardPos.Board, whatever the context.
 */
namespace MatchLogic
{
    public class BoardLocationTranslator : IEntityLocationToBoardPositionTranslator
    {
        public BoardPos GetBoardPos()
        {
            return BoardPos.Board;
        }
    }
}
