/*
 * Creates an action lookup. It takes no parameters, so any setup comes from the factory.
 */
namespace MatchLogic;

public interface IActionLookupFactory
{
    public IActionLookup Create();
}
