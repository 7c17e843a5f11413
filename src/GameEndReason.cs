/*
 * Reasons a game ended, numbered explicitly. Value 2 is unused and NONE is 0.
 */
namespace MatchLogic;

public enum GameEndReason
{
    NONE = 0,
    PrizeWin = 1,
    OpponentHasNoDaldedorInPlay = 3,
    OpponentDeckOut = 4,
    OpponentConcede = 5,
    OpponentTimeout = 6,
    OpponentMatchTimeout = 7
}
