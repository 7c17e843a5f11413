/*
 * Three integer-draw overloads: a half-open range, an upper bound, and no bound.
 */
namespace MatchLogic.Utils;

public interface IRandomNumberGenerator
{
    int GetNextInteger(int minValueInclusive, int maxValueExclusive);
    int GetNextInteger(int max);
    int GetNextInteger();
}
