/*
 * Returns an int for the first bench-discard player, read from a match board.
 */
namespace MatchLogic;

public interface IUserDataNumberProvider
{
    int GetFirstBenchDiscardPlayer(MatchBoard matchBoard);

}
