/*
 * Measures a group can be sorted by. NONE gets 0, the default value.
 */
namespace MatchLogic;

public enum GroupSortingCategory
{
    NONE,
    RemainingHP,
    TotalHP,
    TotalDamage
}
