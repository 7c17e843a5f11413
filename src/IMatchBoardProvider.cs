/*
 * Supplies a match board to callers that need one.
 */
namespace MatchLogic;

public interface IMatchBoardProvider
{
    MatchBoard GetMatchBoard();
}
