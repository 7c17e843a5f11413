/*
 * Turns an entity location into a board position.
 */
namespace MatchLogic;

public interface IEntityLocationToBoardPositionTranslator
{
    BoardPos GetBoardPos();
}
