/*
 * Always resolves to the board's stadium slot.
 */
namespace MatchLogic
{
    public class StadiumLocationTranslator : IEntityLocationToBoardPositionTranslator
    {
        public BoardPos GetBoardPos()
        {
            return BoardPos.BoardStadium;
        }
    }
}
