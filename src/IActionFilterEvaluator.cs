/*
 * Reports whether something lies inside a filter. The call takes no arguments, so the
 * implementation holds its inputs.
 */
namespace MatchLogic;

public interface IActionFilterEvaluator
{
    public bool ContainedInFilter();
}
