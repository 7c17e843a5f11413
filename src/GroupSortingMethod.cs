/*
 * Sort directions for a group. NONE is 0, the default of an unset field.
 */
namespace MatchLogic;

public enum GroupSortingMethod
{
    NONE,
    Least,
    Greatest,
    LeastToGreatest,
    GreatestToLeast
}
