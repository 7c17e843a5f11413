/*
 * Runs one sub-action and returns its result.
 */
namespace MatchLogic;

public interface ISubActionRunner
{
    public SubActionRunResult Run();
}
